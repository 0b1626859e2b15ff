/*
 * A WPF list cell that shows one DevicePortAssociation: device name, serial, local and remote
 * ports, and a checkbox, on a background that alternates by Order and is highlighted when checked.
 * Assigning the Forward dependency property moves PropertyChanged subscriptions to the new
 * association and its Device. Any later change on either object refills the view through the
 * dispatcher. Clicking the cell or toggling the checkbox updates IsChecked and raises
 * OnForwardChecked; a mouse down raises OnForwardSelected first.
 */
using RenlaDor.Utils;
using DalmeTor.Messages;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelvaVex.UI.Cells
{
    /// <summary>
    /// Interaction logic for ForwardCell.xaml
    /// </summary>
    public partial class ForwardCell : UserControl
    {
        /// <summary>
        /// The change callback ignores null, so clearing Forward leaves the old data displayed and
        /// its subscriptions in place.
        /// </summary>
        public static readonly DependencyProperty ForwardProperty =
        DependencyProperty.Register(
            "Forward", 
            typeof(DevicePortAssociation), 
            typeof(ForwardCell), 
            new PropertyMetadata(null, new PropertyChangedCallback(OnForwardPropertyChanged)));

        private DevicePortAssociation _forward;

        public event ForwardEventHandler OnForwardSelected;
        public event ForwardEventHandler OnForwardChecked;
        public delegate void ForwardEventHandler(object sender, DevicePortAssociation bundle);

        /// <summary>
        /// The old association and its Device are unsubscribed before the swap, so they no longer
        /// refresh this cell. One handler serves both objects.
        /// </summary>
        private void setForward(DevicePortAssociation bundle)
        {
            if (_forward != null)
            {
                _forward.Device.PropertyChanged -= _device_PropertyChanged;
                _forward.PropertyChanged -= _device_PropertyChanged;
            }
            _forward = bundle;

            _forward.Device.PropertyChanged += _device_PropertyChanged;
            _forward.PropertyChanged += _device_PropertyChanged;

        }

        private void _device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs the refill synchronously on the cell's UI thread, whichever thread
            // raised PropertyChanged.
            Dispatcher.Invoke(
                new Action(delegate ()
                {
                        fillViewWithData(true);
                 })
            );
        }

        public DevicePortAssociation Forward
        {
            get
            {
                return (DevicePortAssociation)GetValue(ForwardProperty);
            }
            set
            {
                SetValue(ForwardProperty, value);
            }
        }

        /// <summary>
        /// Subscriptions are wired before the view is filled, so changes from then on refresh the
        /// cell.
        /// </summary>
        private static void OnForwardPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                ForwardCell cell = source as ForwardCell;
                cell.setForward(e.NewValue as DevicePortAssociation);
                cell.fillViewWithData(false);
            }
        }

        /// <summary>
        /// These starting colours are replaced per row in fillViewWithData.
        /// </summary>
        private Color defaultColor = ViewUtils.ConvertStringToColor("#ffffff");
        private Color selectedColor = ViewUtils.ConvertStringToColor("#a8d2e3");

        public ForwardCell()
        {
            InitializeComponent();
        }

        private void fillViewWithData(bool propChange)
        {
            deviceNameView.Text = _forward.Device.Name;
            deviceUdidView.Text = _forward.Device.Serial;
            localPortView.Text = _forward.LocalPort;
            remotePortView.Text = _forward.RemotePort;
            // When this changes the checkbox state, WPF raises Checked or Unchecked. Those
            // handlers write IsChecked back and raise OnForwardChecked, so a refill can notify
            // listeners.
            selectionCheck.IsChecked = _forward.IsChecked;

            // Even Order values such as 0 or 2 get #a8d2e3 for selected and #ffffff for default;
            // odd values such as 1 get #97c1d2 and #f0f0f0, giving striped rows.
            selectedColor = ViewUtils.ConvertStringToColor((_forward.Order % 2) == 0 ? "#a8d2e3" : "#97c1d2");
            defaultColor = ViewUtils.ConvertStringToColor((_forward.Order % 2) == 0 ? "#ffffff" : "#f0f0f0");
            // A new brush is assigned directly, so the colour switches without animation.
            mainBorder.Background = new SolidColorBrush(_forward.IsChecked ? selectedColor : defaultColor);
        }

        private void animateBackColor(Color fromColor, Color toColor)
        {
            // Animates the Color of mainBorder's SolidColorBrush from fromColor to toColor with a
            // duration value of 170 and ease-in-out easing.
            ColorAnimation animation = Telrato.UI.Utils.AnimationUtils.PrepareBackColorAnimation(mainBorder, fromColor, toColor, 170, Telrato.UI.Utils.AnimationUtils.getDefaultEasingWithMode(EasingMode.EaseInOut));
            Storyboard storyboard = new Storyboard();
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Border.Background).(SolidColorBrush.Color)"));
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Grid_MouseEnter");
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Grid_MouseLeave");
        }

        private void selectionCheck_Checked(object sender, RoutedEventArgs e)
        {
            // The state is stored on the association before listeners are told, so handlers read
            // the new value.
            _forward.IsChecked = true;
            if(OnForwardChecked != null)
            {
                OnForwardChecked(this, _forward);
            }
        }

        private void selectionCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            _forward.IsChecked = false;
            if (OnForwardChecked != null)
            {
                OnForwardChecked(this, _forward);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // OnForwardSelected fires before the toggle, so its handlers see the old IsChecked.
            // OnForwardChecked fires after the toggle and sees the new value.
            if (OnForwardSelected != null) OnForwardSelected(this, _forward);
            _forward.IsChecked = !_forward.IsChecked;
            if (OnForwardChecked != null)
            {
                OnForwardChecked(this, _forward);
            }
        }
    }
}
