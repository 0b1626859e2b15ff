/*
 * Gives one lazily created TelratoDAO that owns an accessor for the rest_shell_device table. That
 * accessor creates the table when constructed and offers lookup by serial, upsert keyed on serial,
 * name-sorted listing with an optional substring filter on name or description, and an
 * online-state update. clearData empties the table through the inherited Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage.Database;
using SQLite;

namespace ShellCore.RenlaDor.Storage.Database
{
    public class TelratoDAO : DAO
    {
        private static TelratoDAO _instance;

        public class RESTShellDeviceDAO : AbstractDAO<RESTShellDevice>
        {

            public RESTShellDeviceDAO() : base()
            {
                // Creating the table here means every query below can rely on it existing.
                db.CreateTable<RESTShellDevice>();
            }

            public RESTShellDevice getBySerial(string serial)
            {
                // Serializes concurrent getBySerial calls on the same accessor.
                lock (this)
                {
                    string sql = string.Format("select * from {0} where {1}=?",
                                               "rest_shell_device", "serial");
                    // Null when no row has this serial; the first row is taken if several match.
                    var result = db.Query<RESTShellDevice>(sql, serial).FirstOrDefault();

                    return result;
                }
            }

            public bool exists(string serial)
            {
                string sql = string.Format("select {0} from {1} where {2}=? ", "disk_capacity",
                                           "rest_shell_device", "serial");
                // Any matching row makes this true; the selected column only keeps the query
                // small.
                var result = db.Query<double>(sql, serial);

                return result.Count > 0;
            }

            /// <summary>
            /// Chooses Update or Insert depending on whether a row with the entity's Serial exists.
            /// </summary>
            public override void upsert(RESTShellDevice entity)
            {
                if (exists(entity.Serial))
                {
                    Update(entity);
                }
                else
                {
                    Insert(entity);
                }
            }

            public List<RESTShellDevice> getAll()
            {
                // NOCASE makes the sort case-insensitive for ASCII, so apple sorts before Banana.
                var result = db.Query<RESTShellDevice>(string.Format("select * from {0} order by {1} COLLATE NOCASE ASC",
                                                                     "rest_shell_device",
                                                                     "name"));

                return result;
            }

            /// <summary>
            /// A null or empty keyword returns every row. Otherwise quotes and percent signs are
            /// removed and the rest is wrapped in %, so lab% becomes %lab%, which matches names or
            /// descriptions containing lab. The same bound value fills both placeholders.
            /// </summary>
            public List<RESTShellDevice> getAllByKeyword(string keyword)
            {
                if (string.IsNullOrEmpty(keyword))
                {
                    return getAll();
                }
                keyword = keyword.Replace("'", "");
                keyword = keyword.Replace("%", "");
                keyword = "%" + keyword + "%";

                var result = db.Query<RESTShellDevice>(
                    string.Format("select * from {0} where {2} like ? or {3} like ? " +
                              "order by {1} COLLATE NOCASE ASC", "rest_shell_device",
                                                            "name",
                                                            "name",
                                                            "description"),
                    keyword, keyword);
                return result;
            }

            /// <summary>
            /// The where clause and the serial are added only if updateQueryElement put a value
            /// into values. The serial goes last, so it binds to the final placeholder.
            /// </summary>
            public void markDeviceOnline(string serial, int onlineState)
            {
                var sbuilder = new StringBuilder(
                    string.Format("update {0} ", "rest_shell_device"));

                List<object> values = new List<object>();

                // update values
                updateQueryElement(sbuilder, values, "online_state", onlineState);

                if (values.Count > 0)
                {
                    sbuilder.Append(string.Format(" where {0}=?", "serial"));
                    values.Add(serial);

                    string query = sbuilder.ToString();
                    Execute(query, values.ToArray());
                }
            }
        }

        public RESTShellDeviceDAO RESTShellDevice { get; private set; }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static TelratoDAO Instance()
        {
            if (_instance == null)
                _instance = new TelratoDAO();

            return _instance;
        }

        private TelratoDAO() : base()
        {
            // Building the device accessor creates its table, so the table exists once Instance
            // has returned.
            RESTShellDevice = new RESTShellDeviceDAO();
        }

        public void clearData()
        {
            // Only the device table is emptied; the instance and its accessor stay in place.
            RESTShellDevice.Clear();
        }
    }
}
