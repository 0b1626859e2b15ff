/*
 * Manages port forwards kept in the settings from SecureStorage, where each DevicePortAssociation
 * ties a local port to a device and a remote port. Each operation loads the settings and works on
 * their Associations list; add and delete commit the settings back and then ask ServiceHandler to
 * update the service. The isCmdlet flag given to the constructor decides how outcomes are
 * reported. In console mode messages go to the console and most failures end the process through
 * Environment.Exit. In cmdlet mode results go to the *Result properties and failures become
 * ErrorRecord entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Management.Automation;
using RenlaDor.Storage;
using DalmeTor.Messages;
using DalmeTor.Controllers;
using ShellCore.Networking;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Networking.Messages;
using GalroRio.Forwarding;

namespace porthole.Handlers
{
    /// <summary>
    /// Holds no state besides the mode flag and the result properties, which are written only in
    /// cmdlet mode and are never reset between calls.
    /// </summary>
    public class ForwardHandler
    {

        /// <summary>
        /// addForward builds and returns its own local list with this name, so its errors reach the
        /// caller through the return value, not through this property.
        /// </summary>
        public List<ErrorRecord> Errors { get; private set; } = new List<ErrorRecord>();

        /// <summary>
        /// Error ID shared by the two connection-failure records in addForward, one for the device
        /// list and one for the profile.
        /// </summary>
        const string ERROR_ID_CONNECTION_ERROR = "ConnectionError";

        /// <summary>
        /// Set once in the constructor; every public method branches on it.
        /// </summary>
        private bool isCmdlet;

        public ForwardHandler(bool isCmdlet)
        {
            this.isCmdlet = isCmdlet;
        }

        public Cmdlet Commandlet { get; set; }

        /// <summary>
        /// Set by deleteForward in cmdlet mode to the number of associations removed, which is 0
        /// when no forward used the port.
        /// </summary>
        public int DeleteForwardResult { get; set; }

        /// <summary>
        /// Removes every association whose LocalPort equals localPort, so duplicates all go. The
        /// settings are committed and a service update is requested even when nothing matched.
        /// </summary>
        public void deleteForward(string localPort) {

            SettingsMessage settings = SecureStorage.getSettingsContent();
            // Matches are gathered first and removed in a second loop, because removing from a
            // List while a foreach enumerates it throws InvalidOperationException.
            List<DevicePortAssociation> associationsToRemove = new List<DevicePortAssociation>();
            foreach (DevicePortAssociation association in settings.Associations)
            {
                // string.Equals compares ordinally, so "8080" and "08080" count as different
                // ports.
                if (association.LocalPort.Equals(localPort))
                {
                    associationsToRemove.Add(association);
                }
            }

            foreach (DevicePortAssociation association in associationsToRemove)
            {
                settings.Associations.Remove(association);
            }

            SecureStorage.commitSettings(settings);

            if (!isCmdlet)
            {
                Console.WriteLine("Removed " + (associationsToRemove.Count) + " forwards.");
            }
            else
            {
                DeleteForwardResult = associationsToRemove.Count;
            }

            // Runs in both modes, after the commit.
            ServiceHandler.Instance.commandServiceUpdate();
        }

        /// <summary>
        /// Set by addForward in cmdlet mode, and only when the new association is saved.
        /// </summary>
        public DevicePortAssociation AddForwardResult { get; set; }

        /// <summary>
        /// Checks run in order: local port free, local port not already stored, profile fetched,
        /// device list fetched, device found, remote port allowed. In console mode every failure
        /// except a refused remote port ends the process. In cmdlet mode the returned list is empty
        /// on success.
        /// </summary>
        public async Task<List<ErrorRecord>> addForward(string localPort, string deviceId, string remotePort, bool isLocalOnly)
        {

            // A new list on each call; the Errors property is left untouched.
            List<ErrorRecord> Errors = new List<ErrorRecord>();

            // Printed in both modes, before any check.
            Console.WriteLine("Creating new forward...");

            // The local availability check runs before any network call.
            if (!RoutingServer.checkPortAvailability(localPort))
            {
                if (!isCmdlet)
                {
                    Console.WriteLine("This local port is currently in use...");
                    // Exit ends the process, so the return below is reached only in cmdlet mode.
                    Environment.Exit(10056);
                } else
                {
                    Errors.Add(new ErrorRecord(new ArgumentException("This local port is currently in use."), "AlreadyInUseError", ErrorCategory.ResourceBusy, null));
                }

                return Errors;
            }

            SettingsMessage settings = SecureStorage.getSettingsContent();
            // Uses the same exact string match as deleteForward; the first match ends the method.
            foreach (DevicePortAssociation association in settings.Associations)
            {
                if (association.LocalPort.Equals(localPort))
                {
                    if (!isCmdlet)
                    {
                        Console.WriteLine("This local port is already assigned.");
                        Environment.Exit(1760);
                    }
                    else
                    {
                        Errors.Add(new ErrorRecord(new ArgumentException("This local port is already assigned."), "AlreadyInUseError", ErrorCategory.ResourceBusy, null));
                    }
                    return Errors;
                }
            }

            
            // The device list is requested only if this profile response is valid.
            RESTHTTPResponse<RESTShellUser> userResponse = await ShellAPI.Instance().GetShellRESTService().getProfile();
            if (userResponse.isValid())
            {
                RESTHTTPResponse<List<RESTShellDevice>> response = await ShellAPI.Instance().GetShellRESTService().getDevices();
                
                
                if (response.isValid())
                {
                    RESTShellDevice toAssign = null;
                    // Picks the first device whose Serial equals deviceId exactly.
                    foreach (RESTShellDevice device in response.getExpectedResponse())
                    {
                        if (device.Serial.Equals(deviceId))
                        {
                            toAssign = device;
                            break;
                        }
                    }

                    // Starts false, so a null ForwardingPorts list allows any remote port.
                    bool cantAssign = false;
                    
                    RESTShellUser user = userResponse.getExpectedResponse();
                    

                    if (toAssign != null)
                    {
                        if (user.ForwardingPorts != null)
                        {
                            // An empty list refuses every remote port.
                            if (user.ForwardingPorts.Count == 0)
                            {
                                cantAssign = true;
                                Console.WriteLine("You\'re not allowed to assign any remote port.\n");
                            }
                            else if (user.ForwardingPorts.Count == 1 && user.ForwardingPorts.ElementAt(0) == -1)
                            {
                                cantAssign = false;
                            }
                            else if (user.ForwardingPorts.Count > 0)
                            {
                                // A remotePort that does not parse as a long is not in the list
                                // either, so it is refused the same way.
                                if (!long.TryParse(remotePort, out long remotePortInt) || !user.ForwardingPorts.Contains(remotePortInt))
                                {
                                    cantAssign = true;
                                    Console.WriteLine("You\'re not allowed to assign  remote port " + remotePort + ".\n");
                                }
                            }
                        }
                        
                        // When cantAssign is true, nothing is saved and AddForwardResult is not
                        // set; the cmdlet caller gets a PermissionDenied error record.
                        if (!cantAssign)
                        {
                            // "N" formats the GUID as 32 hex digits without hyphens.
                            DevicePortAssociation toAdd = new DevicePortAssociation();
                            toAdd.Device = toAssign;
                            toAdd.ID = Guid.NewGuid().ToString("N");
                            toAdd.LocalPort = localPort;
                            toAdd.RemotePort = remotePort;
                            // Stored inverted: isLocalOnly true gives IsUnrestricted false, which
                            // displayForwardList shows as "YES".
                            toAdd.IsUnrestricted = !isLocalOnly;

                            // The remote port is stored as the string given, e.g. "22", not in its
                            // parsed form.
                            settings.Associations.Add(toAdd);
                            SecureStorage.commitSettings(settings);
                            if (!isCmdlet)
                            {
                                Console.WriteLine("Added forward successfully.");
                            }
                            else
                            {
                                AddForwardResult = toAdd;
                            }
                        }
                        else if (isCmdlet)
                        {
                            Errors.Add(new ErrorRecord(new UnauthorizedAccessException("You're not allowed to assign remote port " + remotePort + "."), "PortNotAllowed", ErrorCategory.PermissionDenied, null));
                        }

                    }
                    else
                    {
                        // No device has that serial. The method returns here, so no service update
                        // is requested.
                        if (!isCmdlet)
                        {
                            Console.Write("Specified device with ID " + deviceId + " doesn't exist.");
                            Environment.Exit(1162);
                        }
                        else
                        {
                            Errors.Add(new ErrorRecord(
                                new ArgumentException("Specified device with ID " + deviceId + " doesn't exist."),
                                "NoSuchDevice", ErrorCategory.ObjectNotFound, null));
                        }
                        return Errors;
                    }


                }
                else
                {
                    // Printed in both modes; the suffix is empty when the response carries no
                    // error object.
                    Console.WriteLine("Could not load the device " + (response.getError()!=null ? response.getError().getMessage() : ""));
                    if (!isCmdlet)
                    {
                        Environment.Exit(13816);
                    } else
                    {
                        Errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Could not load the device " + (response.getError() != null ? response.getError().getMessage() : "")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
                    }
                    return Errors;
                }
            }
            else
            {
                if (!isCmdlet)
                {
                    // Falls back to " unknown error." when the response carries no error object.
                    Console.WriteLine("Error getting profile:" + (userResponse.getError() != null ? userResponse.getError().getMessage() : " unknown error."));
                    Environment.Exit(10061);
                }
                else
                {
                    // Same message as the console branch, wrapped as a connection error.
                    Errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Error getting profile:" + (userResponse.getError() != null ? userResponse.getError().getMessage() : " unknown error.")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
                    return Errors;
                }
            }

            
            
            
            // Reached only when both responses were valid and the device was found, whether or not
            // the remote port was allowed.
            ServiceHandler.Instance.commandServiceUpdate();

            return Errors;
        }
        

        /// <summary>
        /// Set by displayForwardList in cmdlet mode to the settings' own Associations list
        /// reference.
        /// </summary>
        public List<DevicePortAssociation> ForwardsResult { get; set; }

        /// <summary>
        /// In console mode prints a padded table of the stored forwards; in cmdlet mode hands the
        /// list back instead.
        /// </summary>
        public void displayForwardList() {


            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (!isCmdlet)
            {
                string hdeviceName = "Device name";
                string hlocalPort = "Local port";
                string hisLocalOnly = "Is local only";
                string hdeviceId = "Device ID";
                string hremotePort = "Remote port";

                // Widths start at the header lengths, so no column is narrower than its heading.
                int lengthDeviceName = hdeviceName.Length;
                int lengthLocalPort = hlocalPort.Length;
                // This width stays at the header length of 13, since its values are only "YES" or
                // "NO".
                int lengthIsLocalOnly = hisLocalOnly.Length;
                int lengthDeviceId = hdeviceId.Length;
                int lengthRemotePort = hremotePort.Length;

                foreach (DevicePortAssociation association in settings.Associations)
                {
                    if (association.Device.Name.Length > lengthDeviceName)
                    {
                        lengthDeviceName = association.Device.Name.Length;
                    }

                    if (association.LocalPort.Length > lengthLocalPort)
                    {
                        lengthLocalPort = association.LocalPort.Length;
                    }

                    if (association.Device.Serial.Length > lengthDeviceId)
                    {
                        lengthDeviceId = association.Device.Serial.Length;
                    }

                    if (association.RemotePort.Length > lengthRemotePort)
                    {
                        lengthRemotePort = association.RemotePort.Length;
                    }

                }

                // print forwards list
                Console.WriteLine();
                // A negative alignment left-aligns and pads to that width. For example, if the
                // longest device name is 14 characters, the format is "{0,-14}" and "Device name"
                // (11 characters) gets 3 trailing spaces. Columns are separated by one space.
                Console.WriteLine("{0," + -(lengthDeviceName) + "} {1," + -(lengthLocalPort) + "} {2,"
                    + -(lengthIsLocalOnly) + "} {3," + -(lengthDeviceId) + "} {4," + -(lengthRemotePort) + "}",
                    hdeviceName,
                    hlocalPort,
                    hisLocalOnly, hdeviceId, hremotePort
                );
                Console.WriteLine();
                foreach (DevicePortAssociation association in settings.Associations)
                {
                    // Built from the same widths as the header, so rows line up under it.
                    Console.WriteLine(String.Format("{0," + -(lengthDeviceName) + "} {1," + -(lengthLocalPort) + "} {2,"
                        + -(lengthIsLocalOnly) + "} {3," + -(lengthDeviceId) + "} {4," + -(lengthRemotePort) + "}",
                        association.Device.Name,
                        association.LocalPort,
                        association.IsUnrestricted ? "NO" : "YES",
                        association.Device.Serial,
                        association.RemotePort
                    ));

                }
            } else
            {
                ForwardsResult = settings.Associations;
            }

        }

    }
}
