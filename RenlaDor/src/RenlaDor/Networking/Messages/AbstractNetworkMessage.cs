/*
 * Converts messages to and from JSON with Newtonsoft.Json. All three methods use one shared
 * settings object, which leaves null-valued members out of the output.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace RenlaDor.Networking.Messages
{
    public class AbstractNetworkMessage
    {
        private static JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Serializes the object's runtime type, so the fields of the derived message are written
        /// too.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, _jsonSettings);
        }

        public static string Serialize(object toSerialize)
        {
            return JsonConvert.SerializeObject(toSerialize, _jsonSettings);
        }

        public static T FromJsonString<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString, _jsonSettings);
        }
    }
}
