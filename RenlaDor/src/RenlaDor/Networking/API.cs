/*
 * Reports whether the app is online by reading the shared AvailabilityProvider singleton; the
 * protected constructor means only subclasses can create an instance.
 */
using ShellCore.RenlaDor.Networking.RESTMessages;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.Messages.RESTMessages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using System.Net.Http;

namespace RenlaDor.Networking
{
    public class API
    {
        private AvailabilityProvider availabilityProvider;

        public bool IsOnline {
            get {
                return AvailabilityProvider.Instance.IsOnline;
            }
        }

        protected API() { }

    }

}
