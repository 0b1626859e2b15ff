/*
 * Static access to the cached device table through the TelratoDAO instance and its shared SQLite
 * connection.
 */
using System.Collections.Generic;
using RenlaDor.Networking.RESTMessages;
using ShellCore.RenlaDor.Storage.Database;

namespace RenlaDor.Storage
{
    /// <summary>
    /// The device cache, over TelratoDAO.
    /// </summary>
    public static class DataStorage
    {
        public static void clear()
        {
            TelratoDAO.Instance().clearData();
        }

        /// <summary>
        /// Replaces the cached devices with the given list.
        /// </summary>
        public static void setDevices(List<RESTShellDevice> devices)
        {
            var dao = TelratoDAO.Instance().RESTShellDevice;
            // Locking the DAO keeps one setDevices call's clear and upserts from interleaving with
            // another call's. getAllByKeyword does not take this lock.
            lock (dao)
            {
                dao.Clear();
                // An empty list leaves the table empty.
                foreach (RESTShellDevice device in devices)
                {
                    dao.upsert(device);
                }
            }
        }

        public static List<RESTShellDevice> getAllByKeyword(string keyword)
        {
            return TelratoDAO.Instance().RESTShellDevice.getAllByKeyword(keyword);
        }
    }
}
