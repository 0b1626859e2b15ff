/*
 * Adds an auth_token JSON field to the secret-key message, so subclasses serialize both
 * credentials together.
 */
using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    public class AuthMessage : SecureMessage
    {

        public static string getTypeName()
        {
            return "<AuthMessage>";
        }

        [JsonProperty("auth_token")]
        public string AuthToken { get; set; }

        public AuthMessage() : base()
        {

        }

    }
}
