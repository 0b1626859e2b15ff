/*
 * Shows a blocking overlay with a status text and fades it in and out with storyboards. The
 * constructor collapses the overlay and its container, so the control starts hidden. showAnimated
 * fades both elements in or out together over 300 ms, and collapses them again once the fade-out
 * finishes. SetProgressText swaps the message with a 400 ms fade-out, a text change and a 400 ms
 * fade-in. Fading out uses ease-in easing and fading in uses ease-out.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Telrato.UI.Utils;

namespace WelvaVex.UI.Controls
{
    public partial class BlockingProgressControl
    {
        public BlockingProgressControl()
        {
            InitializeComponent();
            progressContainer.Visibility = Visibility.Collapsed;
            progressOverlay.Visibility = Visibility.Collapsed;
        }

        public void SetProgressText(string text)
        {
            DoubleAnimation fadeOut = AnimationUtils.PrepareFadeAnimation(progressText, 1d, 0d, 400L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseIn));
            DoubleAnimation fadeIn = AnimationUtils.PrepareFadeAnimation(progressText, 0d, 1d, 400L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
            Storyboard fadeOutStoryboard = new Storyboard();
            fadeOutStoryboard.Children.Add(fadeOut);
            // The text is replaced only once the fade-out completes, and the fade-in starts from
            // this handler, so the old message never switches abruptly; a full swap takes about
            // 800 ms.
            fadeOut.Completed += (sender, e) =>
            {
                progressText.Text = text;
                Storyboard fadeInStoryboard = new Storyboard();
                fadeInStoryboard.Children.Add(fadeIn);
                fadeInStoryboard.Begin();
            };
            fadeOutStoryboard.Begin();
        }

        public void showAnimated(bool show, string text = null)
        {
            // The control itself is set visible on both paths; the hidden state comes from
            // collapsing the two child elements in PaneFadeOutAnimation_Completed.
            this.Visibility = Visibility.Visible;
            Storyboard storyboard = new Storyboard();
            if (show)
            {
                DoubleAnimation containerFadeIn = AnimationUtils.PrepareFadeAnimation(progressContainer, 0d, 1d, 300L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
                DoubleAnimation overlayFadeIn = AnimationUtils.PrepareFadeAnimation(progressOverlay, 0d, 1d, 300L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseOut));
                // The elements are made visible before the storyboard starts, so the opacity
                // animation has something on screen to show.
                progressContainer.Visibility = Visibility.Visible;
                progressOverlay.Visibility = Visibility.Visible;
                storyboard.Children.Add(containerFadeIn);
                storyboard.Children.Add(overlayFadeIn);
            }
            else
            {
                DoubleAnimation containerFadeOut = AnimationUtils.PrepareFadeAnimation(progressContainer, 1d, 0d, 300L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseIn));
                DoubleAnimation overlayFadeOut = AnimationUtils.PrepareFadeAnimation(progressOverlay, 1d, 0d, 300L, AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseIn));
                // Only the container's fade-out is hooked; both fades last 300 ms, so the overlay
                // reaches zero opacity at the same time.
                containerFadeOut.Completed += PaneFadeOutAnimation_Completed;
                storyboard.Children.Add(containerFadeOut);
                storyboard.Children.Add(overlayFadeOut);
            }

            // The text is set at once, without a fade, and its opacity is set to 1 because
            // SetProgressText animates that same property down to 0.
            if (!string.IsNullOrEmpty(text))
            {
                progressText.Text = text;
                progressText.Visibility = Visibility.Visible;
                progressText.Opacity = 1d;
            }
            else
            {
                // A null or empty text clears the previous message.
                progressText.Text = "";
            }
            storyboard.Begin();
        }

        /// <summary>
        /// Collapsed elements take no layout space and receive no input.
        /// </summary>
        private void PaneFadeOutAnimation_Completed(object sender, object e)
        {
            progressContainer.Visibility = Visibility.Collapsed;
            progressOverlay.Visibility = Visibility.Collapsed;
        }
    }
}
