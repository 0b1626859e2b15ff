/*
 * Parses the porthole command-line arguments and hands each recognized command to a device,
 * forward or account handler. It blocks on any task a handler returns, so the work finishes before
 * control goes back to the caller. A single lazily created instance owns the three handlers, which
 * the private constructor builds once, after AvailabilityProvider.Init. The first argument picks
 * the command and is matched case-insensitively. Login and setkey are checked first, so they work
 * without a stored auth token; every other input needs a non-blank token in the stored settings.
 * Wrong argument counts and unknown commands print a hint or the usage text, then end the process
 * through Environment.Exit.
 */
using RenlaDor.Networking;
using RenlaDor.Storage;
using DalmeTor.Messages;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;

namespace porthole.Handlers
{
    public class CommandHandler
    {
        /// <summary>
        /// Each constant is compared with the lowercased first argument, so it must stay lowercase
        /// to ever match. The text after the colon selects an action within the devices, forwards
        /// or account group.
        /// </summary>
        private const string COMMAND_DEVICES = "devices";
        private const string COMMAND_FORWARDS = "forwards";
        private const string COMMAND_ACCOUNT = "account";
        private const string COMMAND_DEVICES_TERMINAL = "devices:terminal";
        private const string COMMAND_DEVICES_STATUS = "devices:status";
        private const string COMMAND_DEVICES_COMMAND = "devices:command";
        private const string COMMAND_DEVICES_REBOOT = "devices:reboot";

        private const string COMMAND_FORWARDS_ADD = "forwards:add";
        private const string COMMAND_FORWARDS_DELETE = "forwards:delete";
        private const string COMMAND_ACCOUNT_LOGIN = "account:login";
        private const string COMMAND_ACCOUNT_LOGOUT = "account:logout";
        private const string COMMAND_ACCOUNT_SETKEY = "account:setkey";

        /// <summary>
        /// Each handler is created once in the constructor and reused for whichever command the
        /// shared instance dispatches.
        /// </summary>
        private DeviceHandler deviceHandler;
        private ForwardHandler forwardHandler;
        private AccountHandler accountHandler;

        private CommandHandler()
        {
            // The constructor is private and reached only through Instance, so in single-threaded
            // use this runs once per process, before any handler exists.
            AvailabilityProvider.Init();
            deviceHandler = new DeviceHandler(false);
            forwardHandler = new ForwardHandler(false);
            accountHandler = new AccountHandler(false);
        }

        private static CommandHandler _instance;
        /// <summary>
        /// Creates the instance on first access and returns that same object on every later access.
        /// </summary>
        public static CommandHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommandHandler();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Dispatches on args[0] only. Later arguments are passed on exactly as typed, without
        /// lowercasing. Each async handler call is waited on, so its output and errors complete
        /// before this method returns.
        /// </summary>
        public void HandleCommands(string[] args)
        {

            // The settings are loaded up front but read only for the auth-token gate, which comes
            // after the login and setkey branches.
            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (args.Length < 1)
            {
                displayManual();
                // Environment.Exit does not return, so an empty argument list never reaches the
                // dispatch below.
                Environment.Exit(10022);
            }
            else
            {
                if (args[0].ToLower().Equals(COMMAND_ACCOUNT_LOGIN))
                {
                    Console.Write("Login: ");
                    string userName = Console.ReadLine();
                    Console.Write("Password: ");
                    SecureString password = accountHandler.GetPassword();
                    // logIn takes a plain string, so the SecureString from the prompt is unwrapped
                    // through NetworkCredential's Password property.
                    string pass = new NetworkCredential(string.Empty, password).Password;
                    accountHandler.logIn(userName, pass).Wait();
                } 
                else 
                {
                    // Setkey is checked before the token gate, so a token can be stored when none
                    // exists yet. With exactly one argument it stores the token and returns;
                    // otherwise the process exits. Either way it never falls through to the checks
                    // below.
                    if(args[0].ToLower().Equals(COMMAND_ACCOUNT_SETKEY)) 
                    {
                        if(args.Length == 2)
                        {
                            accountHandler.setToken(args[1]).Wait();
                            return;
                        }
                        else
                        {
                            Console.WriteLine("You need to provide [auth token].");
                            System.Environment.Exit(10022);
                        }
                    }
                    // From here on, every remaining input, including an unrecognized command,
                    // needs a non-blank stored token. Without one, the process exits before any
                    // dispatch.
                    if (string.IsNullOrWhiteSpace(settings.AuthToken))
                    {
                        Console.WriteLine("There is no logged in user. Aborting.");
                        Environment.Exit(1394);
                    }
                    else if (args[0].ToLower().Equals(COMMAND_DEVICES))
                    {
                        deviceHandler.displayDeviceList().Wait();
                    }
                    else if (args[0].ToLower().Equals(COMMAND_FORWARDS))
                    {
                        forwardHandler.displayForwardList();
                    }
                    else if (args[0].ToLower().Equals(COMMAND_DEVICES_REBOOT))
                    {
                        if (args.Length == 2)
                        {
                            deviceHandler.rebootDevice(args[1]).Wait();
                        }
                        else
                        {
                            Console.WriteLine("You need to provide device ID.");
                            System.Environment.Exit(10022);
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_DEVICES_COMMAND))
                    {
                        if (args.Length < 3)
                        {
                            Console.WriteLine("You need to provide device ID and the command");
                            System.Environment.Exit(10022);
                        }
                        else
                        {
                            string deviceId = args[1];
                            // Everything after the device ID is joined back together with single
                            // spaces. For example, "devices:command dev1 ls -la" sends "ls -la" to
                            // dev1.
                            StringBuilder command = new StringBuilder(args[2]);
                            if (args.Length > 3)
                            {
                                for (int i = 3; i < args.Length; i++)
                                {
                                    command.Append(" ");
                                    command.Append(args[i]);
                                }
                            }
                            deviceHandler.issueCommand(deviceId, command.ToString()).Wait();
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_DEVICES_STATUS))
                    {
                        // With no device ID, null is passed, which the usage text describes as
                        // listing the status of every device.
                        if (args.Length == 1)
                        {
                            deviceHandler.checkDeviceStatus(null).Wait();
                        }
                        else if (args.Length == 2)
                        {
                            deviceHandler.checkDeviceStatus(args[1]).Wait();
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_DEVICES_TERMINAL))
                    {
                        if (args.Length == 2)
                        {
                            deviceHandler.commandConnectToDevice(args[1]).Wait();
                        }
                        else
                        {
                            Console.WriteLine("You need to provide device ID.");
                            System.Environment.Exit(10022);
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_FORWARDS_ADD))
                    {
                        // With four arguments the values go through as strings in the order local
                        // port, device ID, remote port, and the flag defaults to true, the same as
                        // an explicit "local". For example, "forwards:add 8080 dev1 80 global"
                        // calls addForward("8080", "dev1", "80", false).
                        if (args.Length == 4)
                        {
                            forwardHandler.addForward(args[1], args[2], args[3], true).Wait();
                        } 
                        else if (args.Length == 5) 
                        {
                             // The mode word is matched case-insensitively; any word other than
                             // local or global exits with the usage hint.
                             if(args[4].ToLower().Equals("local")) 
                             {
                                forwardHandler.addForward(args[1], args[2], args[3], true).Wait();
                             } 
                             else if (args[4].ToLower().Equals("global"))
                             {
                                 forwardHandler.addForward(args[1], args[2], args[3], false).Wait();
                             } 
                             else
                             {
                                Console.WriteLine("You need to provide [local port] [device ID] [remote port] [local/global].");
                                System.Environment.Exit(10022);
                             }
                        } else
                        {
                            Console.WriteLine("You need to provide [local port] [device ID] [remote port] [local/global].");
                            System.Environment.Exit(10022);
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_FORWARDS_DELETE))
                    {
                        if (args.Length == 2)
                        {
                            forwardHandler.deleteForward(args[1]);
                        }
                        else
                        {
                            Console.WriteLine("You need to provide [local port].");
                            System.Environment.Exit(10022);
                        }
                    }
                    else if (args[0].ToLower().Equals(COMMAND_ACCOUNT))
                    {
                        accountHandler.showProfile().Wait();
                    }
                    else if (args[0].ToLower().Equals(COMMAND_ACCOUNT_LOGOUT))
                    {
                        accountHandler.logout().Wait();
                    }
                    else
                    {
                        // An unrecognized command reaches this point only when a token is stored;
                        // otherwise the token gate has already exited.
                        displayManual();
                        System.Environment.Exit(10022);
                    }
                }
            }

        }

        private string getAppVersion()
        {
            string version = null;
            try
            {
                // GetName().Version can be null. In that case ToString throws, and the catch
                // reports "N/A" just as it does for any other failure.
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                version = "N/A";
            }

            return version;
        }

        private void displayManual()
        {
            // Line breaks are hard-coded as CRLF on every platform. The last entry has no trailing
            // break because WriteLine adds the final newline.
            StringBuilder s = new StringBuilder();
            s.Append("Porthole version:").Append(getAppVersion()).Append("\r\n");
            s.Append("Usage: ").Append("\r\n");
            s.Append("\r\n").Append("porthole account").Append("\r\n");
            s.Append("Displays info about current user.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole devices").Append("\r\n");
            s.Append("Lists all available devices.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole forwards").Append("\r\n");
            s.Append("Lists all assigned forwards.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole account:login").Append("\r\n");
            s.Append("To log in. You will be prompted for username and password");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole account:setkey [auth token]").Append("\r\n");
            s.Append("To re-use existing user session.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole account:logout [logout]").Append("\r\n");
            s.Append("To log out.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole devices:status [device ID]").Append("\r\n");
            s.Append("To check the online status of specified device. Device ID is optional, if not provided the list of device statuses will be displayed.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole devices:reboot [device ID]").Append("\r\n");
            s.Append("To reboot specified device.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole devices:command [device ID] [command]").Append("\r\n");
            s.Append("To issue a command for specified device.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole devices:terminal [device ID]").Append("\r\n");
            s.Append("To start a terminal session with specified device.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole forwards:add [local port] [device ID] [remote port]").Append("\r\n");
            s.Append("To add a forward where local port is this machine port and remote port is a port of external device to forward local port to.");
            s.Append("\r\n");
            s.Append("\r\n").Append("porthole forwards:delete [local port]").Append("\r\n");
            s.Append("To remove forward assigned to specified local port.");
            Console.WriteLine(s.ToString());
        }


    }
}
