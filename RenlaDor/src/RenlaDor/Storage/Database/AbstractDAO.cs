using System.Collections.Generic;
using System.Text;

namespace RenlaDor.Storage.Database
{
    /// <summary>
    /// Base for the DAO of one table, whose rows are T.
    /// </summary>
    public abstract class AbstractDAO<T> : DAO where T : new()
    {
        public abstract void upsert(T entity);

        public int Insert(T entity)
        {
            return db.Insert(entity);
        }

        public int Update(T entity)
        {
            return db.Update(entity);
        }

        public int Clear()
        {
            return db.DeleteAll<T>();
        }

        public int Execute(string query, params object[] args)
        {
            return db.Execute(query, args);
        }

        /// <summary>
        /// Adds "column=?" to an update statement, after "set" for the first column and after a
        /// comma for the others, and its value to values.
        /// </summary>
        protected void updateQueryElement(StringBuilder builder, List<object> values, string column, object value)
        {
            builder.Append(values.Count == 0 ? "set " : ", ");
            builder.Append(column).Append("=?");
            values.Add(value);
        }
    }
}
