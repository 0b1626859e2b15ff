/*
 * Builds a JSON-RPC style request whose method and parameters are written under "method" and
 * "params" beside the envelope fields from RPCMessage. clearCache is never serialized. Parameters
 * can be added one at a time, replaced as a whole, or taken from another message's JSON fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenlaDor.Networking.Messages
{
    public class GenericMessage : RPCMessage
    {
        [JsonProperty("method")] protected string method;

        [JsonProperty("params")] protected Dictionary<string, object> parameters;

        [JsonIgnore] public bool clearCache;

        /// <summary>
        /// Creates the dictionary on first use and overwrites any earlier value for the same key.
        /// It returns this so calls can be chained.
        /// </summary>
        public GenericMessage addParam(string key, object value)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            parameters[key] = value;

            return this;
        }

        public string getMethod()
        {
            return method;
        }

        public void setMethod(string method)
        {
            this.method = method;
        }

        public Dictionary<string, object> getParams()
        {
            return parameters;
        }

        /// <summary>
        /// Round-trips msg through JSON, so keys are its JSON property names and null fields are
        /// absent. Any parameters already added are replaced, not merged.
        /// </summary>
        public void setMessageAsParams(AbstractNetworkMessage msg)
        {
            var serialized = msg.Serialize();
            var deserialized = FromJsonString<Dictionary<string, object>>(serialized);
            parameters = deserialized;
        }

        public void setParams(Dictionary<string, object> parameters)
        {
            this.parameters = parameters;
        }
    }
}
