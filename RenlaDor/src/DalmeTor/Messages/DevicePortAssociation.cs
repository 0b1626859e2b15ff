/*
 * Holds one port association between a device, a local port and a remote port as read from and
 * written to JSON, using the snake_case keys given by the JsonProperty attributes. IsChecked and
 * Order are marked JsonIgnore, so they exist only in memory. IsChecked raises PropertyChanged so a
 * bound view sees selection changes, and equality rests on ID alone.
 */
using System.Text;
using RenlaDor.Networking.RESTMessages;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenlaDor.Storage;
using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    public class DevicePortAssociation : INotifyPropertyChanged
    {

        [JsonProperty("id")]
        public string ID { get; set; } // association uuid

        [JsonProperty("local_port")]
        public string LocalPort { get; set; }

        [JsonProperty("local_address")]
        public string LocalAddress { get; set; }

        [JsonProperty("is_unrestricted")]
        public bool IsUnrestricted { get; set; }

        [JsonProperty("remote_port")]
        public string RemotePort { get; set; }

        [JsonProperty("device")]
        public RESTShellDevice Device { get; set; }

        [JsonProperty("running_local")]
        public bool RunningLocal { get; set; } // if service or socket is running

        [JsonProperty("running_remote")]
        public bool RunningRemote { get; set; } // if service or socket is running

        private bool _isChecked;

        [JsonIgnore]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("IsChecked");
            }
        }

        [JsonIgnore]
        public int Order { get; set; }


        /// <summary>
        /// Builds one line each for the device name, the device serial and the local port, then an
        /// optional local address line, then the remote port with no trailing line break, for
        /// example "Local port: 8080" then "Remote port: 22". Device must be non-null or
        /// Device.Name throws.
        /// </summary>
        public override string ToString()
        {
            StringBuilder portDescription = new StringBuilder();
            portDescription.Append(Device.Name).Append("\r\n");
            portDescription.Append(Device.Serial).Append("\r\n");
            portDescription.Append("Local port: ").Append(LocalPort).Append("\r\n");
            if (!string.IsNullOrWhiteSpace(LocalAddress))
            {
                portDescription.Append("Local address: ").Append(LocalAddress).Append("\r\n");
            }
            portDescription.Append("Remote port: ").Append(RemotePort);
            return portDescription.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is DevicePortAssociation)
            {
                DevicePortAssociation candidate = obj as DevicePortAssociation;
                // Two associations with the same ID are equal whatever their other fields hold,
                // and two with null IDs are also equal.
                return candidate.ID == this.ID;
            }

            return base.Equals(obj);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first stops a handler removed on another thread,
            // between the check and the call, from causing a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
