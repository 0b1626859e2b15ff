/*
 * Groups UI helpers: spotting a few misspelt email domains, checking an agent version against a
 * fixed minimum, hashing an email for Gravatar and reading the app version. Page resume and pause
 * calls go to ShellKeenTracker, keyed by a tracking key, and resume also records the page name.
 * setError pairs validation with AnimationUtils by shaking the input box and showing the message.
 * Only getCurrentUserName and setViewEnabled need the singleton instance.
 */
using Microsoft.HockeyApp;
using ShellCore;
using ShellCore.RenlaDor.Utils;
using ShellCore.Networking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Telrato.UI.Utils;
using RenlaDor;
using DalmeTor.Messages;
using RenlaDor.Storage;

namespace Shell.Utils
{
    public class PageHandler
    {
        private static PageHandler _instance;

        public static PageHandler Instance()
        {
            if (_instance == null)
                _instance = new PageHandler();
            return _instance;
        }

        /// <summary>
        /// hasTypos compares these against the lowercased address, so an entry must be lowercase to
        /// ever match.
        /// </summary>
        public static List<string> COMMON_EMAIL_TYPOS = new List<String>{ "gamil.com","gmaol.com","icould.com","outlock.com" };

        private PageHandler()
        {
            ShellAPI.Instance().GetShellRESTService().OnSessionExpired += () =>
            {
            };
        }


       public static string  hasTypos(String email)
        {
            foreach(String typo in COMMON_EMAIL_TYPOS)
            {
                if (email.ToLower().EndsWith(typo)) return typo;
            }

            return null;

        }
        /// <summary>
        /// Compares dot-separated components one by one against 0.4.23 and decides at the first
        /// that differs. Traces: "0.5.1" passes at 5 &gt; 4, "0.4.22" fails at 22 &lt; 23, "1"
        /// passes at 1 &gt; 0, and "0.4" passes because it matches on both of its components.
        /// </summary>
        public static bool checkAgentVersion(string version)
        {
            var versionsString = version.Split('.');
            var versions = new List<long?>();
            var minimum = new List<long?>();
            minimum.Add(0);
            minimum.Add(4);
            minimum.Add(23);
            foreach (var versionString in versionsString)
            {
                // A component that isn't an integer, including the empty piece in "" or "0..4",
                // makes the check return false instead of throwing.
                try
                {
                    versions.Add(int.Parse(versionString));
                }catch(Exception e)
                {
                    Debug.WriteLine(e);
                    return false;
                }
            }
            if (versionsString.Length != versions.Count) return false;
            else
            {
                int countToCheck = Math.Min(minimum.Count, versions.Count);
                for(int i = 0; i < countToCheck; i++)
                {
                    if (versions.ElementAt(i) > minimum.ElementAt(i)) return true;
                    if (versions.ElementAt(i)<minimum.ElementAt(i)) return false;
                }
                return true;
            }
        }
        //md5 gravatar
        public static string computeGravatarHash(string email)
        {
            email = email.Trim();
            email = email.ToLower();
            using (var md5 = MD5.Create())
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(email);               

                byte[] hash = md5.ComputeHash(data);

                StringBuilder sBuilder = new StringBuilder();

                // Each of the 16 digest bytes becomes two uppercase hex digits (0x0A gives "0A"),
                // giving 32 characters.
                for (int i = 0; i < hash.Length; i++)
                {
                    // Append the format string to the StringBuilder.
                    sBuilder.Append(hash[i].ToString("X2"));
                }

                return sBuilder.ToString();
            }
        }

       
        public string getCurrentUserName()
        {
            string name = null;
            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (settings.User != null)
            {
                name = settings.User.Name;
            }
            return name;
        }
       

        public static string getAppVersion()
        {
            string version = null;
            try
            {
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                version = "N/A";
            }

            return version;
        }

        public void setViewEnabled(Button control, bool enabled)
        {
            // Dispatcher.Invoke runs the change synchronously on the button's UI thread, so
            // background threads can call this; disabled buttons are also dimmed to 60% opacity.
            control.Dispatcher.Invoke(() =>
            {
                control.Opacity = enabled ? 1.0 : 0.6;
                control.IsEnabled = enabled;
            });
        }

        public static void resumeCurrentPage(String pageName, String trackingKey)
        {
            // Resuming needs both the name and the tracking key, while pausing needs only the key.
            if (!string.IsNullOrEmpty(pageName) && !string.IsNullOrEmpty(trackingKey))
            {
                onPageActivated(pageName, trackingKey);
            }
        }

        public static void pauseCurrentPage(String pageName, String trackingKey)
        {
            if (!string.IsNullOrEmpty(trackingKey))
            {
                onPageDeactivated(trackingKey);
            }
        }

        public static void onPageActivated(String pageName, String pageTrackingKey)
        {
            ShellCore.RenlaDor.Utils.ShellKeenTracker.Instance.SessionPageViewUnpause(pageTrackingKey);
            ShellCore.RenlaDor.Utils.ShellKeenTracker.trackKeenPage(pageName);
        }

        public static void onPageDeactivated(String pageTrackingKey)
        {
            ShellCore.RenlaDor.Utils.ShellKeenTracker.Instance.SessionPageViewPause(pageTrackingKey);
        }

        public static void setError(String error, TextBlock errorView, FrameworkElement inputBox)
        {
            if (error == null)
            {
                errorView.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Four repeats starting left at 70 ms a leg give six legs, five 28-unit swings and
                // a last return to 0, about 420 ms in all.
                AnimationUtils.applyShakeAnimationBoard(inputBox, 4, true, 70, false);
                errorView.Text = error;
                errorView.Visibility = Visibility.Visible;
            }
        }
    }
}
