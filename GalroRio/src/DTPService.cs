/*
 * Runs a Windows service that opens a RoutingServer for each stored device-to-port association and
 * keeps that set in line with the user's permitted forwarding ports and with the device
 * validator's list of unauthorized devices. On start, a background task runs a settings review,
 * which closes every server and starts fresh ones from stored settings, and then subscribes to
 * device polling. Each poll result closes servers on unauthorized devices, starts missing allowed
 * ones and stops servers whose remote port is no longer permitted. The runningServers list is
 * shared by the review, the poll callback and OnStop, and all three change it under a lock on that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using RenlaDor.Networking;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Routing;
using RenlaDor.Storage;
using RenlaDor.Utils;
using GalroRio.Forwarding;
using System.Diagnostics;
using DalmeTor.Messages;
using InstallationFinalizer;
using System.Threading;
using System.Threading.Tasks;

namespace GalroRio
{
    public class DTPService : ServiceBase
    {
        /// <summary>
        /// The constructor copies these three keys and the client type into KeenTracker's static
        /// settings.
        /// </summary>
        private const string PROJECT_ID = "YOUR_KEEN_PROJECT_ID";
        private const string WRITE_KEY = "YOUR_KEEN_WRITE_KEY";
        private const string READ_KEY = "YOUR_KEEN_READ_KEY";
        private const string CLIENT_TYPE = "Windows WPF";
        public const string SERVICE_NAME = "ZendaVex";
        /// <summary>
        /// Custom service control codes, which Windows accepts only in the range 128 to 255; 131
        /// runs the settings review again and 132 stops the service.
        /// </summary>
        public const int COMMAND_REVIEW_SETTINGS = 131;
        public const int COMMAND_REVIEW_CLOSE = 132;

        internal static ServiceHost myServiceHost = null;
        
        private DeviceValidator deviceValidator = new DeviceValidator();
        /// <summary>
        /// Replaced by each poll result; the callback itself works on the list it receives, not on
        /// this field.
        /// </summary>
        private List<RESTShellDevice> unauthorizedDevices = new List<RESTShellDevice>();

        /// <summary>
        /// Servers that are currently listening; this list is also the lock object, and every
        /// change to it happens inside lock (runningServers).
        /// </summary>
        private List<RoutingServer> runningServers = new List<RoutingServer>();

        private System.ComponentModel.IContainer components = null;

        private const string PATTERN = "<.+>";

        public DTPService()
        {
            InitializeComponent();
            KeenTracker.PROJECT_ID = PROJECT_ID;
            KeenTracker.WRITE_KEY = WRITE_KEY;
            KeenTracker.READ_KEY = READ_KEY;
            KeenTracker.CLIENT_TYPE = CLIENT_TYPE;
        }

        protected override void OnCustomCommand(int command)
        {
            // The two codes are tested separately, so any other code reaches only the base
            // handler.
            base.OnCustomCommand(command);
            if (command == COMMAND_REVIEW_SETTINGS)
            {
                reviewSettings();
            }
            if (command == COMMAND_REVIEW_CLOSE)
            {
                Stop();
            }
        }


        /// <summary>
        /// Starts and records a server unless the user's ForwardingPorts forbid its remote port;
        /// with no user or no port list, no check is made.
        /// </summary>
        private void startServer(DevicePortAssociation association)
        {
            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (settings.User != null && settings.User.ForwardingPorts != null)
            {
                // A list holding only -1 falls through to start the server, so any port is
                // allowed; an empty list allows none.
                if(settings.User.ForwardingPorts.Count == 1 && settings.User.ForwardingPorts.First().Equals(-1))
                {
                    
                }
                else if (settings.User.ForwardingPorts.Count == 0)
                {
                    SystemLogger.LogInfo("User has no permissions to redirect any port.", null);
                    return;
                }
                else if (settings.User.ForwardingPorts.Count > 0)
                {
                    try
                    {
                        // The port must parse as a long and be listed: with ports {80, 443},
                        // RemotePort "443" starts a server and "8080" returns; "abc" is logged and
                        // returns.
                        long remotePort = long.Parse(association.RemotePort);
                        if (!settings.User.ForwardingPorts.Contains(remotePort))
                        {
                            return;
                        }
                    } catch (Exception e)
                    {
                        SystemLogger.LogException("Failed tostart server ", null, e,
                        (int)DalmeTor.Messages.ExceptionTag.ForwardingService,
                        null);
                        Debug.WriteLine(e);
                        return;
                    }       
                }
            }

            // listen runs before Add, so a server is recorded only if listen returns without
            // throwing.
            RoutingServer server = new RoutingServer(association);
            server.listen();
            runningServers.Add(server);
        }

        /// <summary>
        /// Rebuilds all forwards from stored settings: closes every server, reports and clears the
        /// edit counters, starts a server per association, then commits the updated settings.
        /// </summary>
        private void reviewSettings()
        {
            // A named, initially signalled auto-reset event used as a lock across processes that
            // open the same name: WaitOne lets one holder through and resets it, and Set in the
            // finally block admits the next waiter.
            EventWaitHandle eventWaitHandle =
                        new EventWaitHandle(true, EventResetMode.AutoReset, "91b022e0-303d-4659-8d99-4fd739c17849");
            eventWaitHandle.WaitOne();
            try
            {
                // The device polling callback changes runningServers too, under the same lock.
                lock (runningServers)
                {
                    AvailabilityProvider.Init();
                    closeRunningServers();

                    SettingsMessage settings = SecureStorage.getSettingsContent();

                    // Edit counts are sent only when at least one is nonzero, along with the
                    // session start and the user's email when a user is set.
                    if (!(settings.ForwardsChanged == 0 && settings.ForwardsCreated == 0 && settings.ForwardsRemoved == 0))
                    {
                        ServiceKeenTracker.Instance.sendEdits(settings.ForwardsCreated, settings.ForwardsChanged, settings.ForwardsRemoved, settings.SessionStarted,
                            settings.User != null ? settings.User.Email : null);
                    }

                    //send installation to track.
                    if (!string.IsNullOrWhiteSpace(settings.InstallationToTrack))
                    {
                        FinalizerTracker.Instance.sendInstallation(settings.InstallationToTrack);
                        // Cleared in the settings committed below, so the same installation is not
                        // sent again by a later review.
                        settings.InstallationToTrack = null;
                    }

                    foreach (DevicePortAssociation association in settings.Associations)
                    {
                        // Each association goes through startServer's port check, and rejected
                        // ones are simply not started.
                        startServer(association);
                    }
                    // A new session starts now with the counters at zero; commitSettings stores
                    // this along with the cleared installation value.
                    settings.SessionStarted = DateTime.Now;
                    settings.ForwardsChanged = 0;
                    settings.ForwardsCreated = 0;
                    settings.ForwardsRemoved = 0;
                    SecureStorage.commitSettings(settings);
                }
            }
            finally
            {
                // Set even when the review fails, so later reviews are not blocked for good.
                eventWaitHandle.Set();
                eventWaitHandle.Dispose();
            }
        }
        private void closeRunningServers()
        {
            // Callers hold the runningServers lock; the list is cleared only after every server
            // has been closed.
            foreach (RoutingServer server in runningServers)
            {
                server.close();
            }
            runningServers.Clear();
        }

        protected override void OnStart(string[] args)
        {
            if (myServiceHost != null)
            {
                myServiceHost.Close();
            }
            // Unhandled exceptions anywhere in the domain are logged with their text as the
            // reason.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


            // The review and polling setup run on a background task, so OnStart returns to the
            // Service Control Manager without waiting for them.
            new Task(() =>
            {
                reviewSettings();

                // Attached only after the first review finishes, so poll results act on servers
                // that review has already started.
                deviceValidator.OnUnauthorizedDevices += (list)  =>
                {
                    unauthorizedDevices = list;
                    lock (runningServers)
                    {
                        // The device check runs first; the port check then tests every remaining
                        // server, including ones just started, against freshly read settings.
                        checkAllowedDevicesAndCurrentConnections(list);
                        checkAndStopDisallowedServers();
                    }
                };
                deviceValidator.startPolling();
            }).Start();
        }

        /// <summary>
        /// Closes servers the port list no longer permits: an empty list closes all, a lone -1
        /// keeps all, otherwise a server stays only if its port parses and is listed. With ports
        /// {22}, servers on "3389" and on "abc" are both closed, the second after logging. No user
        /// or no list leaves every server running.
        /// </summary>
        private void checkAndStopDisallowedServers()
        {
            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (settings.User != null && settings.User.ForwardingPorts != null)
            {
                RESTShellUser user = settings.User;
                List<RoutingServer> serversShouldBeRemoved = new List<RoutingServer>();
                foreach (RoutingServer server in runningServers)
                {
                    if (user.ForwardingPorts != null)
                    {
                        if (user.ForwardingPorts.Count == 0)
                        {
                            server.close();
                            serversShouldBeRemoved.Add(server);
                        }else if (user.ForwardingPorts.Count == 1 && user.ForwardingPorts.ElementAt(0) == -1)
                        { 
                            continue;
                        } else if (user.ForwardingPorts.Count > 0)
                        {
                            try
                            {
                                long remotePort = long.Parse(server.association.RemotePort);
                                if (!user.ForwardingPorts.Contains(remotePort))
                                {
                                    server.close();
                                    serversShouldBeRemoved.Add(server);
                                }
                            }
                            catch (Exception e)
                            {
                                SystemLogger.LogException("Failed to parse port ", null, e,
                                (int)DalmeTor.Messages.ExceptionTag.ForwardingService,
                                null);
                                server.close();
                                serversShouldBeRemoved.Add(server);
                            }
                        }
                    }
                }
                // Removal waits until after the loop because changing a List while enumerating it
                // throws.
                foreach (RoutingServer toBeRemovedServer in serversShouldBeRemoved)
                {
                    runningServers.Remove(toBeRemovedServer);
                }
            }
            
        }

        /// <summary>
        /// Closes servers whose device is in the given list, then starts a server for each stored
        /// association whose device is not listed and that has no running server; both tests rely
        /// on the types' own equality.
        /// </summary>
        private void checkAllowedDevicesAndCurrentConnections(List<RESTShellDevice> unauthorizedDevices)
        {
            List<RoutingServer> serversShouldBeRemoved = new List<RoutingServer>();
            foreach (RoutingServer server in runningServers)
            {
                if (server.association != null && server.association.Device != null &&
                    unauthorizedDevices.Contains(server.association.Device))
                {
                    server.close();
                    serversShouldBeRemoved.Add(server);
                }
            }
            foreach (RoutingServer toBeRemovedServer in serversShouldBeRemoved)
            {
                runningServers.Remove(toBeRemovedServer);
            }

            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (settings.Associations != null)
            {
                foreach (DevicePortAssociation association in settings.Associations)
                {
                    if (!unauthorizedDevices.Contains(association.Device))
                    {
                        // Rebuilt on each pass, so servers started earlier in this loop count as
                        // active.
                        List<DevicePortAssociation> activeAssociations = runningServers.Select(x => x.association).ToList();
                        if (!activeAssociations.Contains(association))
                        {
                            // An association that startServer turns down stays absent from the
                            // running list, so the next poll tries it again.
                            startServer(association);
                        }
                    }
                }
            }

        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SystemLogger.LogException(
                "Unhandled service exception ",
                $"Reason: {e.ExceptionObject}",
                null,
                (int)DalmeTor.Messages.ExceptionTag.Unknown,
                null);

        }

        protected override void OnStop()
        {
            // The forwards close with the service; the next OnStart's review starts them again.
            lock (runningServers)
            {
                // Taking the lock first means a poll callback or review that holds it finishes
                // before the servers are closed.
                closeRunningServers();
            }
            if (myServiceHost != null)
            {
                myServiceHost.Close();
                myServiceHost = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name the service runs under; ProjectInstaller registers the service with the
        /// same SERVICE_NAME.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = SERVICE_NAME;
        }
    }
}
