using System;
using System.IO;
using System.Threading;
using DalmeTor.Messages;

namespace RenlaDor.Storage
{
    /// <summary>
    /// The one settings file that the command-line tool, the cmdlets, the service and the desktop
    /// app share: a SettingsMessage as JSON in the machine-wide application data folder, beside the
    /// device cache.
    /// </summary>
    public static class SecureStorage
    {
        private const string SETTINGS_FILE = "settings.json";

        public static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telrato", "Porthole");

        private static string SettingsPath => Path.Combine(Folder, SETTINGS_FILE);

        private static FileSystemWatcher watcher;

        /// <summary>
        /// A missing file reads as a new SettingsMessage. A file being replaced by another process
        /// is read again after a short wait.
        /// </summary>
        public static SettingsMessage getSettingsContent()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (!File.Exists(SettingsPath))
                        return new SettingsMessage();
                    var settings = AbstractMessage.FromJsonString<SettingsMessage>(File.ReadAllText(SettingsPath));
                    if (settings == null)
                        return new SettingsMessage();
                    if (settings.Associations == null)
                        settings.Associations = new System.Collections.Generic.List<DevicePortAssociation>();
                    return settings;
                }
                catch (IOException) when (attempt < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Writes a temporary file and moves it over the settings, so a reader never sees half a
        /// file.
        /// </summary>
        public static void commitSettings(SettingsMessage settings)
        {
            Directory.CreateDirectory(Folder);
            string temp = SettingsPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, settings.Serialize());
            if (File.Exists(SettingsPath))
                File.Replace(temp, SettingsPath, null);
            else
                File.Move(temp, SettingsPath);
        }

        public static void ObserveSettingsChanged(FileSystemEventHandler handler)
        {
            lock (typeof(SecureStorage))
            {
                if (watcher == null)
                {
                    Directory.CreateDirectory(Folder);
                    watcher = new FileSystemWatcher(Folder, SETTINGS_FILE);
                    watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
                    watcher.Renamed += (sender, e) => watcherChanged?.Invoke(sender, e);
                    watcher.Changed += (sender, e) => watcherChanged?.Invoke(sender, e);
                    watcher.Created += (sender, e) => watcherChanged?.Invoke(sender, e);
                    watcher.EnableRaisingEvents = true;
                }
                watcherChanged += handler;
            }
        }

        public static void UnobserveSettingsChanged(FileSystemEventHandler handler)
        {
            lock (typeof(SecureStorage))
            {
                watcherChanged -= handler;
            }
        }

        private static event FileSystemEventHandler watcherChanged;
    }
}
