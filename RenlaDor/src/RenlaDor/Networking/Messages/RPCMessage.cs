/*
 * Adds the JSON-RPC envelope fields. The version defaults to "2.0" and the id to 1, and retry is
 * never serialized.
 */
using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages
{
    public class RPCMessage : AbstractNetworkMessage
    {
        [JsonProperty("cache_token")] public string cacheToken;
        [JsonProperty("cached")] public bool cached;
        [JsonIgnore] public bool retry;
        [JsonProperty("jsonrpc")] public string rpcVersion = "2.0";
        [JsonProperty("id")] public long id = 1;
    }
}
