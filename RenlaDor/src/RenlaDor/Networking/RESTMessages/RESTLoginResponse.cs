/*
 * Holds the JSON reply of the login endpoint: the session token under "token" and a second-factor
 * token under "2fa".
 */
using ShellCore.RenlaDor.Networking.RESTMessages;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.Messages.RESTMessages;
using Newtonsoft.Json;

namespace RenlaDor.Networking.RESTMessages
{
    public class RESTLoginResponse : AbstractNetworkMessage
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("2fa")]
        public string AuthyToken { get; set; }
    }
}
