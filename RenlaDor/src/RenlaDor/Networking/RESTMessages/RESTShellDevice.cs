/*
 * Holds one device both as a JSON message of the service and as a row of the SQLite cache, with
 * the column and JSON names shared. copyFrom updates an existing instance in place and raises a
 * single PropertyChanged whose null name tells binding listeners that every property changed.
 * Equality and hashing use Serial alone, so Contains, Distinct and dictionaries treat two fetched
 * copies of the same device as one item.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using RenlaDor.Networking.Messages;
using SQLite;

namespace RenlaDor.Networking.RESTMessages
{
    /// <summary>
    /// Device record of the REST service and the row of the cached device table; JSON and column
    /// names come from RESTShellDeviceColumns. Devices compare by Serial.
    /// </summary>
    [Table(RESTShellDeviceColumns.TABLE)]
    public class RESTShellDevice : AbstractNetworkMessage, INotifyPropertyChanged
    {
        /// <summary>
        /// As the primary key, Serial gives the cache one row per device, and it is the only field
        /// Equals reads.
        /// </summary>
        [PrimaryKey, Column(RESTShellDeviceColumns.FIELD_SERIAL), JsonProperty(RESTShellDeviceColumns.FIELD_SERIAL)]
        public string Serial { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_NAME), JsonProperty(RESTShellDeviceColumns.FIELD_NAME)]
        public string Name { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_DESCRIPTION), JsonProperty(RESTShellDeviceColumns.FIELD_DESCRIPTION)]
        public string Description { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_AGENT_VERSION), JsonProperty(RESTShellDeviceColumns.FIELD_AGENT_VERSION)]
        public string AgentVersion { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_MACHINE_TYPE_DISPLAY), JsonProperty(RESTShellDeviceColumns.FIELD_MACHINE_TYPE_DISPLAY)]
        public string MachineTypeDisplay { get; set; }

        /// <summary>
        /// Nullable, so a value the JSON leaves out stays null instead of reading as false.
        /// </summary>
        [Column(RESTShellDeviceColumns.FIELD_ONLINE), JsonProperty(RESTShellDeviceColumns.FIELD_ONLINE)]
        public bool? Online { get; set; }

        /// <summary>
        /// Cached online state: 2 online, 1 offline, 0 unknown.
        /// </summary>
        [Column(RESTShellDeviceColumns.FIELD_ONLINE_STATE), JsonIgnore]
        public short OnlineState { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_DISK_CAPACITY), JsonProperty(RESTShellDeviceColumns.FIELD_DISK_CAPACITY)]
        public double? DiskCapacity { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_URL), JsonProperty(RESTShellDeviceColumns.FIELD_URL)]
        public string Url { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_PORTS_URL), JsonProperty(RESTShellDeviceColumns.FIELD_PORTS_URL)]
        public string PortsUrl { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_REBOOT_URL), JsonProperty(RESTShellDeviceColumns.FIELD_REBOOT_URL)]
        public string RebootUrl { get; set; }

        [Column(RESTShellDeviceColumns.FIELD_WORMHOLE_ENABLED), JsonProperty(RESTShellDeviceColumns.FIELD_WORMHOLE_ENABLED)]
        public bool? WormholeEnabled { get; set; }

        /// <summary>
        /// Raised only by copyFrom; the property setters raise nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes every field of device and tells subscribers once that the device changed.
        /// </summary>
        public void copyFrom(RESTShellDevice device)
        {
            Serial = device.Serial;
            Name = device.Name;
            Description = device.Description;
            AgentVersion = device.AgentVersion;
            MachineTypeDisplay = device.MachineTypeDisplay;
            Online = device.Online;
            OnlineState = device.OnlineState;
            DiskCapacity = device.DiskCapacity;
            Url = device.Url;
            PortsUrl = device.PortsUrl;
            RebootUrl = device.RebootUrl;
            WormholeEnabled = device.WormholeEnabled;
            // A null property name means all properties, so listeners refresh once rather than
            // once for each of the twelve fields.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public override bool Equals(object obj)
        {
            var candidate = obj as RESTShellDevice;
            // string.Equals accepts null on either side, so two devices whose Serial is null are
            // equal.
            return candidate != null && string.Equals(candidate.Serial, Serial);
        }

        public override int GetHashCode()
        {
            // A null Serial hashes to 0, which keeps the hash consistent with Equals treating null
            // serials as equal.
            return Serial == null ? 0 : Serial.GetHashCode();
        }
    }
}
