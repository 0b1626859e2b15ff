/*
 * Records usage analytics through a Keen client. Constructing a subclass runs Initialize once,
 * which builds the client and attaches global properties for client type, OS version and app
 * version. Callers build a property dictionary, optionally adding the stored user name, and pass
 * it to TrackRawEvent, which adds and optionally sends the event on a thread-pool task. summaryMap
 * holds per-key totals that SessionPageViewUnpause and SessionPageViewPause accumulate as
 * milliseconds.
 */
using Keen.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using DalmeTor.Messages;

namespace RenlaDor.Utils
{
    public class KeenTracker
    {
        public static string CLIENT_TYPE = "Windows WPF";

        /// <summary>
        /// Read only inside Initialize, so any change must happen before the first instance is
        /// constructed; an existing client keeps the values it was built with.
        /// </summary>
        public static string PROJECT_ID = "YOUR_KEEN_PROJECT_ID";
        public static string WRITE_KEY = "YOUR_KEEN_WRITE_KEY";
        public static string READ_KEY = "YOUR_KEEN_READ_KEY";

        /// <summary>
        /// Of the string constants from here down, only KEY_USER_NAME is read inside this class, by
        /// fillDictWithUser.
        /// </summary>
        public const string EVENT_CLICKSTREAM = "clickstream";
        public const string EVENT_SESSION_SUMMARY = "session_summary";

        public const string SUMMARY_LOGIN_ATTEMPTS = "login_attempts";
        public const string SUMMARY_SIGNUP_ATTEMPTS = "signup_attempts";
        public const string SUMMARY_RESET_ATTEMPTS = "reset_password_attempts";
        public const string SUMMARY_ALERT_DISMISS_ATTEMPTS = "alert_dismiss_attempts";
        public const string SUMMARY_ALERT_ACK_ATTEMPTS = "alert_acknowledge_attempts";

        public const string SUMMARY_TRANSACTIONS_VIEWED = "transactions_viewed";
        public const string SUMMARY_DEVICES_ACCESSED = "devices_accessed";
        public const string SUMMARY_DEVICES_REGISTERED = "devices_registered";
        public const string SUMMARY_SETTINGS_CHANGED = "settings_changed";
        public const string SUMMARY_DEVICES_FAVOURITED = "devices_favourited";

        public const string EVENT_TYPE_PAGEVIEW = "windows_wpf_page_opened";
        public const string EVENT_TYPE_SIGNUP = "windows_wpf_signup";
        public const string EVENT_TYPE_SIGNIN = "windows_wpf_signin";
        public const string EVENT_TYPE_GET_SCRIPT = "windows_wpf_get_install_script";
        public const string EVENT_TYPE_RESET_PASSWORD = "windows_wpf_reset_password";
        public const string EVENT_TYPE_TERMINAL_OPENED = "windows_wpf_terminal_opened";
        public const string EVENT_TYPE_LOGOUT = "windows_wpf_logout";
        public const string EVENT_TYPE_CHECK_SIGNUP_TOKEN = "windows_wpf_check_signup_token";
        public const string EVENT_TYPE_SIGNUP_COMPLETE = "windows_wpf_signup_complete";
        public const string EVENT_TYPE_ALERT_DISMISS = "windows_wpf_alert_dismiss";
        public const string EVENT_TYPE_ALERT_ACKNOWLEDGE = "windows_wpf_alert_acknowledge";
        public const string EVENT_TYPE_DEVICE_REGISTERED = "windows_wpf_device_registered";
        public const string EVENT_TYPE_DEVICE_FAVOURITED = "windows_wpf_device_favourited";
        public const string EVENT_TYPE_DEVICE_UNFAVOURITED = "windows_wpf_device_unfavourited";
        public const string EVENT_TYPE_DEVICE_UI_OPENED = "windows_wpf_device_ui_opened";
        public const string EVENT_TYPE_TAG_TRANSACTIONS_OPENED = "windows_wpf_tag_transactions_opened";
        public const string EVENT_TYPE_TAG_DETAILS_OPENED = "windows_wpf_tag_details_opened";
        public const string EVENT_TYPE_TRANSACTION_DETAILS_OPENED = "windows_wpf_transaction_details_opened";
        public const string EVENT_TYPE_TAG_MUTE_ALL = "windows_wpf_tag_mute_all";
        public const string EVENT_TYPE_TAG_UNMUTE_ALL = "windows_wpf_tag_unmute_all";
        public const string EVENT_TYPE_TAG_MUTE = "windows_wpf_tag_mute";
        public const string EVENT_TYPE_TAG_UNMUTE = "windows_wpf_tag_unmute";

        public const string KEY_EVENT_TYPE = "event_type";
        public const string KEY_USER_ID = "user_id";
        public const string KEY_SCRIPT_TOKEN = "script_token";
        public const string KEY_USER_NAME = "username";
        public const string KEY_COMPANY_ID = "company_id";
        public const string KEY_COMPANY_NAME = "company_name";
        public const string KEY_DEV = "dev";
        public const string KEY_PAGE = "page";
        public const string KEY_ALERT_ID = "alert_id";
        public const string KEY_DEVICE_ID = "device_id";
        public const string KEY_DEVICE_NAME = "device_name";
        public const string KEY_DATE_JOINED = "date_joined";
        public const string KEY_MELLEDOR_USER_TYPE = "melledor_user_type";
        public const string KEY_TAG = "tag";
        public const string KEY_TAG_ID = "tag_id";
        public const string KEY_TRANSACTION_ID = "transaction_id";
        public const string KEY_DATABASE_ID = "database_id";
        public const string KEY_DATABASE_NAME = "database_name";
        public const string VALUE_MELLEDOR_USER_TAG = "tag";
        public const string VALUE_MELLEDOR_USER_CUSTOMER = "customer";

        /// <summary>
        /// One start time is shared by every tracking key, so each pause measures from the most
        /// recent SessionPageViewUnpause, whatever key that call used.
        /// </summary>
        private DateTime sessionStartTime;

        public bool LoggedOut { get; set; }

        /// <summary>
        /// Null until Initialize runs, which the constructor does, so it is set by the time a
        /// constructed instance is used.
        /// </summary>
        protected KeenClient client;

        /// <summary>
        /// Guarded by the initialized flag, so later calls do nothing and the client and its global
        /// properties are built once per instance.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;

                ProjectSettingsProvider settings = new ProjectSettingsProvider(PROJECT_ID, null, WRITE_KEY, READ_KEY, null);
                client = new KeenClient(settings);
                client.AddGlobalProperty("client", CLIENT_TYPE);
                //OS
                try
                {
                    string version = Environment.OSVersion.ToString();
                    // If the registry key or value is missing, the resulting exception skips the
                    // os_version property entirely; the remaining setup still runs because the
                    // catch is local to this block.
                    var localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                    var productName = (string)localKey.GetValue("ProductName");
                    if (version != null)
                    {
                        if (productName != null)
                        {
                            // Appends the registry ProductName in parentheses after the
                            // Environment.OSVersion text.
                            version = version + " (" + productName + ")";
                        }
                        client.AddGlobalProperty("os_version", version);
                    }

                } catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }


                //APPVersion
                client.AddGlobalProperty("app_version", GetAppVersion());

            }
        }

        /// <summary>
        /// Values are stored as boxed long, starting at 0L, because SessionPageViewPause unboxes
        /// them with (long); a value of another numeric type there would throw
        /// InvalidCastException.
        /// </summary>
        public Dictionary<string, object> summaryMap = new Dictionary<string, object>();

        /// <summary>
        /// Field initializers run before the constructor body, so this is false when the
        /// constructor calls Initialize.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Protected, so instances come only from subclasses, and each one is initialized here.
        /// </summary>
        protected KeenTracker()
        {
            Initialize();
        }

        /// <summary>
        /// Returns before sending finishes; send failures are written to the debug output and not
        /// reported to the caller.
        /// </summary>
        public void flushAndSendCachedEvents()
        {
            Task.Run(async () =>
            {
                try
                {
                    await client.SendCachedEventsAsync();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                }
            });
        }

        /// <summary>
        /// Adds the user name under KEY_USER_NAME only when a user is stored. Dictionary.Add throws
        /// if the key is already present, so call this at most once per dictionary.
        /// </summary>
        public static void fillDictWithUser(Dictionary<string, object> builder)
        {
            string username = getUserName();
            if (username != null) builder.Add(KEY_USER_NAME, username);
        }

        protected static string getUserName()
        {
            string username = null;
            // Reads the persisted settings each call; a settings object with no User yields null.
            SettingsMessage settings = RenlaDor.Storage.SecureStorage.getSettingsContent();
            if (settings.User != null)
            {
                username = settings.User.Name;
            }
            return username;
        }

        public static void fillKeenDictWithStandardData(Dictionary<string, object> dict)
        {
            fillDictWithUser(dict);
        }

        /// <summary>
        /// Seeds a missing key with 0L so the unboxing in SessionPageViewPause succeeds.
        /// </summary>
        public void makeSureCountEntryExists(string key)
        {
            if (!summaryMap.ContainsKey(key))
            {
                summaryMap.Add(key, 0L);
            }
        }

        public void SessionPageViewUnpause(string trackingKey)
        {
            this.sessionStartTime = DateTime.Now;
            makeSureCountEntryExists(trackingKey);
        }

        /// <summary>
        /// Adds the milliseconds since the last unpause to the stored total for trackingKey. For
        /// example, an unpause at 1000 ms, a pause at 4500 ms and a stored 2000 give 3500 + 2000 =
        /// 5500.
        /// </summary>
        public void SessionPageViewPause(string trackingKey)
        {
            makeSureCountEntryExists(trackingKey);

            long? elapsedTimeMS = DateUtils.DateTimeToMillis(DateTime.Now) - DateUtils.DateTimeToMillis(sessionStartTime);
            long? totalSessionTime = (long)summaryMap[trackingKey];
            if (totalSessionTime != null)
            {
                elapsedTimeMS += (long)summaryMap[trackingKey];
                summaryMap[trackingKey] = elapsedTimeMS;
            }
        }

        /// <summary>
        /// Returns the entry assembly's version text, or "N/A" if it cannot be read, for example
        /// when GetEntryAssembly returns null and the chained call throws.
        /// </summary>
        public static string GetAppVersion()
        {
            string version = null;
            try
            {
                version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            } catch (Exception)
            {
                version = "N/A";
            }
            return version;
        }

        /// <summary>
        /// Returns false for an empty name or a null or empty dictionary; otherwise it queues the
        /// work and returns true before the event is added, so true does not mean the event was
        /// delivered. The dictionary is read on another thread, so callers should not change it
        /// after the call.
        /// </summary>
        public bool TrackRawEvent(string eventName, Dictionary<string, object> dict, bool doNotSendYet)
        {
            try
            {
                if (string.IsNullOrEmpty(eventName)) return false;
                if (dict != null && dict.Count > 0)
                {
                    var task = Task.Run(() =>
                    {
                        try
                        {
                            string json = AbstractMessage.Serialize(dict);
                            // Serializes only to write the event to the debug output; the client
                            // receives the dictionary itself.
                            System.Diagnostics.Debug.WriteLine("TRACKING event: " + eventName + "\r\n" + json);
                            client.AddEvent(eventName, dict);
                            // When doNotSendYet is true the event stays cached until
                            // flushAndSendCachedEvents or a later call without the flag sends it;
                            // otherwise this task blocks until the send completes.
                            if (!doNotSendYet) client.SendCachedEventsAsync().GetAwaiter().GetResult();
                        } catch (Exception e)
                        {
                            Debug.WriteLine(e.Message);
                        }
                    });
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }
        }

    }
}
