using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace DalmeTor.Controllers
{
    /// <summary>
    /// Provides methods to perform operations on the Porthole Service
    /// </summary>
    public class ServiceHandler
    {
        /// <summary>
        /// Created lazily on the first read of Instance.
        /// </summary>
        private static ServiceHandler _instance;
        
        public const string SERVICE_NAME = "ZendaVex";
        /// <summary>
        /// Custom code the service handles by rereading its settings. Windows accepts custom
        /// commands only in the range 128–255.
        /// </summary>
        public const int COMMAND_REVIEW_SETTINGS = 131;

        /// <summary>
        /// What getServiceStatus returns: -1 when the service is not installed, otherwise the
        /// ServiceControllerStatus value.
        /// </summary>
        public const int STATUS_NOT_INSTALLED = -1;
        public const int STATUS_STOPPED = (int)ServiceControllerStatus.Stopped;
        public const int STATUS_START_PENDING = (int)ServiceControllerStatus.StartPending;
        public const int STATUS_STOP_PENDING = (int)ServiceControllerStatus.StopPending;
        public const int STATUS_RUNNING = (int)ServiceControllerStatus.Running;
        public const int STATUS_CONTINUE_PENDING = (int)ServiceControllerStatus.ContinuePending;
        public const int STATUS_PAUSE_PENDING = (int)ServiceControllerStatus.PausePending;
        public const int STATUS_PAUSED = (int)ServiceControllerStatus.Paused;
        
        /// <summary>
        /// The update that commandServiceUpdate started last, or null. The command line waits for
        /// it before the process ends.
        /// </summary>
        public Task LastUpdate { get; private set; }

        public static ServiceHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ServiceHandler();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Creates an instance of the ServiceHandler class. Uses the Singleton pattern to create or retrieve an existing instance of the class
        /// </summary>
        private ServiceHandler()
        {

        }

        /// <summary>
        /// Updates the Service by asking it to review the settings in the SecureStorage and waiting until it is running
        /// </summary>
        public void commandServiceUpdate()
        {
            // Runs on the thread pool so the caller does not block. Failures are only written to
            // debug output, and the caller is never told. The task is kept in LastUpdate.
            Task setserviceTask = new Task(new System.Action(() =>
            {
                // Starts the service if it is stopped before sending the command. The returned
                // message is ignored.
                checkService();// validate its existence
                try
                {
                    var serviceTimeout = new TimeSpan(0, 0, 10);
                    using ServiceController sc = new ServiceController(SERVICE_NAME);
                    // Throws if the service is not running or is missing. The catch below logs it.
                    sc.ExecuteCommand(COMMAND_REVIEW_SETTINGS);
                    // Waits at most 10 seconds. A timeout throws and is logged like any other
                    // failure.
                    sc.WaitForStatus(ServiceControllerStatus.Running, serviceTimeout);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }));

            setserviceTask.Start();
            LastUpdate = setserviceTask;

        }

        /// <summary>
        /// Returns an item corresponding to the ServiceControllerStatus value for the service, if the service exists, or -1 if the service does not exist.
        /// <see cref="ServiceControllerStatus"/>
        /// </summary>
        /// <returns>An item corresponding to the ServiceControllerStatus value for the service, if the service exists, or -1 if the service does not exist</returns>
        public int getServiceStatus()
        {
            // Matches the exact, case-sensitive ServiceName, not the display name.
            if (ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(SERVICE_NAME)))
            {
                using ServiceController sc = new ServiceController();
                sc.ServiceName = SERVICE_NAME;
                // Status values start at 1 (Stopped), so they cannot collide with -1.
                return (int) sc.Status;
                    
            }
            return STATUS_NOT_INSTALLED;
        }

        /// <summary>
        /// Checks if the Porthole service is installed and if it is running
        /// </summary>
        /// <returns>An explanatory message if there was a problem, otherwise null</returns>
        public string checkService()
        {
            if (ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals(SERVICE_NAME)))
            {
                using ServiceController sc = new ServiceController();
                sc.ServiceName = SERVICE_NAME;
                Debug.WriteLine("The {0} service status is currently set to {1}", new object[] { SERVICE_NAME, sc.Status.ToString() });

                // Only Stopped triggers a start. StartPending, Paused and other states take the
                // "already running" branch.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    // Start the service if the current status is stopped.
                    Debug.WriteLine("Starting the {0} service ...", new object[] { SERVICE_NAME });
                    try
                    {
                        // Start the service, and wait until its status is "Running".
                        sc.Start();
                        // Waits at most 10 seconds; a service that fails and stops again ends the
                        // wait with a timeout.
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));

                        // Display the current service status.
                        Debug.WriteLine("The {0} service status is now set to {1}.", new object[] { SERVICE_NAME, sc.Status.ToString() });
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
                    {
                        // A failed start or a start that times out becomes a message. Other
                        // exceptions propagate to the caller.
                        Debug.WriteLine("Could not start the {0} service.", new object[] { SERVICE_NAME });
                        Debug.WriteLine(ex.Message);
                        return  "Could not start the service " + SERVICE_NAME + "\r\n\r\n" + ex.Message;
                    }
                }else{
                    Debug.WriteLine("Service {0} already running.", new object[] { SERVICE_NAME });
                }
            }else{
                return "Please install the " + SERVICE_NAME;
            }
            
            // Null means the service exists and was running or was started.
            return null;
        }
    }
}
