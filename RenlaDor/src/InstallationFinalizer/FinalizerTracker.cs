/*
 * Records and reports this installation for tracking, using the event client inherited from
 * KeenTracker. markInstallationToTrack stores the operating system serial number in the stored
 * settings. sendInstallation queues an installation event carrying a guid and starts sending the
 * cached events. Both methods only write failures to debug output and never tell the caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using RenlaDor.Utils;
using RenlaDor.Storage;
using DalmeTor.Messages;

namespace InstallationFinalizer
{
    /// <summary>
    /// Singleton class to track the installation
    /// </summary>
    public class FinalizerTracker : KeenTracker
    {
        private const string INSTALLATION_EVENT = "InstallationEvent";

        private static FinalizerTracker _instance;
        public static FinalizerTracker Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new FinalizerTracker();
                return _instance;
            }
        }

        private bool initialized = false;

        private FinalizerTracker()
        {

        }

        public void markInstallationToTrack()
        {
            try
            {
                // "@" selects the single instance of the WMI class Win32_OperatingSystem. Its
                // SerialNumber is copied into the settings, which are then committed back through
                // SecureStorage.
                ManagementObject systemInfo = new ManagementObject("Win32_OperatingSystem=@");
                string osSerialNumber = (string)systemInfo["SerialNumber"];
                SettingsMessage currentSettings = SecureStorage.getSettingsContent();
                currentSettings.InstallationToTrack = osSerialNumber;
                SecureStorage.commitSettings(currentSettings);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public void sendInstallation(string guid)
        {
            try
            {
                // send info
                Dictionary<string, object> trackEvent = new Dictionary<string, object>();
                trackEvent.Add("guid", guid);
                client.AddEvent(INSTALLATION_EVENT, trackEvent, null);
                // The send is started but not awaited, so this method returns before the events
                // leave the cache.
                client.SendCachedEventsAsync();
            }catch(System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }
    }
}
