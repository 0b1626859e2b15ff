using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    /// <summary>
    /// AbstractMessage
    /// This is the base class for all messages going over the air between the core
    /// and the router.
    /// </summary>
    public class AbstractMessage
    {
        /// <summary>
        /// Null properties are left out of the JSON, both when writing and when reading.
        /// </summary>
        private static JsonSerializerSettings _jsonSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public AbstractMessage()
        {
            
        }

        /// <summary>
        /// Each subclass hides this static with its own name; calls resolve by the declared type,
        /// not the runtime type.
        /// </summary>
        public static string getTypeName()
        {
            return "<AbstractMessage>";
        }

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
