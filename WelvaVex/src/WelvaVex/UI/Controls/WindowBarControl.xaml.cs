/*
 * Custom title bar for MainWindow. Hover handlers animate a button's background, and a press
 * minimizes, toggles maximize or closes. A left press on the bar drags WindowHandle. Close runs
 * OnCloseCustomAction when it is set and otherwise shuts the application down.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using DalmeTor.Controllers;
using DalmeTor.Messages;
using RenlaDor.Storage;
using System.Windows;
using WelvaVex.Windows;
using RenlaDor.Utils;
using System.Windows.Input;
using Shell.Utils;
using System.Windows.Media.Animation;
using Telrato.UI.Utils;

namespace WelvaVex.UI.Controls {
    /// <summary>
    /// Interaction logic for WindowBarControl.xaml
    /// </summary>
    public partial class WindowBarControl : UserControl {
        private Color redColor = ViewUtils.ConvertStringToColor("#ff0000");
		private Color defaultColor = Colors.Transparent;
		private Color selectedColor = ViewUtils.ConvertStringToColor("#44f0f0f0");

        public Action OnCloseCustomAction;

        public WindowBarControl() {
            InitializeComponent();
        }

        /// <summary>
        /// The animation's target path expects the control's Background to be a SolidColorBrush on
        /// a Border.
        /// </summary>
        private void animateBackColor( UIElement control, Color fromColor, Color toColor ) {
            var animation = AnimationUtils.PrepareBackColorAnimation(
                control, fromColor, toColor);

            Storyboard storyboard = new Storyboard();
            Storyboard.SetTargetProperty( animation, new PropertyPath( "(Border.Background).(SolidColorBrush.Color)" ) );
            storyboard.Children.Add( animation );
            storyboard.Begin();
        }

        /// <summary>
        /// The close button fades to red and any other button fades to selectedColor; leaving runs
        /// the matching fade back to transparent.
        /// </summary>
        private void windowBarMouseEnter(object sender, MouseEventArgs e) {
            if (sender == this.borderClose) {
                animateBackColor(borderClose, defaultColor, redColor);
            }
            else {
                animateBackColor(sender as UIElement, defaultColor, selectedColor);
            }
        }

        private void windowBarMouseLeave(object sender, MouseEventArgs e) {
            if (sender == this.borderClose) {
                animateBackColor(borderClose, redColor, defaultColor);
            }
            else {
                animateBackColor(sender as UIElement, selectedColor, defaultColor);
            }
        }

        private void windowBarMouseDown( object sender, MouseButtonEventArgs e ) {
            if( sender == borderMinimize ) {
                MainWindow.Instance.WindowState = WindowState.Minimized;
            } else if( sender == borderFull ) {
                // Maximized goes back to Normal; any other state goes to Maximized.
                if( MainWindow.Instance.WindowState == WindowState.Maximized ) {
                    MainWindow.Instance.WindowState = WindowState.Normal;
                }
                else {
                    MainWindow.Instance.WindowState = WindowState.Maximized;
                }
            } else if( sender == borderClose ) {


                // A custom action, when set, replaces the shutdown entirely, so it decides what
                // closing does.
                if( OnCloseCustomAction != null ) {
                    this.OnCloseCustomAction();
                   
                }
                else { 
                    App.Current.Shutdown(); 
                } 
               

            }
            
        }

        /// <summary>
        /// Window moved by dragging the bar; while it is null, drags do nothing.
        /// </summary>
        public Window WindowHandle { get; set; }

        private void windowBar_MouseDown( object sender, MouseButtonEventArgs e ) {
			// Only the left button drags, since DragMove works only while the left button is down.
			if (e.ChangedButton == MouseButton.Left) {
				if (WindowHandle != null) WindowHandle.DragMove();
			}
		}
    }
}
