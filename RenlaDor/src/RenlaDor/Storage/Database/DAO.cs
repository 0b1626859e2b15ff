using System.IO;
using SQLite;

namespace RenlaDor.Storage.Database
{
    /// <summary>
    /// Holds the connection to the device cache, a SQLite file beside the settings.
    /// </summary>
    public abstract class DAO
    {
        private const string DATABASE_FILE = "telrato.db";
        private static SQLiteConnection connection;

        protected SQLiteConnection db
        {
            get
            {
                lock (typeof(DAO))
                {
                    if (connection == null)
                    {
                        Directory.CreateDirectory(SecureStorage.Folder);
                        connection = new SQLiteConnection(Path.Combine(SecureStorage.Folder, DATABASE_FILE));
                    }
                    return connection;
                }
            }
        }
    }
}
