/*
 * Collects the email address for the first sign-in step. The next button is enabled only when the
 * sanity validator accepts the text, and the field label moves between a placeholder and a caption
 * position as the box empties or fills. Return or a button click calls SignIn, which shows
 * progress, calls the REST Connect with no password and keeps the spinner up for at least one
 * second. It then either stores the email in the static CURRENT_EMAIL and opens the password page,
 * or shows the server's error. Loading the grid resets a stored settings flag to 0.
 */
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using RenlaDor.Validators;
using GaldeTor.Validators;
using Shell.Utils;
using ShellCore.Networking;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Telrato.UI.Utils;
using RenlaDor.Utils;
using DalmeTor;
using WelvaVex.Windows;
using WelvaVex.UI.Pages;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace WelvaVex.UI.Pages
{
	/// <summary>
	/// Interakční logika pro LoginEmailPage.xaml
	/// </summary>
	public partial class LoginEmailPage:Page
	{
        private const string TRACKING_KEY = "time_login_email_page";
		public const string PAGE_NAME = "Login-email";
		/// <summary>
		/// Read by LoginPasswordPage as the email for its Connect call; set only after this page's
		/// check succeeds.
		/// </summary>
		public static string CURRENT_EMAIL = null;

        #region Private properties

        private Validator sanityValidator = new EmailSanityValidator();
        /// <summary>
        /// Label width captured on the first animation, before any scaling, so later animations
        /// reuse the unscaled width.
        /// </summary>
        double? labelWidth = null;

        #endregion

        #region Public Methods

		public LoginEmailPage()
		{
			this.InitializeComponent();
			// IsHitTestVisible doubles as the enabled flag that nextAction and
			// inputBox_TextChanged check.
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
			// Ignores Return while the address has not passed validation.
			if (!this.nextButton.IsHitTestVisible)
				return;

			this.SignIn(this.inputBox.Text, null);
		}
		
		private void nextButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			nextAction();
		}

		private void inputBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Clears any earlier error as soon as the user edits.
			PageHandler.setError(null, this.errorView, this.inputBox);

			// Animates only when validity flips, e.g. invalid to valid fades opacity 0.5 to 1;
			// keystrokes that leave validity unchanged do nothing here.
			if (this.nextButton.IsHitTestVisible != this.sanityValidator.validateValueOnly(this.inputBox.Text))
			{
				bool isValid = this.sanityValidator.validateValueOnly(this.inputBox.Text);

				var animation = Telrato.UI.Utils.AnimationUtils.PrepareFadeAnimation(this.nextButton, isValid ? 0.5 : 1, isValid ? 1 : 0.5);
				Storyboard board = new Storyboard();
				board.Children.Add(animation);
				board.Begin();

				this.nextButton.IsHitTestVisible = isValid;
			}

			// An empty box shows the label at scale 1 and offset 0; with text the label shrinks to
			// 0.5 and moves -30.
			bool isTop = inputBox.Text.Length <= 0;

			// Tag caches the last label state; null on the first change forces an initial
			// animation.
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

		private async void SignIn(string email, string password)
		{
			DateTime start = DateTime.Now;

			this.progressControl.showAnimated(true, "Checking your email...");

			// The password is null and the third argument is true here, while the password page
			// passes false.
			var response = await ShellAPI.Instance().GetShellRESTService().Connect(email, password, true);

			// start minus now is negative, so Math.Abs gives elapsed ms; e.g. a 300 ms call waits
			// 700 ms more.
			TimeSpan taken = start - DateTime.Now;
			int ms = Math.Abs((int)taken.TotalMilliseconds);
			int shortToWait = 1000 - ms;

			if (shortToWait > 0)
			{
				await Task.Delay(shortToWait);
			}

			this.progressControl.showAnimated(false, null);

			if (response == null)
			{
				PageHandler.setError("Unexpected error ocurred, please contact support", this.errorView, this.inputBox);
				return;
			}

			// A reply with an empty error message is also treated as success and moves on to the
			// password step; an invalid reply with no error object is not.
			if (response.isValid() || (response.getError() != null && String.IsNullOrEmpty(response.getError().getMessage())))
			{
				// Must be set before navigating, since LoginPasswordPage reads it when it signs
				// in.
				LoginEmailPage.CURRENT_EMAIL = email;
				MainWindow.Instance.GoToPage(new LoginPasswordPage());
			}
			else
			{
				// An invalid reply with no error object leaves the page showing no message.
				if (response.getError() != null)
					PageHandler.setError(response.getError().getMessage(), this.errorView, this.inputBox);
			}
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			var contents = SecureStorage.getSettingsContent();
			// Persisted immediately each time the grid loads.
			contents.PortholeAppChanged = 0;

			SecureStorage.commitSettings(contents);
		}

        #endregion

    }
}
