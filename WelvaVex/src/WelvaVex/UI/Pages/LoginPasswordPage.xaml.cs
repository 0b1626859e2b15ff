/*
 * Second login step: signs in with the email saved by LoginEmailPage and the typed password. If
 * the reply carries an AuthyToken it opens LoginAuthyPage. Otherwise it stores the auth token,
 * fetches the profile, stores it as User and opens DevicesPage. SignIn and getUserData form one
 * chain: getUserData reuses the spinner SignIn left showing, changing only its text, and hides it
 * after the profile call. Each network call keeps the spinner up for at least one second, and the
 * button and floating label follow the email page's scheme.
 */
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using Shell.Utils;
using ShellCore.Networking;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telrato.UI.Utils;
using RenlaDor.Utils;
using DalmeTor.Messages;
using WelvaVex.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DalmeTor;
using System.Runtime.CompilerServices;

namespace WelvaVex.UI.Pages
{
    /// <summary>
    /// Interakční logika pro LoginPasswordPage.xaml
    /// </summary>
    public partial class LoginPasswordPage : Page
    {
        #region Private properties

        /// <summary>
        /// Unscaled label width, captured on the first label animation and reused afterwards.
        /// </summary>
        double? labelWidth = null;

        #endregion

        #region Public Methods

        public LoginPasswordPage()
        {
            this.InitializeComponent();
            // Disabled until at least one password character is typed.
            this.nextButton.IsHitTestVisible = false;
            this.nextButton.Opacity = 0.5;
            inputBox.Dispatcher.Invoke(new Action(() => {
                inputBox.Focus();
            }));
        }

        #endregion

        #region Private methods

        private void nextAction()
        {
            if (!this.nextButton.IsHitTestVisible)
                return;

            // Relies on LoginEmailPage having set CURRENT_EMAIL before navigating here.
            this.SignIn(LoginEmailPage.CURRENT_EMAIL, inputBox.Password);
        }

        private void backTapped(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.GoBack();
        }

        private void inputBox_TextChanged(object sender, RoutedEventArgs e)
        {
            PageHandler.setError(null, this.errorView, this.inputBox);

            // Any single character enables the button; unlike the email page, the value's format
            // is not checked.
            bool nextValid = inputBox.Password.Length > 0;

            // Fades only when enablement flips, e.g. first character typed fades 0.5 to 1,
            // clearing the box fades back.
            if (this.nextButton.IsHitTestVisible != nextValid)
            {
                var animation = Telrato.UI.Utils.AnimationUtils.PrepareFadeAnimation(this.nextButton, nextValid ? 0.5 : 1, nextValid ? 1 : 0.5);
                Storyboard board = new Storyboard();
                board.Children.Add(animation);
                board.Begin();

                this.nextButton.IsHitTestVisible = nextValid;
            }

            // Same label rule as the email page: empty shows scale 1 at offset 0, non-empty
            // shrinks to 0.5 at -30.
            bool isTop = inputBox.Password.Length <= 0;

            // Tag holds the last label state so repeated keystrokes do not restart the animation.
            if (this.inputBox.Tag == null || (this.inputBox.Tag is bool && (bool)inputBox.Tag != isTop))
            {
                if (!labelWidth.HasValue)
                {
                    labelWidth = labelBox.ActualWidth;
                }

                Storyboard board = AnimationUtils.prepareScaleTranslateBoard(labelBox, isTop ? 0.5 : 1, isTop ? 1 : 0.5, isTop ? -30 : 0, isTop ? 0 : -30, !isTop, (double)labelWidth, 400, Telrato.UI.Utils.AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
                this.inputBox.Tag = isTop;
                board.Begin();
            }
        }

        private void inputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                nextAction();
            }
        }

        private void nextButton_tapped(object sender, MouseButtonEventArgs e)
        {
            nextAction();
        }

        private async void SignIn(string email, string password)
        {
            DateTime start = DateTime.Now;

            this.progressControl.showAnimated(true, "Signing you in...");

            // Third argument false, where the email page passes true.
            var response = await ShellAPI.Instance().GetShellRESTService().Connect(email, password, false);

            // Elapsed ms via Math.Abs of a negative span; e.g. a 1300 ms call gives toWait -300,
            // so no delay.
            TimeSpan taken = start - DateTime.Now;
            int ms = Math.Abs((int)taken.TotalMilliseconds);
            int toWait = 1000 - ms;

            if (toWait > 0)
            {
                await Task.Delay(toWait);
            }

            // On this path the spinner stays visible, so getUserData continues with it rather than
            // reopening it.
            if (response != null && response.isValid())
            {
                // An AuthyToken means a further verification step: the spinner is hidden and no
                // auth token is stored before leaving.
                if (response.getExpectedResponse().AuthyToken != null)
                {
                    this.progressControl.showAnimated(false, null);
                    if (response.isValid() || String.IsNullOrEmpty(response.getError().getMessage()))
                    {
                        MainWindow.Instance.GoToPage(new LoginAuthyPage());
                    }
                    else
                    {
                        if (response.getError() != null)
                            PageHandler.setError(response.getError().getMessage(), this.errorView, this.inputBox);
                    }
                    return;
                }

                var settings = SecureStorage.getSettingsContent();
                // The token is committed before getUserData runs; if the profile call then fails,
                // it stays stored.
                settings.AuthToken = response.getExpectedResponse().Token;

                SecureStorage.commitSettings(settings);

                this.getUserData(false);
            }
            else
            {
                // The spinner is hidden here after any error text, since the success path leaves
                // it for getUserData.
                if (response != null && response.getError() != null)
                    PageHandler.setError(response.getError().getMessage(), this.errorView, this.inputBox);

                this.progressControl.showAnimated(false, null);
            }
        }

        private async void getUserData(bool isSignup)
        {
            DateTime start = DateTime.Now;

            // Only the text changes; the spinner is already showing from SignIn.
            this.progressControl.SetProgressText("Getting your profile...");

            var response = await ShellAPI.Instance().GetShellRESTService().getProfile();

            TimeSpan taken = start - DateTime.Now;
            int ms = Math.Abs((int)taken.TotalMilliseconds);
            int toWait = 1000 - ms;

            if (toWait > 0)
            {
                await Task.Delay(toWait);
            }

            // Hidden before either outcome so an error message or the next page is not covered.
            this.progressControl.showAnimated(false, null);

            if (response.isValid())
            {
                var settings = SecureStorage.getSettingsContent();
                // The whole profile reply is stored as User alongside the token from SignIn.
                settings.User = response.getExpectedResponse();

                SecureStorage.commitSettings(settings);

                this.goToDevices();
            }
            else
            {
                // A failed profile call leaves the user on this page with the error text, if any.
                if (response.getError() != null)
                    PageHandler.setError(response.getError().getMessage(), this.errorView, this.inputBox);
            }
        }

        private void goToDevices()
        {
            MainWindow.Instance.GoToPage(new DevicesPage());
        }

        #endregion
    }
}
