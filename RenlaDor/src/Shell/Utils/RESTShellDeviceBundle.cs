/*
 * Wraps a device with availability and load flags for display in a bound list. IsChecked raises
 * PropertyChanged on every set, and Order is a plain position value.
 */
using RenlaDor.Networking.RESTMessages;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Shell.Utils
{
    public class RESTShellDeviceBundle : INotifyPropertyChanged
    {
        public RESTShellDevice Device { get; set; }
        public bool Available { get; set; }
        public bool Preloaded { get; set; }
        public bool LoadError { get; set; }
        public bool IsOversubscribed { get; set; }
        private bool _isChecked;

        public int Order { get; set; }
        
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public void copyFrom(RESTShellDeviceBundle bundle)
        {
            // Copies into the existing Device object rather than replacing it, so this.Device must
            // be non-null. IsChecked and Order keep their values, and no PropertyChanged is
            // raised.
            Device.copyFrom(bundle.Device);
            this.Available = bundle.Available;
            this.Preloaded = bundle.Preloaded;
            this.LoadError = bundle.LoadError;
            this.IsOversubscribed = bundle.IsOversubscribed;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override bool Equals(object obj)
        {
            RESTShellDeviceBundle candidate = obj as RESTShellDeviceBundle;
            if(candidate != null){
                // Bundles are equal when their device serials match. A null Device on either
                // bundle, or a null serial on the candidate, throws.
                return candidate.Device.Serial.Equals(this.Device.Serial);
            }
            return false;
        }

    }
}
