/*
 * Flattens service objects into plain property types for PowerShell output, exposing only chosen
 * fields. The device, device-status and forward types each copy from one external object in their
 * constructor. Each also has a static translate that maps a list element by element in the same
 * order. OutputProfile wraps a single user. OutputCommand and OutputDeleteForward only hold values
 * set by whoever creates them.
 */
using RenlaDor.Networking.RESTMessages;
using DalmeTor.Messages;
using System.Collections.Generic;

namespace portholeCmdlet.Results
{
    public class OutputCommand
    {
        public string StandardOutput { get; set; }
    }

    public class OutputDeleteForward
    {
        public int RemovedForwardsCount { get; set; }
    }

    public class OutputDevice
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceStatus { get; set; }
        public string MachineType { get; set; }
        public string AgentVersion { get; set; }

        public OutputDevice(RESTShellDevice external)
        {
            DeviceName = external.Name;
            // DeviceId is taken from the device serial.
            DeviceId = external.Serial;
            // Nullable Online gives three states: true is "Online", false is "Offline", null is
            // "?".
            DeviceStatus = external.Online.HasValue ? external.Online.Value ? "Online" : "Offline" : "?";
            MachineType = external.MachineTypeDisplay;
            AgentVersion = external.AgentVersion;
        }

        /// <summary>
        /// Returns a new list of the same length and order. A null input throws when enumerated.
        /// </summary>
        public static List<OutputDevice> translate(List<RESTShellDevice> externals)
        {
            List<OutputDevice> outputs = new List<OutputDevice>();
            foreach(RESTShellDevice external in externals)
            {
                outputs.Add(new OutputDevice(external));
            }
            return outputs;
        }
    }

    /// <summary>
    /// Reduced form of OutputDevice for the status cmdlet, with the same name, serial and online
    /// mapping.
    /// </summary>
    public class OutputDeviceStatus
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string DeviceStatus { get; set; }


        public OutputDeviceStatus(RESTShellDevice external)
        {
            DeviceName = external.Name;
            DeviceId = external.Serial;
            DeviceStatus = external.Online.HasValue ? external.Online.Value ? "Online" : "Offline" : "?";
        }

        public static List<OutputDeviceStatus> translate(List<RESTShellDevice> externals)
        {
            List<OutputDeviceStatus> outputs = new List<OutputDeviceStatus>();
            foreach (RESTShellDevice external in externals)
            {
                outputs.Add(new OutputDeviceStatus(external));
            }
            return outputs;
        }
    }

    public class OutputForward
    {
        public string DeviceName { get; set; }
        public int LocalPort { get; set; }
        public int RemotePort { get; set; }
        public bool IsLocalOnly { get; set; }
        public string DeviceId { get; set; }

        public OutputForward(DevicePortAssociation external)
        {
            // Each association needs a non-null Device, because name and serial are read from it.
            DeviceName = external.Device.Name;
            DeviceId = external.Device.Serial;
            // Inverted: a forward that is not unrestricted is reported as local only.
            IsLocalOnly = !external.IsUnrestricted;

            int localPort = 0;
            // Text that does not parse, including null, leaves 0, because TryParse sets the out
            // value to 0 on failure. For example, "8080" gives 8080 and "abc" gives 0.
            int.TryParse(external.LocalPort, out localPort);
            LocalPort = localPort;

            int remotePort = 0;
            // The remote port has the same fallback, so unparseable text becomes 0.
            int.TryParse(external.RemotePort, out remotePort);
            RemotePort = remotePort;
        }

        public static List<OutputForward> translate(List<DevicePortAssociation> externals)
        {
            List<OutputForward> outputs = new List<OutputForward>();
            foreach (DevicePortAssociation external in externals)
            {
                outputs.Add(new OutputForward(external));
            }
            return outputs;
        }
    }


    public class OutputProfile
    {
        public string Name { get; set; }
        public string Email { get; set; }
        
        /// <summary>
        /// Only name and email are copied from the user object.
        /// </summary>
        public OutputProfile(RESTShellUser external)
        {
            Name = external.Name;
            Email = external.Email;
        }
    }
}
