/*
 * Keeps one shared, lazily created record of whether the network is reachable. Creating it starts
 * a background HTTP probe and subscribes to system availability changes, and both write the same
 * flag. Each system change then raises OnNetworkChange with the new value. Init runs the probe
 * synchronously, and IsOnline only reads the flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace RenlaDor.Networking
{
    public class AvailabilityProvider
    {
        /// <summary>
        /// Raised on every system availability change, carrying the value just stored.
        /// </summary>
        public event EventHandler<NetworkChangeArgs> OnNetworkChange;

        public class NetworkChangeArgs : EventArgs
        {
            private readonly bool connected;

            public NetworkChangeArgs(bool connected)
            {
                this.connected = connected;
            }

            public bool Connected => this.connected;
        }

        /// <summary>
        /// Set on first Instance access; the private constructor leaves Instance as the only way to
        /// get one.
        /// </summary>
        private static AvailabilityProvider _instance;

        private bool networkAvailable;
        private bool cellularDataEnabled;
        private bool wifiEnabled;

        private ObservableCollection<string> NetworkInterfaces { get; set; }

        public static void Init()
        {
            Instance.networkAvailable = Instance.CheckForInternetConnection();
        }

        public static AvailabilityProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AvailabilityProvider();
                }

                return _instance;
            }
        }

        private AvailabilityProvider()
        {
            // Runs off the calling thread, so the flag stays false until the probe returns.
            Task.Run(() => networkAvailable = CheckForInternetConnection());

            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        public bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Probes the API URL setting, or the fallback site if that setting is blank;
                    // opening any response counts as online, and any exception falls to the catch
                    // and returns false.
                    using (client.OpenRead(string.IsNullOrWhiteSpace(AbstractService.API_URL_SETTING) ? "http://www.google.com" : AbstractService.API_URL_SETTING))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                this.networkAvailable = true;
            }
            else
            {
                this.networkAvailable = false;
            }
            // Reports the system's IsAvailable value, which can differ from what the HTTP probe
            // found.
            this.OnNetworkChange?.Invoke(this, new NetworkChangeArgs(Connected()));
        }

        private bool Connected()
        {
            return this.networkAvailable;
        }

        /// <summary>
        /// Reads the cached flag and makes no new request.
        /// </summary>
        public bool IsOnline => this.Connected();
    }
}
