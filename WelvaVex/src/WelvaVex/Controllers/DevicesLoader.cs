/*
 * Loads a device list from a REST service, saves it through DataStorage, and publishes collections
 * of device bundles to subscribers through events raised on the WPF dispatcher. loadData first
 * publishes what storage already holds through preloadDevices, then fetches from the API through
 * loadDevices. After a fetch, loadDevices starts periodicallyLoad unless a wait is already
 * pending; that method waits ten seconds and fetches again silently, unless DismissPolling is set.
 * devicesCollection holds the last published collection and is read and replaced by both the
 * background tasks and the dispatcher callbacks.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RenlaDor.Networking.Messages;
using System.Collections.Generic;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using System;
using System.Diagnostics;
using DalmeTor.Messages;
using System.Windows;
using Shell.Utils;
using System.Linq;
using RenlaDor.Utils;
using ShellCore.Networking;
using RenlaDor.Networking;

namespace WelvaVex.Controllers
{
    public class DevicesLoader
    {
        public EventHandler<ObservableCollection<RESTShellDeviceBundle>> OnPreloadedDevices, OnPreloadedDevicesSilently;
        public EventHandler<List<RESTShellDevice>> OnLoadedDevices;
        public EventHandler OnNoMatchQuery, OnNoResult, OnResult;
        public EventHandler<bool> OnProgressOn;
        public EventHandler OnProgressOff;
        public EventHandler<string> OnErrorLoading;

        /// <summary>
        /// True while periodicallyLoad is waiting, so the end of a load does not start a second
        /// polling chain alongside the pending one.
        /// </summary>
        private bool pollingPlanted;
        public bool DismissPolling { get; set; }

        /// <summary>
        /// Calls loadDevices, which calls this method again at its end, so this forms a loop that
        /// stops only when DismissPolling is true at the start of a cycle.
        /// </summary>
        private async void periodicallyLoad()
        {
            if (DismissPolling) return;
            pollingPlanted = true;
            await Task.Delay(10000);

            // Cleared before reloading so the reload's own end can plant the next cycle.
            pollingPlanted = false;
            await loadDevices(true);
        }

        private bool fetchingData = false;
        private bool loaded = false;

        private string searchQuery;
        /// <summary>
        /// Setting the query stores the filter and synchronously publishes a freshly filtered
        /// collection to OnPreloadedDevices, without replacing devicesCollection.
        /// </summary>
        public string Query
        {
            get
            {
                return searchQuery;
            }
            set
            {
                searchQuery = value;
                OnPreloadedDevices(this, prepareDataSource(searchQuery, false, false));
            }
        }

        public async void loadData()
        {
            // The first pass publishes stored data non-silently and with loadedFromApi false, so
            // an empty store raises no OnNoResult before the API has answered.
            await preloadDevices(false, false, false, false);
            await loadDevices(false);
        }


        private ObservableCollection<RESTShellDeviceBundle> devicesCollection = new ObservableCollection<RESTShellDeviceBundle>();
        /// <summary>
        /// Each stored device matching the query becomes one bundle whose Order is its position: 0,
        /// 1, 2 and so on. If the settings hold no user, the collection stays empty and subscribers
        /// see no results.
        /// </summary>
        private ObservableCollection<RESTShellDeviceBundle> prepareDataSource(string query, bool preloaded, bool loadError)
        {
            SettingsMessage settingsMessage = SecureStorage.getSettingsContent();

            var collection = new ObservableCollection<RESTShellDeviceBundle>();

            if (settingsMessage.User == null) return collection;

            var devices = DataStorage.getAllByKeyword(query);

            int counter = 0;
            foreach (RESTShellDevice device in devices)
            {
                RESTShellDeviceBundle bundle = new RESTShellDeviceBundle();
                bundle.Device = device;
                bundle.Order = counter;
                bundle.Available = true;
                bundle.LoadError = loadError;
                bundle.Preloaded = preloaded;
                collection.Add(bundle);
                counter++;
            }
            return collection;
        }

        /// <summary>
        /// loadedFromApi allows OnNoResult to fire. silent restricts list replacement to a change
        /// in count. preloaded and loadError are copied onto every bundle.
        /// </summary>
        public async Task preloadDevices(bool loadedFromApi, bool silent, bool preloaded, bool loadError)
        {
            await Task.Factory.StartNew(delegate
            {
                ObservableCollection<RESTShellDeviceBundle> collection = prepareDataSource(searchQuery, preloaded, loadError);
                if (collection == null) return;

                // In silent mode the list is replaced only when the count changed. With a
                // non-empty query and equal count, an element-by-element match leaves the current
                // list and raises no events.
                // Taken before devicesCollection is replaced below, after which the counts match.
                bool countChanged = devicesCollection.Count != collection.Count;
                if ((!silent) || countChanged)
                {
                    if (collection.Count.Equals(devicesCollection.Count) && !string.IsNullOrWhiteSpace(searchQuery))
                    {
                        bool dataMatch = true;

                        for (int i = 0; i < collection.Count; i++)
                        {
                            if (!collection.ElementAt(i).Equals(devicesCollection.ElementAt(i)))
                            {
                                dataMatch = false;
                                break;
                            }
                        }
                        if (dataMatch) return;
                    }
                    // This rebuilds from storage rather than reusing collection, so storage is
                    // read a second time.
                    devicesCollection = prepareDataSource(searchQuery, preloaded, loadError);
                }
                // Invoke blocks the background task until all handlers have run on the UI thread.
                Application.Current.Dispatcher.Invoke(delegate {
                    if ((!silent) || countChanged)
                    {
                        if (OnPreloadedDevices != null)
                        {
                            OnPreloadedDevices(this, devicesCollection);
                        }
                    }
                    else
                    {
                        // This silent path leaves devicesCollection as it is and sends a list
                        // built with a null query to OnPreloadedDevicesSilently.
                        var data = prepareDataSource(null, preloaded, loadError);
                        if (OnPreloadedDevicesSilently != null)
                        {
                            OnPreloadedDevicesSilently(this, data);
                        }
                    }

                    // OnNoResult fires only after an API load with a blank query and an empty
                    // list.
                    if (devicesCollection.Count <= 0 && loadedFromApi && string.IsNullOrWhiteSpace(searchQuery))
                    {
                        if(OnNoResult != null)
                        {
                            OnNoResult(this, null);
                        }
                        
                    }
                    // The else branch also runs when the list is empty and the query is blank. An
                    // empty API result with no query therefore raises both OnNoResult and
                    // OnResult.
                    if (devicesCollection.Count <= 0 && !string.IsNullOrWhiteSpace(searchQuery))
                    {
                        if (OnNoMatchQuery != null)
                        {
                            OnNoMatchQuery(this, null);
                        }
                    }
                    else
                    {
                        if (OnResult != null)
                        {
                            OnResult(this, null);
                        }
                    }
                });
            });
        }

        public async Task loadDevices(bool silent)
        {
            // Because the delegate is async, StartNew returns a task of a task. Awaiting the outer
            // task resumes the caller once the delegate reaches its first await, not when the
            // fetch ends.
            await Task.Factory.StartNew(async delegate {
                fetchingData = true;
                Debug.WriteLine("loadDevices()");
                await Application.Current.Dispatcher.InvokeAsync(delegate
                {
                    if (!silent)
                    {
                        // Passes true when nothing has been published yet and false when a list is
                        // already showing.
                        if (devicesCollection.Count <= 0)
                        {
                            OnProgressOn(this, true);
                        }
                        else
                        {
                            OnProgressOn(this, false);
                        }
                    }
                });

                RenlaDor.Networking.Messages.RESTHTTPResponse<List<RESTShellDevice>> response =
                     await ShellAPI.Instance().GetShellRESTService().getDevices();

                if (response.isValid())
                {
                    List<RESTShellDevice> deviceResponse = response.getExpectedResponse();
                    foreach (RESTShellDevice dev in deviceResponse)
                    {
                        // Maps the Online flag to OnlineState 2 when true and 1 when false.
                        dev.OnlineState = dev.Online.Value ? (short)2 : (short)1;
                    }

                    // The list is saved before preloading so that prepareDataSource reads the
                    // fresh data.
                    DataStorage.setDevices(deviceResponse);

                    await Application.Current.Dispatcher.InvokeAsync(delegate {
                        if (OnLoadedDevices != null)
                        {
                            OnLoadedDevices(this, deviceResponse);
                        }
                    });

                    // loadedFromApi is true here so that an empty API result can raise OnNoResult.
                    await preloadDevices(true, silent, false, false);
                }
                else
                {
                    if (!silent)
                    {
                        if (OnErrorLoading != null)
                        {
                            // The error message reaches subscribers only on non-silent loads.
                            // Polling failures only republish stored data.
                            OnErrorLoading(this, response.getError().getMessage());
                        }
                    }
                    // On failure, stored data is published again with LoadError set on every
                    // bundle.
                    await preloadDevices(true, silent, false, true);
                }
                fetchingData = false;

                await Application.Current.Dispatcher.InvokeAsync(delegate
                {
                    if (!silent)
                    {
                        if (OnResult != null)
                        {
                            OnResult(this, null);
                        }
                    }
                });

                // periodicallyLoad is async void and is not awaited, so this task ends while the
                // ten-second wait runs on.
                if(!pollingPlanted) periodicallyLoad();
            });
        }
    }
}
