/*
 * Keeps one shared processor that cmdlets get through Instance. Each Instance call binds the
 * calling cmdlet and builds new device, forward and account handlers. The private constructor runs
 * only on the first Instance call, so network availability is initialized once. Most cmdlets call
 * checkUser first and stop when it fails.
 */
using portholeCmdlet.Results;
using porthole.Handlers;
using System;
using System.Management.Automation;

namespace portholeCmdlet
{
    public class CommandProcessor
    {
        /// <summary>
        /// Created on the first Instance call and kept in a static field, so later calls reuse the
        /// same object.
        /// </summary>
        private static CommandProcessor _instance;
        public static CommandProcessor Instance(Cmdlet commandlet)
        {
            if(_instance == null) _instance = new CommandProcessor();

            //update commandlet (for error responses)
            _instance.Commandlet = commandlet;
            // New handlers on every call, so result properties left on an earlier cmdlet's
            // handlers are not read again.
            _instance.DeviceHandler = new DeviceHandler(true);
            _instance.ForwardHandler = new ForwardHandler(true);
            _instance.AccountHandler = new AccountHandler(true);

            // Handlers report errors through the cmdlet they hold, so each is pointed at the
            // current caller.
            _instance.AccountHandler.Commandlet = commandlet;
            _instance.DeviceHandler.Commandlet = commandlet;
            _instance.ForwardHandler.Commandlet = commandlet;
            return _instance;
        }

        public DeviceHandler DeviceHandler { get; private set; }
        public ForwardHandler ForwardHandler { get; private set; }
        public AccountHandler AccountHandler { get; private set; }

        private Cmdlet Commandlet { get; set; }

        private CommandProcessor()
        {
            //init network availability manager
            RenlaDor.Networking.AvailabilityProvider.Init();
        }

        /// <summary>
        /// A null, empty or whitespace stored auth token writes a non-terminating
        /// AuthenticationError and returns false.
        /// </summary>
        public bool checkUser()
        {
            var settings = RenlaDor.Storage.SecureStorage.getSettingsContent();
            if (String.IsNullOrWhiteSpace(settings.AuthToken))
            {
                Commandlet.WriteError(new ErrorRecord(new ApplicationException("There is no logged in user. Aborting."), "NoUserError", ErrorCategory.AuthenticationError, null));
                return false;
            }
            return true;
        }
    }
}
