/*
 * Carries a ports-call reply: a port that is null when the JSON omits it, plus the service name.
 */
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.Messages.RESTMessages;
using Newtonsoft.Json;

namespace RenlaDor.Networking.RESTMessages
{
    public class RESTPortsResponse : AbstractNetworkMessage
    {
        [JsonProperty("port")]
        public long? Port { get; set; }

        [JsonProperty("service")]
        public string Service { get; set; }

    }
}
