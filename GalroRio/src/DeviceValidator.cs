/*
 * Every ten seconds, while a token is saved, fetches the profile and the device list, writes the
 * profile into the shared settings file, and raises OnUnauthorizedDevices with the devices of
 * saved associations that are missing from the fetched list. The timer fires once and is restarted
 * only after its poll has finished, so its polls do not overlap. Any exception is written to debug
 * output, and polling carries on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using DalmeTor.Messages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using ShellCore.Networking;

namespace GalroRio
{
    /// <summary>
    /// Polls the service for the signed-in account and reports the devices of saved forwards that
    /// the account no longer has. Each poll also keeps the user in the settings current, so the
    /// service reads the account's present ForwardingPorts.
    /// </summary>
    public class DeviceValidator
    {
        /// <summary>
        /// Milliseconds between the end of one poll and the start of the next: 10000 is ten
        /// seconds.
        /// </summary>
        public const double POLL_INTERVAL_MS = 10000;

        /// <summary>
        /// Raised after each poll whose two responses are valid, even when the list is empty, on a
        /// thread-pool thread rather than a UI thread.
        /// </summary>
        public event Action<List<RESTShellDevice>> OnUnauthorizedDevices;

        private Timer timer;

        public void startPolling()
        {
            timer = new Timer(POLL_INTERVAL_MS);
            // Elapsed restarts the timer itself after awaiting poll, so the next ten seconds are
            // counted from the end of a poll and a slow response cannot pile up callbacks.
            timer.AutoReset = false;
            timer.Elapsed += async (sender, e) =>
            {
                await poll();
                timer.Start();
            };
            timer.Start();
        }

        private async Task poll()
        {
            try
            {
                // With no token, no calls are made; the timer is still restarted.
                if (string.IsNullOrWhiteSpace(SecureStorage.getSettingsContent().AuthToken)) return;
                var service = ShellAPI.Instance().GetShellRESTService();
                var userResponse = await service.getProfile();
                var devicesResponse = await service.getDevices();
                // If either response is invalid, the settings are left as they were and no event
                // is raised.
                if (!userResponse.isValid() || !devicesResponse.isValid()) return;

                // The settings are read again after the awaits, so changes another process made
                // meanwhile are kept when only User is replaced.
                SettingsMessage settings = SecureStorage.getSettingsContent();
                settings.User = userResponse.getExpectedResponse();
                SecureStorage.commitSettings(settings);

                List<RESTShellDevice> devices = devicesResponse.getExpectedResponse();
                // Contains and Distinct use RESTShellDevice.Equals, which compares only Serial.
                // Example: associations for serials A, A and B with fetched devices [A] give [B].
                List<RESTShellDevice> unauthorized = settings.Associations
                    .Where(association => association.Device != null && !devices.Contains(association.Device))
                    .Select(association => association.Device)
                    .Distinct()
                    .ToList();
                OnUnauthorizedDevices?.Invoke(unauthorized);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
        }
    }
}
