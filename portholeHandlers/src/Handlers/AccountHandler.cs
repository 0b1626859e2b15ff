/*
 * Runs the account commands of a shell client (log out, show the profile, log in with an optional
 * second-factor code, and switch to a given token) against the REST service from
 * ShellAPI.Instance(), keeping the auth token and user in settings that SecureStorage reads and
 * commits. Each command has the same two modes. In console mode it prints the outcome and ends the
 * process with Environment.Exit on every failure and on some successes. In cmdlet mode it adds an
 * ErrorRecord to the returned list, or stores the fetched user in a result property for the caller
 * to read. Both modes prompt and read from Console directly.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using RenlaDor.Networking;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using DalmeTor.Messages;
using ShellCore.RenlaDor.Networking.RESTMessages;
using ShellCore.Networking;

namespace porthole.Handlers
{
    public class AccountHandler
    {
        /// <summary>
        /// Error ID given to every ErrorRecord built here for a failed REST call.
        /// </summary>
        private const string ERROR_ID_CONNECTION_ERROR = "ConnectionError";

        /// <summary>
        /// The mode is fixed for the handler's lifetime. True means collect ErrorRecords and fill
        /// the result properties instead of printing and exiting.
        /// </summary>
        public AccountHandler(bool isCmdlet)
        {
            this.isCmdlet = isCmdlet;
        }

        public Cmdlet Commandlet { get; set; }

        /// <summary>
        /// Returns an empty list except in cmdlet mode with no stored token. The server logout is
        /// awaited before the local settings are replaced.
        /// </summary>
        public async Task<List<ErrorRecord>> logout()
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();

            SettingsMessage settings = SecureStorage.getSettingsContent();
            // A token made only of whitespace counts as no logged-in user.
            if (string.IsNullOrWhiteSpace(settings.AuthToken))
            {
                if (!isCmdlet)
                {
                    Console.WriteLine("There is no logged in user. Aborting.");
                    // Console mode ends the process here, so the return below is never reached on
                    // this path.
                    Environment.Exit(1394);
                }
                else
                {
                    errors.Add(new ErrorRecord(new InvalidOperationException("There is no logged in user. Aborting."), "NoUser", ErrorCategory.AuthenticationError, null));
                }
            }
            else
            {
                Console.WriteLine("Are you sure you want to log out? [yes/no] [y/n]");
                string response = Console.ReadLine();
                // A null answer (end of input) counts as a cancel.
                if (response != null && (response.ToLower().Equals("yes") || response.ToLower().Equals("y")))
                {
                    Console.WriteLine("Logging out...");
                    await ShellAPI.Instance().GetShellRESTService().logout();
                    // A new SettingsMessage replaces the whole stored settings rather than editing
                    // them, so the token and cached user are dropped and only the NO_USER flag is
                    // set.
                    SettingsMessage freshSettings = new SettingsMessage();
                    freshSettings.PortholeAppChanged = (int) SettingsMessage.AppChangedState.NO_USER;
                    SecureStorage.commitSettings(freshSettings);
                    Console.WriteLine("Logged out successfully.");
                }
                else
                {
                    Console.WriteLine("Cancelled.");
                }
            }

            return errors;
        }

        /// <summary>
        /// Set only in cmdlet mode after a successful fetch; otherwise it keeps any earlier value.
        /// </summary>
        public RESTShellUser ProfileResult { get; set; }

        public async Task<List<ErrorRecord>> showProfile()
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();

            Console.WriteLine("Getting profile...");
            SettingsMessage settings = SecureStorage.getSettingsContent();
            // Passes null for the token, unlike setToken, which passes the token it is checking.
            var response = await ShellAPI.Instance().GetShellRESTService().getProfile(null);
            if (response.isValid())
            {
                // The cached user in stored settings is refreshed in both modes before any output.
                settings.User = response.getExpectedResponse();
                SecureStorage.commitSettings(settings);

                if (!isCmdlet)
                {
                    Console.WriteLine("Signed in as " + settings.User.Name + " (" + settings.User.Email + ")");
                }
                else
                {
                    ProfileResult = response.getExpectedResponse();
                }
            }
            else
            {
                if (!isCmdlet)
                {
                    // If the response carries no error object, the message ends in " unknown
                    // error." instead.
                    Console.WriteLine("Error getting profile:" + (response.getError() != null ? response.getError().getMessage() : " unknown error."));
                    Environment.Exit(10061);
                }
                else
                {
                    errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Error getting profile:" + (response.getError() != null ? response.getError().getMessage() : " unknown error.")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
                }
            }

            return errors;
        }

        /// <summary>
        /// Reads keys without echo until Enter. Backspace drops the last character, and any other
        /// key is appended as its KeyChar. For example, typing a, b, Backspace, c, Enter returns
        /// "ac" and leaves "**" on screen.
        /// </summary>
        public SecureString GetPassword()
        {
            var pwd = new SecureString();
            while (true)
            {
                ConsoleKeyInfo i = Console.ReadKey(true);
                if (i.Key == ConsoleKey.Enter)
                {
                    break;
                }
                else if (i.Key == ConsoleKey.Backspace)
                {
                    if (pwd.Length > 0)
                    {
                        pwd.RemoveAt(pwd.Length - 1);
                        // Moves back, overwrites the asterisk with a space, and moves back again,
                        // so one mask character disappears.
                        Console.Write("\b \b");
                    }
                }
                else
                {
                    pwd.AppendChar(i.KeyChar);
                    Console.Write("*");
                }
            }
            return pwd;
        }

        public RESTShellUser LoginResult { get; set; }

        /// <summary>
        /// Starts from an empty SettingsMessage, so a successful login discards every earlier
        /// settings field. The token is committed before the profile is requested, then committed
        /// again together with the user.
        /// </summary>
        public async Task<List<ErrorRecord>> logIn(string username, string password)
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();

            Console.WriteLine();
            Console.WriteLine("Logging in...");
            SettingsMessage settings = new SettingsMessage();
            var response = await ShellAPI.Instance().GetShellRESTService().Connect(username, password, false);
            if (response.isValid())
            {
                bool canProceed = false;

                // A non-null AuthyToken sends the login through a code prompt and verify2faToken.
                // The stored token then comes from the verify response rather than from Connect.
                if ( response.getExpectedResponse().AuthyToken != null)
                {
                    Console.WriteLine("Enter authentication code:");
                    string token = Console.ReadLine();
                    var tokenResponse = await ShellAPI.Instance().GetShellRESTService().verify2faToken(username, token);
                    if ( tokenResponse.isValid())
                    {
                        settings.AuthToken = tokenResponse.getExpectedResponse().Token;
                        settings.PortholeAppChanged = (int) SettingsMessage.AppChangedState.USER_CHANGED;
                        // After a failed code check nothing is committed, and canProceed stays
                        // false.
                        SecureStorage.commitSettings(settings);
                        canProceed = true;
                    }
                    else
                    {
                        if (!isCmdlet)
                        {
                            Console.WriteLine("Authentication failed: " + (tokenResponse.getError() != null ? tokenResponse.getError().getMessage() : " unknown error"));
                            Environment.Exit(1326);
                        }
                        else
                        {
                            errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Authentication failed: " + (tokenResponse.getError() != null ? tokenResponse.getError().getMessage() : " unknown error")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));

                        }
                    }
                }
                else
                {
                    // This path commits without the USER_CHANGED flag; the flag is added by the
                    // commit after the profile fetch.
                    settings.AuthToken = response.getExpectedResponse().Token;
                    SecureStorage.commitSettings(settings);
                    canProceed = true;
                }

                if (canProceed)
                {
                    var userResponse = await ShellAPI.Instance().GetShellRESTService().getProfile(null);
                    // A failed profile fetch does not fail the login. The user stays null and the
                    // message omits the name.
                    if (userResponse.isValid())
                    {
                        settings.User = userResponse.getExpectedResponse();
                    }
                    settings.PortholeAppChanged = (int)SettingsMessage.AppChangedState.USER_CHANGED;
                    SecureStorage.commitSettings(settings);

                    if (!isCmdlet)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Logged in successfully");
                        if (settings.User != null)
                        {
                            sb.Append(" as ").Append(settings.User.Name).Append(" (").Append(settings.User.Email).Append(").");
                        }
                        else
                        {
                            sb.Append(".");
                        }
                        Console.WriteLine(sb.ToString());
                        // Console mode exits with 0 on success, so the return below is reached
                        // only in cmdlet mode or on cancel-free failures recorded as errors.
                        Environment.Exit(0);
                    }
                    else
                    {
                        // May be null when the profile fetch failed.
                        LoginResult = settings.User;
                    }
                }
            }
            else
            {
                if (!isCmdlet)
                {
                    Console.WriteLine("Couldn't log in:" + (response.getError() != null ? response.getError().getMessage() : " unknown error."));
                    Environment.Exit(1326);
                }
                else
                {
                    errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Couldn't log in:" + (response.getError() != null ? response.getError().getMessage() : " unknown error.")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
                }
            }
            // In cmdlet mode the list is empty on success and holds one record on failure.
            return errors;
        }

        public RESTShellUser SetTokenResult { get; set; }

        /// <summary>
        /// Validates the token by fetching the profile with it. On success it clears DataStorage
        /// and replaces the settings with this token, its user and TOKEN_CHANGED. On failure
        /// nothing stored is touched, so the old user stays logged in.
        /// </summary>
        public async Task<List<ErrorRecord>> setToken(string token)
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();

            Console.WriteLine("Validating token...");
            var response = await ShellAPI.Instance().GetShellRESTService().getProfile(token);
            if (response.isValid())
            {
                Console.WriteLine("Token is valid, changing user...");
                // Clearing happens only after validation succeeds, so an invalid token leaves the
                // previous user's data in place.
                DataStorage.clear();
                SettingsMessage settings = new SettingsMessage();
                settings.AuthToken = token;
                settings.User = response.getExpectedResponse();
                settings.PortholeAppChanged = (int) SettingsMessage.AppChangedState.TOKEN_CHANGED;
                SecureStorage.commitSettings(settings);
                if (!isCmdlet)
                {
                    Console.WriteLine("Success.");
                    Environment.Exit(0);
                }
                else
                {
                    SetTokenResult = settings.User;
                }
            }
            else
            {
                if (!isCmdlet)
                {
                    Console.WriteLine("Invalid token. Keeping old user:" + (response.getError() != null ? response.getError().getMessage() : " unknown error."));
                    Environment.Exit(12);
                }
                else
                {
                    errors.Add(new ErrorRecord(new System.Runtime.InteropServices.ExternalException("Invalid token. Keeping old user:" + (response.getError() != null ? response.getError().getMessage() : " unknown error.")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
                }
            }

            return errors;
        }

        /// <summary>
        /// Set once by the constructor and read by every command to choose its mode.
        /// </summary>
        private bool isCmdlet;
    }
}
