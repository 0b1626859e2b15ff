/*
 * Starts the application: it sets up crash reporting, fades in a splash window, builds the main
 * window, and fades the splash out after a minimum display time. The wait runs on a background
 * task, and the fade-out is marshalled back to the UI dispatcher. base.OnStartup, main.Show and
 * splash.Close run only when that fade-out completes. On load completion it sets the tracker keys
 * and a user-agent string built from the app and OS versions.
 */
using RenlaDor;
using RenlaDor.Networking;
using RenlaDor.Utils;
using Microsoft.HockeyApp;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Telrato.UI.Utils;
using WelvaVex.UI.Windows;
using WelvaVex.Windows;
using ShellCore.Networking;
using Shell.Utils;
using System.Text;

namespace WelvaVex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string PROJECT_ID = "YOUR_KEEN_PROJECT_ID";
        private const string WRITE_KEY = "YOUR_KEEN_WRITE_KEY";
        private const string READ_KEY = "YOUR_KEEN_READ_KEY";
        private const string CLIENT_TYPE = "Windows WPF";

        /// <summary>
        /// Minimum splash display time in milliseconds, measured from just before the main window
        /// is constructed.
        /// </summary>
        private const int MINIMUM_SPLASH_TIME = 1500;
        private const int SPLASH_FADE_TIME = 2000;
        
        protected override void OnLoadCompleted(NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);

            AvailabilityProvider.Init();
            KeenTracker.PROJECT_ID = PROJECT_ID;
            KeenTracker.WRITE_KEY = WRITE_KEY;
            KeenTracker.READ_KEY = READ_KEY;
            KeenTracker.CLIENT_TYPE = CLIENT_TYPE;

            AbstractService.setUserAgent(getUserAgent());
        }

         protected override void OnStartup(StartupEventArgs e)
        {
            // Crash reports carry only the exception's HResult as their description.
            HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID").SetExceptionDescriptionLoader(ex =>
            {
                return "Exception HResult: " + ex.HResult;
            });
            HockeyClient.Current.SendCrashesAsync(true);

            SplashWindow splash = new SplashWindow();
            // The splash starts fully transparent so it does not flash at full opacity before the
            // 600 ms fade brings it up to 0.9.
            splash.Opacity = 0;
            splash.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            splash.Show();
            AnimationUtils.ApplyFadeAnimation(splash, 0, 0.9, 600, null);

            // The main window is built while the splash is up and its timer runs, so the time its
            // constructor (settings read, first page) takes counts toward the minimum.
            Stopwatch splashTimer = new Stopwatch();
            splashTimer.Start();
            MainWindow main = new MainWindow();

            // The wait runs off the UI thread, so Thread.Sleep does not freeze the splash fade-in.
            // The stopwatch is stopped only when the task runs, so task start delay also counts
            // toward the minimum.
            Task splashTask = new Task(() => {
                splashTimer.Stop();
                // The splash stays up for at least MINIMUM_SPLASH_TIME in all.
                int sleepTime = MINIMUM_SPLASH_TIME - (int)splashTimer.ElapsedMilliseconds;
                // Example: if building the main window took 400 ms, sleepTime is 1500 - 400 =
                // 1100. If it took 1800 ms, sleepTime is negative and no sleep happens.
                if (sleepTime > 0) Thread.Sleep(sleepTime);
                
                // The fade touches UI objects, so it must run on the UI thread. Send priority puts
                // it ahead of other queued dispatcher work.
                this.Dispatcher.Invoke(() => {
                    AnimationUtils.ApplyFadeAnimation(splash, 0.9, 0, 400, (o, s) => {
                        // base.OnStartup is deferred until the splash has faded out, so the
                        // Startup event is raised only then.
                        base.OnStartup(e);
                        main.Show();
                        splash.Close();
                    });
                }, DispatcherPriority.Send);
            });
            splashTask.Start();
        }

        /// <summary>
        /// Builds, for example, "ObteRel/&lt;appVersion&gt; Windows_WPF/&lt;osVersion&gt;". A blank
        /// app version leaves the string starting with a space, and if both versions are blank the
        /// result is empty.
        /// </summary>
        private string getUserAgent()
        {
            StringBuilder userAgent = new StringBuilder();
            string appVersion = PageHandler.getAppVersion();
            if (!string.IsNullOrWhiteSpace(appVersion)) 
            {
                userAgent.Append("ObteRel/" + appVersion);
            }
             
            string osVersion = System.Environment.OSVersion.ToString();
            if (!string.IsNullOrWhiteSpace(osVersion)) 
            {
                userAgent.Append(" Windows_WPF/" + osVersion);
            }

            return userAgent.ToString();
        }
    }
}
