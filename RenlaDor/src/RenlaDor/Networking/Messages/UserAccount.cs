/*
 * Maps an account JSON object: session and auth tokens, a nested Profile, developer and mute
 * flags, and company and database references that may be absent. The fields are private and have
 * only getters, so their values come from deserialization.
 */
using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages
{
    public class UserAccount : AbstractNetworkMessage
    {
        [JsonProperty("profile")] private Profile profile;

        [JsonProperty("session_key")] private string sessionKey;

        [JsonProperty("auth")] private string authToken;

        [JsonProperty("is_developer")] private bool isDeveloper;

        [JsonProperty("mute_all")] private bool muteAll;

        /// <summary>
        /// Nullable, so a missing company_id reads as null rather than 0. database_id works the
        /// same way.
        /// </summary>
        [JsonProperty("company_id")] private long? companyId;

        [JsonProperty("company_name")] private string companyName;

        [JsonProperty("database_id")] private long? databaseId;

        [JsonProperty("database_name")] private string databaseName;

        public long? getCompanyId()
        {
            return companyId;
        }

        public long? getDatabaseId()
        {
            return databaseId;
        }

        public string getCompanyName()
        {
            return companyName;
        }

        public string getDatabaseName()
        {
            return databaseName;
        }

        public Profile getProfile()
        {
            return profile;
        }

        public string getSessionKey()
        {
            return sessionKey;
        }

        public string getAuthToken()
        {
            return authToken;
        }

        public bool getIsDeveloper()
        {
            return isDeveloper;
        }

        /// <summary>
        /// Returns null when the JSON had no profile. Otherwise it returns the profile's user_id,
        /// which is 0 if that field was missing.
        /// </summary>
        public long? getUserId()
        {
            return profile != null ? profile.getUserId() : (long?) null;
        }

        public bool getMuteAll()
        {
            return muteAll;
        }
    }
}
