/*
 * Maps the user_id field of a JSON profile object to a long that can only be read.
 */
using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages
{
    public class Profile : AbstractNetworkMessage
    {
        [JsonProperty("user_id")]
        private long userId;

        public long getUserId()
        {
            return userId;
        }
    }
}
