/*
 * Response carrying a token and an error string from JSON. isValid is true exactly when the error
 * field was absent or null.
 */
using RenlaDor.Networking.Messages;
using Newtonsoft.Json;

namespace ShellCore.RenlaDor.Networking.RESTMessages
{
    public class RESTVerifyTokenResponse : AbstractNetworkMessage
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("error")]
        public string Error  { get; set; }

        public bool isValid()
        {
            return (Error == null);
        }

        public RESTVerifyTokenResponse() : base()
        {
            
        }
    }
}
