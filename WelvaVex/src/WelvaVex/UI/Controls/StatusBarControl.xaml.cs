/*
 * Status bar that polls on three System.Timers.Timer instances: the signed-in user's profile every
 * 5000 ms, the service status every 100 ms and the latest published version every 5000 ms. Timer
 * callbacks run on pool threads and pass view changes to the UI thread through Dispatcher.Invoke.
 * User and upgrade state live in the settings held by SecureStorage, which the polls read, update
 * and commit, and which the views and the update link read back. The constructor also fills the
 * labels once, so they don't wait for the first tick.
 */
using RenlaDor.Storage;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Shell.Utils;
using DalmeTor.Controllers;
using System.Diagnostics;
using RenlaDor.Utils;
using ShellCore.Networking;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.RESTMessages;
using DalmeTor.Messages;
using System.Windows.Input;
using WelvaVex.Windows;
using System.Timers;
using Telrato.UI.Utils;

namespace WelvaVex.UI.Controls {
    /// <summary>
    /// Interaction logic for StatusBarControl.xaml
    /// </summary>
    /// 
    public partial class StatusBarControl : UserControl {
        /// <summary>
        /// This is the last status written to the label. It starts at -10, so the first poll that
        /// returns any other value sets the text.
        /// </summary>
        private int serviceStatus = -10;
        private Timer userPollingTimer;
        private Timer servicePollingTimer;
        private Timer versionPollingTimer;

        public StatusBarControl() {
            InitializeComponent();


            userPollingTimer = new Timer();
            userPollingTimer.Elapsed += (object o, ElapsedEventArgs e) => {
                getUserData();
            };

           // Setting Enabled starts this timer; the other two also call Start, which has the same
           // effect.
           userPollingTimer.Interval = 5000;
            userPollingTimer.Enabled = true;

            servicePollingTimer = new Timer();
            servicePollingTimer.Elapsed += (object o, ElapsedEventArgs e) => {
                getServiceStatus();
            };
            servicePollingTimer.Interval = 100;
            servicePollingTimer.Enabled = true;
            servicePollingTimer.Start();

            versionPollingTimer = new Timer();
            versionPollingTimer.Elapsed += (object o, ElapsedEventArgs e) => checkForUpdates();
            versionPollingTimer.Interval = 5000;
            versionPollingTimer.Enabled = true;
            versionPollingTimer.Start();

            SettingsMessage settings = SecureStorage.getSettingsContent();
            // The label is shown only while the settings hold a user.
            if (settings.User != null) {
                usernameView.Visibility = Visibility.Visible;
                usernameView.Text = getUserLabelContent();
            }
            else {
                usernameView.Visibility = Visibility.Collapsed;
            }

            versionView.Text = "Version: " + Shell.Utils.PageHandler.getAppVersion();

            getServiceStatus();

            updateVersionViews();
            checkForUpdates();
        }

        /// <summary>
        /// Returns "Logged in as: " plus the user's name, using "User" for a blank name. It returns
        /// an empty string when no user is stored.
        /// </summary>
        private string getUserLabelContent() {
            StringBuilder sb = new StringBuilder();

            SettingsMessage settings = SecureStorage.getSettingsContent();
            if (settings.User != null) {
                sb.Append("Logged in as: ");

                string name = settings.User.Name;
                if (string.IsNullOrWhiteSpace(name)) {
                    name = "User";
                }

                sb.Append(name);
            }

            return sb.ToString();
        }

        private void usernameClick(object sender, RoutedEventArgs e) {
            

            MessageBoxResult result = MessageBox.Show("Do you want to log out?", "Log out", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Any result other than No logs out through the main window.
            if (result != MessageBoxResult.No) {
                MainWindow.Instance.Logout();
            }  
        }

        /// <summary>
        /// Reads the status and maps each known constant to a label. The text is written only when
        /// the status differs from the last one, so the 100 ms polling does not call into the UI
        /// thread on every tick. A status that matches no case gives just the prefix.
        /// </summary>
        private void getServiceStatus() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Service status: ");


            int status = ServiceHandler.Instance.getServiceStatus();


            switch (status) {
                case ServiceHandler.STATUS_NOT_INSTALLED: {
                        sb.Append("NOT INSTALLED");
                        break;
                    }
                case ServiceHandler.STATUS_CONTINUE_PENDING:
                    sb.Append("Continue Pending");
                    break;

                case ServiceHandler.STATUS_PAUSED:
                    sb.Append("Paused");
                    break;

                case ServiceHandler.STATUS_PAUSE_PENDING:
                    sb.Append("Pause Pending");
                    break;

                case ServiceHandler.STATUS_RUNNING:
                    sb.Append("Running");
                    break;

                case ServiceHandler.STATUS_START_PENDING:
                    sb.Append("Start Pending");
                    break;

                case ServiceHandler.STATUS_STOPPED:
                    sb.Append("Stopped");
                    break;

                case ServiceHandler.STATUS_STOP_PENDING:
                    sb.Append("Stop Pending");
                    break;
            }

            if (serviceStatus != status) {
                System.Diagnostics.Debug.WriteLine("updating status");
                serviceStatus = status;
                // Invoke blocks this pool thread until the UI thread has set the text. Ticks may
                // overlap, so a text whose status is no longer the newest is not shown.
                this.Dispatcher.Invoke(() => {
                    if (serviceStatus == status) serviceStatusView.Text = sb.ToString();
                });
            }
        }

        /// <summary>
        /// Refreshes the stored profile only when a token exists, the response is valid and a user
        /// is already stored. The fetched user replaces the stored one and is committed, and then
        /// the label is rebuilt from it on the UI thread.
        /// </summary>
        private async void getUserData() {
            string token = SecureStorage.getSettingsContent().AuthToken;
            if (token != null) {
                RESTHTTPResponse<RESTShellUser> response = await ShellAPI.Instance().GetShellRESTService().getProfile();
                if (response.isValid()) {
                    SettingsMessage settings = SecureStorage.getSettingsContent();

                    if (settings.User != null) {

                        settings.User = response.getExpectedResponse();
                        SecureStorage.commitSettings(settings);

                        this.Dispatcher.Invoke(() => {
                            if (settings.User != null) {
                                usernameView.Visibility = Visibility.Visible;
                                usernameView.Text = getUserLabelContent();
                            }
                            else {
                                usernameView.Visibility = Visibility.Collapsed;
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the latest version text. If CompareWith against the running version returns
        /// false, the text is recorded in VersionToUpgrade; if it returns true, VersionToUpgrade is
        /// cleared. Settings are committed only when the value changes. A null or empty response,
        /// or an exception, leaves the settings as they were.
        /// </summary>
        private async void checkForUpdates() {
            try {

            string latestContent = await ShellAPI.Instance().GetShellRESTService().getStringContentForUrl("https://releases.example/porthole/latest.txt");
            if (latestContent != null) {
                if (latestContent.Length > 0) {
                    AppVersion latestVersion = new AppVersion() {
                        VersionString = latestContent.Trim()
                    };

                    string current = PageHandler.getAppVersion();
                    SettingsMessage settings = SecureStorage.getSettingsContent();

                    if (!latestVersion.CompareWith(current)) {
                        if (!latestVersion.VersionString.Equals( settings.VersionToUpgrade )) {
                            settings.VersionToUpgrade = latestVersion.VersionString;
                            SecureStorage.commitSettings(settings);
                        }

                        System.Diagnostics.Debug.WriteLine("Need an update");

                    } else {
                        if (settings.VersionToUpgrade != null) {
                            settings.VersionToUpgrade = null;
                            SecureStorage.commitSettings(settings);
                        }
                    }


                }
            }
            } catch( Exception e ) {
                Debug.WriteLine(e);
            }

            // Runs after every check, even one that failed. The link's visibility is recomputed
            // from the settings, and the link fades from opacity 1 to 0.1 over 1200 and then back
            // once the first fade completes.
            this.Dispatcher.Invoke(() => {
                updateVersionViews();

                AnimationUtils.ApplyFadeAnimation(updateLinkView, 1, 0.1, 1200, (o, s) => {
                    AnimationUtils.ApplyFadeAnimation(updateLinkView, 0.1, 1, 1200);
                });
            });
            

        }

        /// <summary>
        /// The update link is visible exactly when a version to upgrade is stored.
        /// </summary>
        private void updateVersionViews() {
            var settings = SecureStorage.getSettingsContent();
            updateLinkView.Visibility =
                     ( settings.VersionToUpgrade != null ) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void updateLinkClicked( object sender, MouseButtonEventArgs e ) {
            var settings = SecureStorage.getSettingsContent();
            if( string.IsNullOrWhiteSpace( settings.VersionToUpgrade ) == false ) {

                // The version is escaped, so characters such as / or spaces stay inside one path
                // segment; Process.Start then opens the resulting address.
                string link = "https://releases.example/porthole/download/" + Uri.EscapeDataString(settings.VersionToUpgrade) + "/ObteRelSetup.msi";

                Process.Start(link);
            }

            updateVersionViews();

        }
    }
}
