/*
 * A page for creating or editing a DevicePortAssociation, which maps a local port and a remote
 * port to a device. The constructor reads settings from SecureStorage, subscribes to DevicesLoader
 * events and picks which remote-port notice to show based on the user's ForwardingPorts.
 * Page_Loaded hooks the Escape key and starts loading. loaderOnPreloadedDevices fills the device
 * list, chooses between a text box and a dropdown for the remote port, and preselects the device
 * of EditPort. assignButton_Click validates the form, writes the association into settings,
 * commits it and calls OnAssign. close then unhooks the key handlers and navigates back.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using DalmeTor.Messages;
using WelvaVex.Controllers;
using WelvaVex.Windows;
using GalroRio.Forwarding;
using Shell.Utils;

namespace WelvaVex.UI.Pages
{
    public partial class PortEditPage
    {
        /// <summary>
        /// Holds the collection last delivered by the loader; DeviceCell_OnBundleChecked walks it
        /// to uncheck the other devices.
        /// </summary>
        private ObservableCollection<RESTShellDeviceBundle> bundles;
        /// <summary>
        /// The chosen device; validate refuses to assign while this is null.
        /// </summary>
        private RESTShellDeviceBundle selectedBundle;
        /// <summary>
        /// Invoked after the settings are committed. If it is null, assignButton_Click saves
        /// nothing and only closes the page.
        /// </summary>
        public Action OnAssign;
        /// <summary>
        /// True when the user has a list of allowed remote ports. The remote port then comes from
        /// remotePortComboBox, and remotePortView may be left empty.
        /// </summary>
        private bool useRemotePortDropdown;
        /// <summary>
        /// Null means a new association is being created; otherwise this is the entry being edited.
        /// </summary>
        private DevicePortAssociation _editPort;
        /// <summary>
        /// Read once in the constructor. assignButton_Click modifies and commits this same
        /// instance, while loaderOnPreloadedDevices reads a fresh copy.
        /// </summary>
        private SettingsMessage settings;
        private DevicesLoader loader = new DevicesLoader();

        public DevicePortAssociation EditPort
        {
            get
            {
                return _editPort;
            }
            set
            {
                // A null value is only stored. A non-null value also copies its ports into the
                // text boxes, which exist only after InitializeComponent has run in the
                // constructor.
                _editPort = value;
                if (_editPort != null)
                {
                    localPortView.Text = _editPort.LocalPort;
                    remotePortView.Text = _editPort.RemotePort;
                }
            }
        }

        public PortEditPage()
        {
            InitializeComponent();
            settings = SecureStorage.getSettingsContent();
            loader.DismissPolling = true;
            loader.OnErrorLoading += loaderOnError;
            loader.OnNoMatchQuery += loaderOnNoMatchQuery;
            loader.OnNoResult += loaderOnNoResult;
            loader.OnPreloadedDevices += loaderOnPreloadedDevices;
            loader.OnPreloadedDevicesSilently += loaderOnPreloadedDevicesSilently;
            loader.OnProgressOff += loaderOnProgressOff;
            loader.OnProgressOn += loaderOnProgressOn;
            loader.OnResult += loaderOnResult;

            // ForwardingPorts selects one of three cases. An empty list or any list other than a
            // single -1, such as [8080, 9090], shows upgradeView. The list [-1] shows
            // remotePortPrompt instead. A null user or null list leaves the layout from XAML
            // unchanged.
            RESTShellUser user = settings.User;
            if (user != null && user.ForwardingPorts != null)
            {
                if (user.ForwardingPorts.Count == 0)
                {
                    remotePortPrompt.Visibility = Visibility.Collapsed;
                    upgradeView.Visibility = Visibility.Visible;
                }
                else if (user.ForwardingPorts.Count == 1 && user.ForwardingPorts.ElementAt(0) == -1L)
                {
                    remotePortPrompt.Visibility = Visibility.Visible;
                    upgradeView.Visibility = Visibility.Collapsed;
                }
                else if (user.ForwardingPorts.Count > 0)
                {
                    remotePortPrompt.Visibility = Visibility.Collapsed;
                    upgradeView.Visibility = Visibility.Visible;
                }
            }
        }

        private void Instance_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                close();
                e.Handled = true;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // These handlers are added on each load and removed only in close.
            MainWindow.Instance.KeyDown += subscribeControl.Instance_KeyDown;
            MainWindow.Instance.KeyDown += Instance_KeyDown;
            // Results arrive through the events subscribed in the constructor.
            loader.loadData();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void loaderOnProgressOff(object sender, EventArgs e)
        {
        }

        private void loaderOnProgressOn(object sender, bool noDevices)
        {
        }

        private void loaderOnResult(object sender, EventArgs e)
        {
        }

        private void loaderOnNoResult(object sender, EventArgs e)
        {
        }

        private void loaderOnNoMatchQuery(object sender, EventArgs e)
        {
        }

        private void loaderOnPreloadedDevices(object sender, ObservableCollection<RESTShellDeviceBundle> bundles)
        {
            // The loader's collection is kept so that later check events can iterate it.
            this.bundles = bundles;
            SettingsMessage currentSettings = SecureStorage.getSettingsContent();
            RESTShellUser user = currentSettings.User;
            if (user != null && user.ForwardingPorts != null)
            {
                if (user.ForwardingPorts.Count == 0)
                {
                    // With no forwarding ports, assigning is disabled and the remote port cannot
                    // be entered.
                    assignButton.IsEnabled = false;
                    remotePortView.IsEnabled = false;
                    remotePortComboBox.Visibility = Visibility.Collapsed;
                    useRemotePortDropdown = false;
                }
                else if (user.ForwardingPorts.Count == 1 && user.ForwardingPorts.ElementAt(0) == -1L)
                {
                    // For [-1], the remote port is typed into remotePortView.
                    useRemotePortDropdown = false;
                    assignButton.IsEnabled = true;
                }
                else if (user.ForwardingPorts.Count > 0)
                {
                    assignButton.IsEnabled = true;
                    remotePortView.Visibility = Visibility.Collapsed;
                    remotePortComboBox.Visibility = Visibility.Visible;
                    // The dropdown is rebuilt from the long values and defaults to the first one.
                    // An edited RemotePort is then matched by its string form: "9090" with [8080,
                    // 9090] selects 9090, and a value that matches nothing keeps 8080.
                    remotePortComboBox.Items.Clear();
                    foreach (long port in user.ForwardingPorts)
                    {
                        remotePortComboBox.Items.Add(port);
                    }
                    remotePortComboBox.SelectedIndex = 0;
                    if (_editPort != null)
                    {
                        foreach (long port in user.ForwardingPorts)
                        {
                            if (port.ToString().Equals(_editPort.RemotePort))
                            {
                                remotePortComboBox.SelectedItem = port;
                            }
                        }
                    }
                    useRemotePortDropdown = true;
                }
            }

            // selectedIndex counts the bundles before the first one whose Device equals the edited
            // device, and the loop marks that bundle checked. For example, a match in the third
            // bundle gives index 2, which is then scrolled into view.
            int selectedIndex = 0;
            if (_editPort != null)
            {
                foreach (RESTShellDeviceBundle bundle in bundles)
                {
                    if (bundle.Device.Equals(_editPort.Device))
                    {
                        bundle.IsChecked = true;
                        selectedBundle = bundle;
                        break;
                    }
                    selectedIndex++;
                }
            }

            deviceListView.ItemsSource = bundles;
            if (selectedBundle != null)
            {
                deviceListView.ScrollIntoView(deviceListView.Items[selectedIndex]);
            }
            // An empty list hides the list holder and shows noContentView instead.
            deviceListHolderView.Visibility = bundles.Count <= 0 ? Visibility.Collapsed : Visibility.Visible;
            noContentView.Visibility = bundles.Count <= 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void loaderOnPreloadedDevicesSilently(object sender, ObservableCollection<RESTShellDeviceBundle> bundles)
        {
        }

        private void loaderOnError(object sender, string error)
        {
            // The error string is not shown. ReloadClick hides this view again and reloads.
            loadErrorView.Visibility = Visibility.Visible;
        }

        private void DeviceCell_OnBundleChecked(object sender, RESTShellDeviceBundle bundle)
        {
            // Keeps a single selection by unchecking every other bundle; the bundle passed in is
            // left as it is.
            foreach (RESTShellDeviceBundle item in bundles)
            {
                if (!item.Equals(bundle))
                {
                    item.IsChecked = false;
                }
            }
            selectedBundle = bundle;
        }

        private void DeviceCell_OnBundleUnChecked(object sender, RESTShellDeviceBundle bundle)
        {
        }

        private void DeviceCell_OnBundleSelected(object sender, RESTShellDeviceBundle bundle)
        {
        }

        private void deviceListView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void deviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void backButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            close();
        }

        private void portHintMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Fills in a port from RoutingServer.FreeTcpPort and clears any earlier port error.
            int port = RoutingServer.FreeTcpPort();
            localPortView.Text = port.ToString();
            errorView.Visibility = Visibility.Collapsed;
        }

        private void switchView_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only the label changes here; the toggle's state is read as IsUnrestricted in
            // assignButton_Click.
            switchTextView.Text = "Bind to localhost only";
        }

        private void switchView_Checked(object sender, RoutedEventArgs e)
        {
            switchTextView.Text = "Bind to all interfaces";
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            close();
        }

        private void close()
        {
            // The key handlers are removed first so the main window stops sending key presses to
            // this page. After loader is set to null, ReloadClick no longer reloads.
            MainWindow.Instance.KeyDown -= subscribeControl.Instance_KeyDown;
            MainWindow.Instance.KeyDown -= Instance_KeyDown;
            if (loader != null)
            {
                loader.DismissPolling = true;
                loader = null;
            }
            MainWindow.Instance.goBackFromAddDevicePage();
        }

        private bool validateLocalPort()
        {
            // Without saved associations, the port is accepted without any checks.
            if (settings == null || settings.Associations == null)
            {
                errorView.Visibility = Visibility.Collapsed;
                return true;
            }

            string localPort = localPortView.Text.Trim();
            // Port availability is checked before duplicates, so a busy port is rejected even when
            // it already belongs to the edited association.
            if (!RoutingServer.checkPortAvailability(localPort))
            {
                errorView.Visibility = Visibility.Visible;
                return false;
            }

            foreach (DevicePortAssociation association in settings.Associations)
            {
                // A port used by another association is rejected. When editing an association
                // whose LocalPort is "8080" and keeping "8080", the match is the association
                // itself, so the check passes.
                if (association.LocalPort != null && association.LocalPort.Equals(localPort))
                {
                    if (_editPort != null && _editPort.Equals(association))
                    {
                        return true;
                    }
                    errorView.Visibility = Visibility.Visible;
                    return false;
                }
            }
            errorView.Visibility = Visibility.Collapsed;
            return true;
        }

        private bool validate()
        {
            // Checks only that the fields are not blank; validateLocalPort checks the port itself.
            if (string.IsNullOrWhiteSpace(localPortView.Text))
            {
                return false;
            }
            if (!useRemotePortDropdown && string.IsNullOrWhiteSpace(remotePortView.Text))
            {
                return false;
            }
            return selectedBundle != null;
        }

        private void assignButton_Click(object sender, RoutedEventArgs e)
        {
            if (!validate())
            {
                MessageBox.Show("Please fill port fields, select a device and fix form errors");
                return;
            }

            // This failure is shown through errorView only, with no message box.
            if (!validateLocalPort())
            {
                return;
            }

            if (OnAssign != null)
            {
                DevicePortAssociation association;
                // Editing changes the existing object in place and writes it back at its index. A
                // new entry gets a Guid in "N" format: 32 hex digits with no hyphens.
                if (_editPort == null)
                {
                    association = new DevicePortAssociation();
                }
                else
                {
                    association = _editPort;
                }
                // A checked switch means binding to all interfaces.
                association.IsUnrestricted = switchView.IsChecked.Value;
                association.LocalPort = localPortView.Text.Trim();
                if (useRemotePortDropdown)
                {
                    // The dropdown holds long values, which are stored as decimal strings.
                    association.RemotePort = remotePortComboBox.SelectedItem.ToString();
                }
                else
                {
                    association.RemotePort = remotePortView.Text.Trim();
                }
                association.Device = selectedBundle.Device;
                if (_editPort != null)
                {
                    int index = settings.Associations.IndexOf(_editPort);
                    settings.Associations[index] = association;
                }
                else
                {
                    association.ID = Guid.NewGuid().ToString("N");
                    settings.Associations.Add(association);
                }
                // The settings are committed before OnAssign runs.
                SecureStorage.commitSettings(settings);
                OnAssign();
            }
            close();
        }

        private void localPortView_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void searchView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change to the text updates the loader's query.
            loader.Query = searchView.Text;
        }

        private void portListMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens a reference page in the default browser.
            Process.Start("https://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers");
        }

        private void ReloadClick(object sender, RoutedEventArgs e)
        {
            // Hides the error panel before loading again.
            loadErrorView.Visibility = Visibility.Collapsed;
            if (loader != null)
            {
                loader.loadData();
            }
        }

        private void remotePortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Upgrade_TouchUp(object sender, TouchEventArgs e)
        {
        }

        private void upgradeView_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void upgradeMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens an external web page in the default browser.
            Process.Start("https://www.router-portal.example/subscriptions/checkout/");
        }
    }
}
