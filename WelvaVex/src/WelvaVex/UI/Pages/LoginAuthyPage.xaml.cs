/*
 * Runs the two-factor step of login: the user types a token for the address in
 * LoginEmailPage.CURRENT_EMAIL. The next button stays inert until the input has text, and both a
 * tap and the Return key go through nextAction, which checks that state. verifyToken sends the
 * token; if it is accepted, it stores the returned AuthToken and calls getUserData, which fetches
 * the profile, stores it as User and navigates to DevicesPage. Errors from either call are shown
 * under the input. Each network step is padded to last at least one second.
 */
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using RenlaDor.Utils;
using DalmeTor.Messages;
using WelvaVex.Controllers;
using WelvaVex.Properties;
using WelvaVex.UI.Windows;
using WelvaVex.Windows;
using Telrato.UI.Utils;
using Microsoft.Win32;
using Shell.Utils;
using ShellCore;
using ShellCore.RenlaDor.Networking.RESTMessages;
using ShellCore.RenlaDor.Storage;
using ShellCore.Networking;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WelvaVex.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoginAuthyPage.xaml
    /// </summary>
    public partial class LoginAuthyPage : Page
    {
        /// <summary>
        /// The label's width is measured once, on the first change, so later animations use the
        /// same width even while the label is scaled.
        /// </summary>
        private double? labelWidth;

        public LoginAuthyPage()
        {
            InitializeComponent();
            // IsHitTestVisible also serves as the enabled flag that nextAction and
            // inputBox_TextChanged read.
            nextButton.IsHitTestVisible = false;
            nextButton.Opacity = 0.5;
            nextButton.Dispatcher.Invoke(() => inputBox.Focus());
        }

        private void backButtonTapped(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.GoBack();
        }

        private void nextButton_tapped(object sender, MouseButtonEventArgs e)
        {
            nextAction();
        }

        private void nextAction()
        {
            // Return is handled even while the button is inert, so this check keeps an empty input
            // from being sent.
            if (!nextButton.IsHitTestVisible) return;
            verifyToken(LoginEmailPage.CURRENT_EMAIL, inputBox.Text);
        }

        private void inputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Shell.Utils.PageHandler.setError(null, errorView, inputBox);

            bool nextValid = inputBox.Text.Length > 0;
            // The fade runs only when validity changes: 0.5 to 1 when the first character is
            // typed, and back when the box is emptied.
            if (nextValid != nextButton.IsHitTestVisible)
            {
                var nextAnim = Telrato.UI.Utils.AnimationUtils.PrepareFadeAnimation(nextButton, nextValid ? 0.5 : 1, nextValid ? 1 : 0.5);
                var fadeBoard = new Storyboard();
                fadeBoard.Children.Add(nextAnim);
                fadeBoard.Begin();

                nextButton.IsHitTestVisible = nextValid;
            }
            bool shouldHide = inputBox.Text.Length <= 0;
            
            // Tag holds the last shouldHide value, and null means no animation has run yet. Typing
            // into the empty box gives shouldHide false, and the board gets 1, 0.5, 0, -30;
            // emptying the box reverses both pairs.
            if (inputBox.Tag == null || (inputBox.Tag is Boolean && !((Boolean)inputBox.Tag == shouldHide)))
            {
                if(!labelWidth.HasValue)
                {
                    labelWidth = labelBox.ActualWidth;
                }
                var labelShrink = AnimationUtils.prepareScaleTranslateBoard(labelBox, shouldHide ? 0.5 : 1, shouldHide ? 1 : 0.5, shouldHide ? -30 : 0, shouldHide ? 0 : -30, !shouldHide, labelWidth.Value, 400, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
                inputBox.Tag = shouldHide;
                labelShrink.Begin();
            }
        }

        private void inputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Return handled keeps it from being processed further after nextAction
                // runs.
                e.Handled = true;
                nextAction();
            }
        }

        private async void verifyToken(string email, string token)
        {
            DateTime start = DateTime.Now;
            progressControl.showAnimated(true, "Verifying token...");
            var response = await ShellAPI.Instance().GetShellRESTService().verify2faToken(email, token);

            // delay to make it seem snappier + don't make it seem like it does anything
            TimeSpan span = start - DateTime.Now;
            // span is start minus now, so it is negative and Abs gives the elapsed time. A 300 ms
            // call waits another 700 ms, and a 1200 ms call waits nothing.
            int ms = Math.Abs((int)span.TotalMilliseconds);
            int toWait = 1000 - ms;
            if (toWait > 0)
            {
                await Task.Delay(toWait);
            }

            if (response.isValid())
            {
                var settings = SecureStorage.getSettingsContent();
                // The token is stored before the profile request.
                settings.AuthToken = response.getExpectedResponse().Token;
                SecureStorage.commitSettings(settings);
                getUserData(false);
            }
            else
            {
                // The progress overlay is hidden only on failure; on success it stays up, and
                // getUserData changes its text.
                if (response.getError() != null) PageHandler.setError(response.getError().getMessage(), errorView, inputBox);
                progressControl.showAnimated(false, null);
            }

        }

        private async void getUserData(bool isSignup)
        {
            DateTime start = DateTime.Now;
            progressControl.SetProgressText("Getting your profile...");
            var response = await ShellAPI.Instance().GetShellRESTService().getProfile();

            // delay to make it seem snappier + don't make it seem like it does anything
            TimeSpan span = start - DateTime.Now;
            int ms = Math.Abs((int)span.TotalMilliseconds);
            int toWait = 1000 - ms;
            if (toWait > 0)
            {
                await Task.Delay(toWait);
            }

            // store user data
            progressControl.showAnimated(false, null);
            if (response.isValid())
            {
                var settingsMessage = SecureStorage.getSettingsContent();
                settingsMessage.User = response.getExpectedResponse();
                SecureStorage.commitSettings(settingsMessage);
                goToDevices();
            }
            else
            {
                if (response.getError() != null) PageHandler.setError(response.getError().getMessage(), errorView, inputBox);
            }
        }

        private void goToDevices()
        {
            MainWindow.Instance.GoToPage(new DevicesPage());
        }
    }
}
