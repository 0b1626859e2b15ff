/*
 * Hosts the main window. It chooses the first page by whether stored settings hold an auth token,
 * and swaps pages in a content frame with fade animations. A settings-change callback reacts to
 * the state written to storage, either returning to the login page or showing the devices page and
 * clearing navigation history. A second overlay frame shows add-device pages above the main frame.
 * Logout runs in the background, clears stored settings and data, keeps the progress overlay up
 * for at least two seconds, then returns to login.
 */
using DalmeTor.Messages;
using WelvaVex.UI.Pages;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using RenlaDor.Networking.Messages;
using RenlaDor.Storage;
using ShellCore.Networking;
using WelvaVex.UI.Controls;
using Telrato.UI.Utils;
using System.Threading.Tasks;

namespace WelvaVex.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private Page CurrentPage;
        /// <summary>
        /// Set in the constructor, so Instance refers to the most recently constructed window and
        /// is null until one is built.
        /// </summary>
        private static MainWindow _instance;
        public Frame ContentFrame { get { return contentFrame; } }
        private string currentToken;

        public static MainWindow Instance { get { return _instance; } }

        public MainWindow()
        {
            _instance = this;
            InitializeComponent();
            // The window opens at 70% of the primary screen in each dimension; for example, a
            // 1080-pixel-high screen gives a height of 756.
            this.Height = SystemParameters.PrimaryScreenHeight*0.7;
            this.Width = SystemParameters.PrimaryScreenWidth * 0.7;         
            windowBar.WindowHandle = this;

			SettingsMessage settings = SecureStorage.getSettingsContent();
			// A null, empty or whitespace token sends the user to the login page; any other token
			// goes straight to the devices page.
			if (string.IsNullOrWhiteSpace(settings.AuthToken))
			{
				CurrentPage = new LoginEmailPage();
				GoToPage(CurrentPage);
			}
			else
			{
				CurrentPage = new DevicesPage();
				GoToPage(CurrentPage);
			}

            currentToken = settings.AuthToken;

            SecureStorage.ObserveSettingsChanged(OnSettingsChanged);
        }

        private void OnSettingsChanged(Object source, FileSystemEventArgs e)
        {
            // The settings are re-read from storage rather than taken from the event arguments.
            // Invoke runs the work on the UI thread and blocks the calling thread until it
            // finishes. States other than the three checked leave the window unchanged.
            this.Dispatcher.Invoke(() =>
            {
                SettingsMessage settings = SecureStorage.getSettingsContent();
                if (settings.PortholeAppChanged == PortholeAppState.LoggingOut)
                {
                    resetToLoginPage();
                }
                else if(settings.PortholeAppChanged == PortholeAppState.PairingCode)
                {
                    progressControl.showAnimated(false);
                    contentFrame.Visibility = Visibility.Visible;
                    // The PairingCode and Generic branches do the same work: hide the progress
                    // overlay and show a fresh devices page with the history cleared.
                    CurrentPage = new DevicesPage();
                    GoToPage(CurrentPage);
                    ClearFrameHistory(); // Clears the frame history

                }else if(settings.PortholeAppChanged == PortholeAppState.Generic)
                {
                    progressControl.showAnimated(false);
                    contentFrame.Visibility = Visibility.Visible;
                    CurrentPage = new DevicesPage();
                    GoToPage(CurrentPage);
                    ClearFrameHistory(); // Clears the frame history
                }

            });
        }

        /**
         * Clears the frame history
        **/
        public void ClearFrameHistory()
        {
            // Clear back entries
            JournalEntry backEntry = null;

            // RemoveBackEntry returns null once the back stack is empty, which ends the loop.
            if (contentFrame.BackStack != null)
            {
                do
                {
                    // Keep removing back entry
                    // until the entry is null
                    backEntry = contentFrame.RemoveBackEntry();
                } while (backEntry != null);
            }
        }

        /// <summary>
        /// async void returns to the caller at the first await; callers cannot await completion or
        /// observe its exceptions.
        /// </summary>
        public async void Logout()
        {
            // Taken before any work, so the two-second minimum covers the logout call, the storage
            // clearing and the request aborts.
            var start = DateTime.Now;

            // logging out. Al frames are cleared
            await Task.Run(async () =>
            {
                // UI changes from inside Task.Run must go through the dispatcher. An open
                // add-device overlay is closed before the progress message is shown.
                this.Dispatcher.Invoke(() => {
                    setStatusBarVisible(false);
                    if(addDeviceContentFrame.Visibility == Visibility.Visible)
                    {
                        goBackFromAddDevicePage();
                    }
                    progressControl.showAnimated(true, "Logging out, please wait...");
                });
                await ShellAPI.Instance().GetShellRESTService().logout();
                SettingsMessage emptySettings = new SettingsMessage();
                // Stored settings are replaced with a newly constructed SettingsMessage.
                SecureStorage.commitSettings(emptySettings);

                // this is for closing all the pending webrequests that are ASync but are not being awaited, so they will have long timeout
                await Task.Run(() =>
                {
                     ShellAPI.Instance().AbortAllRequests();
                });

                DataStorage.clear();

                var end = DateTime.Now; //get time after operation

                var tick = end.Ticks - start.Ticks;
                var millis = tick / TimeSpan.TicksPerMillisecond;

                // Example: if the logout work took 1200 ms, diff is 800 and the task waits 800 ms
                // more; past 2000 ms there is no delay.
                var diff = 2000 - millis;

                if (diff > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(diff));
                }

                this.Dispatcher.Invoke(() =>
                {
                    resetToLoginPage();
                });
            });

        }

        private void resetToLoginPage()
        {
            progressControl.showAnimated(false);
            contentFrame.Visibility = Visibility.Visible;
            CurrentPage = new LoginEmailPage();
            GoToPage(CurrentPage);
            ClearFrameHistory(); // Clears the main frame history
        }

        public void GoBack()
        {
            if (contentFrame.CanGoBack)
            {
                // The frame fades out over 200 ms, goes back once that fade completes, then fades
                // in over 200 ms. With no back entry, nothing happens.
                AnimationUtils.ApplyFadeAnimation(contentFrame, 1, 0, 200, (a, b) =>
                {
                    contentFrame.GoBack();
                    AnimationUtils.ApplyFadeAnimation(contentFrame, 0, 1, 200, null);

                });
            }
        }

        public void setStatusBarVisible(bool visible)
        {
            statusBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowAddDevicePage(Page page)
        {
            // Opacity is zeroed before the overlay becomes visible so it fades in from transparent
            // instead of appearing at once.
            addDeviceContentFrame.Opacity = 0;
		    addDeviceContentFrame.Visibility = Visibility.Visible;
		    AnimationUtils.ApplyFadeAnimation(addDeviceContentFrame, 0,1, 400,null);
            addDeviceContentFrame.Content = page;

        }

        public void goBackFromAddDevicePage()
        {
            // The main frame fades in while the overlay fades out. Once the overlay is hidden, a
            // DevicesPage underneath re-checks whether editing is enabled.
            AnimationUtils.ApplyFadeAnimation(contentFrame, 0, 1, 400, null);
            AnimationUtils.ApplyFadeAnimation(addDeviceContentFrame, 1, 0, 400, (o, s) => {
                addDeviceContentFrame.Visibility = Visibility.Hidden;

                if (contentFrame.Content is DevicesPage)
                {
                    DevicesPage view = (contentFrame.Content as DevicesPage);
                    view.determineEditingEnabled();
                }

                // The overlay's history is cleared and its content dropped only when it has a back
                // entry; otherwise the last page stays assigned while hidden.
                if (addDeviceContentFrame.CanGoBack)
                {
                    // Clear back entries
                    JournalEntry backEntry = null;

                    if (addDeviceContentFrame.BackStack != null)
                    {
                        do
                        {
                            // Keep removing back entry
                            // until the entry is null
                            backEntry = addDeviceContentFrame.RemoveBackEntry();
                        } while (backEntry != null);
                    }
                    addDeviceContentFrame.Content = null;
                }
            });
        }

        public void GoToPage(Page page)
        {
            CurrentPage = page;

            // The frame fades to 0 over 400 ms, and the Loaded handler fades it back to 1 once the
            // new page has loaded.
            CurrentPage.Loaded += CurrentPage_Loaded;

            contentFrame.Content = CurrentPage;
            AnimationUtils.ApplyFadeAnimation(contentFrame, 1, 0, 400, (a, b) => { });
        }

        private void CurrentPage_Loaded(object sender, RoutedEventArgs e)
        {
            AnimationUtils.ApplyFadeAnimation(contentFrame, 0, 1, 400, null);
        }

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{

		}

		private void contentFrame_ContentRendered(object sender, EventArgs e)
		{

		}
	}
}
