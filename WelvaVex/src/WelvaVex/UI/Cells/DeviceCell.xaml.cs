/*
 * Shows one device bundle as a clickable row. Assigning Bundle subscribes the cell to change
 * notifications from the bundle and its Device, and each notification redraws the name,
 * description, background and online text on the UI thread. A mouse press flips the bundle's
 * IsChecked flag and raises the checked or unchecked event with the bundle.
 */
using RenlaDor.Utils;
using ShellCore.Networking;
using Shell.Utils;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelvaVex.UI.Cells {
    /// <summary>
    /// Interaction logic for DeviceCell.xaml
    /// </summary>
	public partial class DeviceCell : UserControl {
		public delegate void BundleEventHandler(object sender, RESTShellDeviceBundle bundle);
        public event BundleEventHandler OnBundleSelected;
		public event BundleEventHandler OnBundleChecked;
		public event BundleEventHandler OnBundleUnChecked;

		private Color defaultColor = ViewUtils.ConvertStringToColor("#ffffff");
		private Color selectedColor = ViewUtils.ConvertStringToColor("#a8d2e3");
		private Color checkedColor = ViewUtils.ConvertStringToColor("#a8d2e3");


		private RESTShellDeviceBundle _bundle;

		/// <summary>
		/// Work is done only for a non-null new value, so setting Bundle to null leaves the
		/// previous bundle shown and subscribed.
		/// </summary>
		public static readonly DependencyProperty BundleProperty = DependencyProperty.Register("Bundle",
	typeof(RESTShellDeviceBundle), typeof(DeviceCell), new PropertyMetadata(null, OnBundlePropertyChanged));

		public DeviceCell() {
			InitializeComponent();
		}


		/// <summary>
		/// Detaches from the previous bundle and its Device before attaching to the new ones, so a
		/// reused cell stops redrawing on the old bundle's changes. The new bundle and its Device
		/// must be non-null.
		/// </summary>
		private void setBundle( RESTShellDeviceBundle bundle ) {
			if( _bundle != null ) {
				_bundle.Device.PropertyChanged -= _device_PropertyChanged;
				_bundle.PropertyChanged -= _device_PropertyChanged;
			}

			_bundle = bundle;

			_bundle.Device.PropertyChanged += _device_PropertyChanged;
			_bundle.PropertyChanged += _device_PropertyChanged;
		}

		/// <summary>
		/// Notifications may arrive on any thread; Invoke runs the redraw on the cell's UI thread
		/// and blocks the caller until it ends.
		/// </summary>
		private void _device_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
			this.Dispatcher.Invoke(() => {
				fillViewWithData( true );
            });
		}

		public RESTShellDeviceBundle Bundle {
			set {
				SetValue(BundleProperty, value);
            }
			get {
				return (RESTShellDeviceBundle)GetValue(BundleProperty);
            }
		}

		private static void OnBundlePropertyChanged( DependencyObject source, DependencyPropertyChangedEventArgs e ) {
			if( e.NewValue != null ) {
				DeviceCell cell = source as DeviceCell;
				cell.setBundle(e.NewValue as RESTShellDeviceBundle);
				cell.fillViewWithData(false);
            }
		}

		private bool changingOnPropertyChanged = false;
		private void fillViewWithData( bool propChange ) {

			changingOnPropertyChanged = propChange;

			// set device name
			deviceNameView.Text = _bundle.Device.Name;

			// set description
			deviceDescriptionView.Text = _bundle.Device.Description;

			System.Diagnostics.Debug.WriteLine(_bundle.Device.Name + " is selected: " + _bundle.IsChecked.ToString());

			// Unchecked rows alternate by Order parity: Order 4 takes "#ffffff" and Order 3 takes
			// "#f0f0f0". A checked row is painted with checkedColor, so the value stored here for
			// the checked case is not painted.
			defaultColor = ViewUtils.ConvertStringToColor((_bundle.IsChecked ? "#3cb878" : (_bundle.Order % 2 == 0) ? "#ffffff" : "#f0f0f0"));
			mainBorder.Background = new SolidColorBrush(_bundle.IsChecked ? checkedColor : defaultColor);

			// Only an OnlineState of 2 shows Online in green; any other value shows Offline in
			// red.
			if (_bundle.Device.OnlineState == 2) {
				deviceOnlineStatusView.Text = "Online";
				deviceOnlineStatusView.Foreground = new SolidColorBrush( Colors.Green );
			} else {
				deviceOnlineStatusView.Text = "Offline";
				deviceOnlineStatusView.Foreground = new SolidColorBrush(Colors.Red);
			}


		}

		private void animateBackColor( Color fromColor, Color toColor ) {
			var animation = Telrato.UI.Utils.AnimationUtils.PrepareBackColorAnimation(
				mainBorder, fromColor, toColor);

			System.Windows.Media.Animation.Storyboard storyboard = new System.Windows.Media.Animation.Storyboard();
			System.Windows.Media.Animation.Storyboard.SetTargetProperty( animation, new PropertyPath( "(Border.Background).(SolidColorBrush.Color)" ) );
			storyboard.Children.Add( animation );
			storyboard.Begin();
		}

		private void Grid_MouseEnter( object sender, MouseEventArgs e ) {
        }

		private void Grid_MouseLeave( object sender, MouseEventArgs e ) {
        }

		/// <summary>
		/// The flag is toggled first, so the event matches the new state: a press on an unchecked
		/// row raises OnBundleChecked, and a second press raises OnBundleUnChecked.
		/// </summary>
		private void Grid_MouseDown( object sender, MouseButtonEventArgs e ) {
			_bundle.IsChecked = !_bundle.IsChecked;

			if (_bundle.IsChecked) {
				if (OnBundleChecked != null) OnBundleChecked(this, _bundle);
			}
			else {
				if (OnBundleUnChecked != null) OnBundleUnChecked(this, _bundle);
            }
		}

	}
}
