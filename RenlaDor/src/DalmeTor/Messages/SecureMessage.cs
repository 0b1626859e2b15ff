/*
 * Base message that adds a secret_key JSON field to the shared serialization.
 */
using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    public class SecureMessage : AbstractMessage
    {
        [JsonProperty("secret_key")]
        public string SecretKey { get; set; }

        public SecureMessage() : base()
        {

        }
        
    }
}
