/*
 * Shows the device port forwards stored in settings and lets the user search, check, add, edit,
 * delete, import and export them. updateForwardList rebuilds the bound collection from a given
 * collection or from settings, applies the search filter, renumbers Order, switches between the
 * list and the empty view, and refreshes the toolbar buttons through determineEditingEnabled. Each
 * action that changes settings commits them, rereads the list from settings and calls
 * commandServiceUpdate on the service handler. The page subscribes to settings changes on load and
 * unsubscribes on unload, so edits made elsewhere also reload the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ShellCore.RenlaDor.Storage;
using RenlaDor.Networking.RESTMessages;
using DalmeTor.Messages;
using WelvaVex.Controllers;
using RenlaDor.Storage;
using DalmeTor.Controllers;
using WelvaVex.Windows;
using WelvaVex.UI.Controls;
using RenlaDor.Utils;
using Microsoft.Win32;
using static RenlaDor.Utils.ViewUtils;

namespace WelvaVex.UI.Pages
{
    /// <summary>
    /// Interaction logic for DevicesPage.xaml
    /// </summary>
    public partial class DevicesPage : Page
    {
        /// <summary>
        /// The collection is replaced rather than edited in place, and ItemsSource is reassigned
        /// each time; the IsChecked flags on its items are what delete, edit and the button states
        /// read.
        /// </summary>
        private ObservableCollection<DevicePortAssociation> forwardsCollection = new ObservableCollection<DevicePortAssociation>();
        private DevicesLoader loader = new DevicesLoader();

        private string searchQuery;
        private System.Windows.Media.Color selectedColor = ConvertStringToColor("#44f0f0f0");

        public DevicesPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ClearFrameHistory();
            MainWindow.Instance.setStatusBarVisible(true);

            updateForwardList(null);

            // check if service is properly installed
            string errorString = ServiceHandler.Instance.checkService();
            if (!string.IsNullOrWhiteSpace(errorString))
            {
                MessageBox.Show(errorString);
            }

            // The handler is attached before loadDevices starts, so a completion raised during the
            // call still reaches it; the returned task is not awaited.
            loader.OnLoadedDevices += onDevicesLoaded;
            RenlaDor.Utils.TaskExtensions.Forget(loader.loadDevices(true));

            determineEditingEnabled();

            SecureStorage.ObserveSettingsChanged(OnSettingsChanged);
        }

        /// <summary>
        /// updateForwardList does its work inside Dispatcher.Invoke, so it can be called from this
        /// callback even when the callback runs on another thread.
        /// </summary>
        private void OnSettingsChanged(object source, FileSystemEventArgs e)
        {
            updateForwardList(null);
        }

        private void onDevicesLoaded(object sender, List<RESTShellDevice> e)
        {
        }

        /// <summary>
        /// A non-null collection is copied, so passing forwardsCollection itself is allowed; null
        /// rereads settings, and null Associations leaves the list empty. Filtering, renumbering
        /// and view switching then run on the result.
        /// </summary>
        private void updateForwardList(ObservableCollection<DevicePortAssociation> collection)
        {
            Dispatcher.Invoke(() =>
            {
                if (collection != null) forwardsCollection = new ObservableCollection<DevicePortAssociation>(collection);
                else
                {
                    // Clearing first means that when settings hold no Associations, the list ends
                    // empty instead of keeping the previous items.
                    forwardsCollection.Clear();
                    var settingsMessage = SecureStorage.getSettingsContent();
                    if (settingsMessage.Associations != null) forwardsCollection = new ObservableCollection<DevicePortAssociation>(settingsMessage.Associations);
                }

                // filter from search view
                if (!String.IsNullOrWhiteSpace(searchQuery)) {
                    var tempCollection = new List<DevicePortAssociation>();
                    foreach (var item in forwardsCollection)
                    {
                        // The match is a case-insensitive substring test on five fields, so the
                        // query "80" keeps an item whose LocalPort is "8080".
                        if (item.Device.Name.ToLower().Contains(searchQuery.ToLower()) ||
                            item.Device.Description.ToLower().Contains(searchQuery.ToLower()) ||
                            item.Device.Serial.ToLower().Contains(searchQuery.ToLower()) ||
                            item.LocalPort.ToLower().Contains(searchQuery.ToLower()) ||
                            item.RemotePort.ToLower().Contains(searchQuery.ToLower()))
                            tempCollection.Add(item);
                    }
                    // After filtering, forwardsCollection holds only the visible items, so
                    // select-all, edit and delete act only on what the search shows.
                    forwardsCollection = new ObservableCollection<DevicePortAssociation>(tempCollection);
                }

                // update order
                for (int i=0; i < forwardsCollection.Count; i++)
                {
                    // Order is the position in the filtered list: if a search leaves 2 of 5 items,
                    // they get Order 0 and 1.
                    forwardsCollection[i].Order = i;
                }

                this.forwardListView.ItemsSource = forwardsCollection;

                if (forwardsCollection.Count <= 0)
                {
                    // The add button appears only when the list is empty without a search; an
                    // empty search result shows the no-content view without it.
                    this.addNewButton.Visibility = String.IsNullOrWhiteSpace(searchQuery) ? Visibility.Visible : Visibility.Collapsed;
                    this.noContentView.Visibility = Visibility.Visible;
                    this.forwardListView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.noContentView.Visibility = Visibility.Collapsed;
                    this.forwardListView.Visibility = Visibility.Visible;
                }

                // Items reloaded from settings are unchecked, so the buttons follow them.
                determineEditingEnabled();
            });

        }

        private void Cell_OnForwardSelected(object sender, DevicePortAssociation bundle)
        {
        }

        public void determineEditingEnabled()
        {
            // Delete needs at least one checked item and edit exactly one: with 2 checked, delete
            // is enabled and edit is disabled.
            int checkedCount = forwardsCollection.Count(forward => forward.IsChecked);

            // enable/disable delete
            if (checkedCount > 0)
            {
                buttonDelete.Opacity = 1.0;
                buttonDelete.IsEnabled = true;
            }
            else
            {
                buttonDelete.Opacity = 0.5;
                buttonDelete.IsEnabled = false;
            }

            // enable/disable edit
            if (checkedCount == 1)
            {
                buttonEdit.Opacity = 1.0;
                buttonEdit.IsEnabled = true;
            }
            else
            {
                buttonEdit.Opacity = 0.5;
                buttonEdit.IsEnabled = false;
            }
        }

        private void deviceListView_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void deviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void selectionCheck_Checked(object sender, RoutedEventArgs e)
        {
            // updateForwardList receives the current collection and reassigns a fresh copy as
            // ItemsSource, so the rows show the new check state; the items are already filtered,
            // so filtering again keeps the same set.
            forwardsCollection.ToList().ForEach(c => c.IsChecked = true);
            updateForwardList(forwardsCollection);
            determineEditingEnabled();
        }

        private void selectionCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            forwardsCollection.ToList().ForEach(c => c.IsChecked = false);
            updateForwardList(forwardsCollection);
            determineEditingEnabled();
        }


        private void panelItemMouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void panelItemMouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// The OnAssign callback only raises the ForwardsCreated counter. The list is then reread
        /// from settings, so whatever the edit page stored appears after it fires.
        /// </summary>
        private void onAddNewForward()
        {

            var userDialog = new WelvaVex.UI.Pages.PortEditPage();

            userDialog.OnAssign += () => {
                var settingsMessage = SecureStorage.getSettingsContent();
                settingsMessage.ForwardsCreated++;
                SecureStorage.commitSettings(settingsMessage);

                updateForwardList(null);
                ServiceHandler.Instance.commandServiceUpdate();
            };
            MainWindow.Instance.ShowAddDevicePage(userDialog);
        }

        private void Cell_OnForwardChecked(object sender, DevicePortAssociation bundle)
        {
            determineEditingEnabled();
        }

        private void searchView_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke rereads settings before filtering, so clearing the box brings back
            // the full list.
            searchQuery = searchView.Text;
            updateForwardList(null);
        }

        private void addNewButton_Click(object sender, RoutedEventArgs e)
        {
            onAddNewForward();
        }

        private void addNewClicked(object sender, RoutedEventArgs e)
        {
            onAddNewForward();
        }

        private void editClicked(object sender, RoutedEventArgs e)
        {
            var selectedItems = forwardsCollection.Where(x => x.IsChecked).ToList();
            // The edit button is enabled only with exactly one checked item, so the first checked
            // item is the one being edited.
            var firstItem = selectedItems.FirstOrDefault();
            if(firstItem != null)
            {
                var userDialog = new WelvaVex.UI.Pages.PortEditPage();

                userDialog.OnAssign += () => {
                    var settingsMessage = SecureStorage.getSettingsContent();
                    settingsMessage.ForwardsChanged++;
                    SecureStorage.commitSettings(settingsMessage);

                    updateForwardList(null);
                    ServiceHandler.Instance.commandServiceUpdate();
                };
                userDialog.EditPort = firstItem;
                MainWindow.Instance.ShowAddDevicePage(userDialog);
            }
        }

        private void deleteClicked(object sender, RoutedEventArgs e)
        {
            var toDelete = forwardsCollection.Where(x => x.IsChecked).ToList();

            var confirm = MessageBox.Show($"Are you sure you want to remove {toDelete.Count} forwarded devices?", "Delete devices", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // Any answer other than No goes ahead with the delete.
            if (confirm != MessageBoxResult.No)
            {
                var settingsResult = SecureStorage.getSettingsContent();
                // Items are matched with List.Contains, which uses DevicePortAssociation's Equals
                // against the objects just read from settings.
                settingsResult.Associations.RemoveAll(x => toDelete.Contains(x));
                // The counter grows by the number of checked items, whatever RemoveAll actually
                // removed.
                settingsResult.ForwardsRemoved += toDelete.Count;

                SecureStorage.commitSettings(settingsResult);
                updateForwardList(null);
                ServiceHandler.Instance.commandServiceUpdate();
            }
        }

        private void importClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".json";
            dlg.Filter = "Text documents (.json)|*.json";
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    string text = File.ReadAllText(dlg.FileName);

                    var associations = AbstractMessage.FromJsonString<List<DevicePortAssociation>>(text);
                    var settings = SecureStorage.getSettingsContent();
                    // Import replaces the whole association list rather than merging into it. A
                    // failure while reading, parsing or committing shows the same message.
                    settings.Associations = associations;
                    SecureStorage.commitSettings(settings);
                    updateForwardList(null);
                    ServiceHandler.Instance.commandServiceUpdate();
                }
                catch (Exception)
                {
                    MessageBox.Show("Format of config file is invalid or file is corrupted.");
                }
            }
        }

        private void exportClicked(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "TelratoSettings.json";
            dlg.DefaultExt = ".json"; 
            dlg.Filter = "Text documents (.json)|*.json";
            bool? result = dlg.ShowDialog();
            if (result == true) {
                var settings = SecureStorage.getSettingsContent();
                // Only Associations is written, the same list shape that importClicked parses, so
                // an exported file can be imported again. Only the file write is inside the try.
                string output = AbstractMessage.Serialize(settings.Associations);
                try
                {
                    File.WriteAllText(dlg.FileName, output);
                }
                catch (Exception)
                {
                    MessageBox.Show("The file could not be written.");
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with ObserveSettingsChanged in Page_Loaded so the page stops reloading once it
            // is gone.
            SecureStorage.UnobserveSettingsChanged(OnSettingsChanged);
        }

        private void Page_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
