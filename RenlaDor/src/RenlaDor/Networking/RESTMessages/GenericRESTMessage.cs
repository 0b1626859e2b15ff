/*
 * Collects REST request parameters in a dictionary. It can be filled key by key, replaced as a
 * whole, or copied from another message's JSON fields. The helpers match GenericMessage's, but
 * there are no RPC envelope fields.
 */
using System.Collections.Generic;
using RenlaDor.Networking.Messages;

namespace RenlaDor.Networking.RESTMessages
{
    public class GenericRESTMessage : AbstractNetworkMessage
    {
        public bool SkipAuth { get; set; }
        protected Dictionary<string, object> parameters;

        /// <summary>
        /// Creates the dictionary on first use. A repeated key overwrites the earlier value.
        /// </summary>
        public GenericRESTMessage addParam(string key, object value)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            parameters[key] = value;
            return this;
        }

        public Dictionary<string, object> getParams()
        {
            return parameters;
        }

        /// <summary>
        /// Replaces any parameters already added; it does not merge with them.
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
