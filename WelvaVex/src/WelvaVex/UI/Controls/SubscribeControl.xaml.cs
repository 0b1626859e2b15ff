/*
 * A WPF control that shows a subscription panel over an overlay, fading both in or out together.
 * Tapping the overlay, the back button and the Escape key all hide it through showAnimated, and
 * the subscribe button starts a process for a checkout address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telrato.UI.Utils;

namespace WelvaVex.UI.Controls
{
	/// <summary>
	/// Interaction logic for SubscribeControl.xaml
	/// </summary>
	public partial class SubscribeControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Set at the start of each showAnimated call, before its fade ends.
		/// </summary>
		private bool showingState = false;

		public SubscribeControl()
		{
			InitializeComponent();
		}

		private void subscribeButton_ButtonClicked(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.vendor.example/subscriptions/checkout/");
		}

		private void panelOverlay_Tapped(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			showAnimated(false);
		}

		private void backButton_Click(object sender, RoutedEventArgs e)
		{
			showAnimated(false);
		}

		public void showAnimated(bool show)
		{
			showingState = show;
			// The control itself stays visible even when hiding so the fade-out can be seen; only
			// the inner panels are collapsed afterwards.
			this.Visibility = System.Windows.Visibility.Visible;

			Storyboard fadeStory = new Storyboard();
			if (show)
			{
				DoubleAnimation controlFadeInAnimation = AnimationUtils.PrepareFadeAnimation(panelContent, 0, 1.0, 300, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
				DoubleAnimation backgroundFadeInAnimation = AnimationUtils.PrepareFadeAnimation(panelOverlay, 0, 1.0, 300, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
				// Panels collapsed by an earlier fade-out must be visible again before the fade-in
				// can render.
				panelContent.Visibility = System.Windows.Visibility.Visible;
				panelOverlay.Visibility = System.Windows.Visibility.Visible;

				fadeStory.Children.Add(controlFadeInAnimation);
				fadeStory.Children.Add(backgroundFadeInAnimation);
			}
			else
			{
				DoubleAnimation controlFadeOutAnimation = AnimationUtils.PrepareFadeAnimation(panelContent, 1.0, 0, 300, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseIn));
				DoubleAnimation backgroundFadeOutAnimation = AnimationUtils.PrepareFadeAnimation(panelOverlay, 1.0, 0, 300, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseIn));
				// Only the content fade is hooked; both fades last 300 ms, so both panels collapse
				// when it ends.
				controlFadeOutAnimation.Completed += new EventHandler(PaneFadeOutAnimation_Completed);

				fadeStory.Children.Add(controlFadeOutAnimation);
				fadeStory.Children.Add(backgroundFadeOutAnimation);
			}

			fadeStory.Begin();
		}

		void PaneFadeOutAnimation_Completed(object sender, EventArgs e)
		{
			panelContent.Visibility = System.Windows.Visibility.Collapsed;
			panelOverlay.Visibility = System.Windows.Visibility.Collapsed;
		}

		public void Instance_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Escape is marked handled only while the panel is shown; otherwise it passes on.
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				if (showingState == true)
				{
					showAnimated(false);
					e.Handled = true;
				}
			}
		}
	}
}
