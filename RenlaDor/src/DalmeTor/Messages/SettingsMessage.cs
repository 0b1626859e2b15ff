/*
 * Holds settings state as JSON: auth token, device-port associations, user, forward counters,
 * session start, tracking and upgrade fields, and a login-status change code. The constructor
 * starts Associations as an empty list. Wipe clears only the token, the associations and the user,
 * and leaves the counters and the other fields as they are.
 */
using System;
using System.Collections.Generic;
using RenlaDor.Networking.RESTMessages;
using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    public class SettingsMessage : AbstractMessage
    {
        public const int PORTHOLE_SIGNED_IN = 1;
        public const int PORTHOLE_SIGNED_OUT = 2;
        public const int PORTHOLE_TOKEN_CHANGE = 3;

        /// <summary>
        /// The same values under the names the handlers use.
        /// </summary>
        public enum AppChangedState
        {
            USER_CHANGED = PORTHOLE_SIGNED_IN,
            NO_USER = PORTHOLE_SIGNED_OUT,
            TOKEN_CHANGED = PORTHOLE_TOKEN_CHANGE
        }

        [JsonProperty("auth_token")]
        public string AuthToken { get; set; }

        [JsonProperty("associations")]
        public List<DevicePortAssociation> Associations { get; set; }

        [JsonProperty("user")] 
        public RESTShellUser User { get; set; }

        [JsonProperty("forwards_created")]
        public int ForwardsCreated { get; set; }

        [JsonProperty("forwards_removed")]
        public int ForwardsRemoved { get; set; }

        [JsonProperty("forwards_changed")]
        public int ForwardsChanged { get; set; }

        /// <summary>
        /// DateTime is not nullable, so with no value this stays DateTime.MinValue and is still
        /// written, because the shared settings skip only nulls.
        /// </summary>
        [JsonProperty("session_started")] 
        public DateTime SessionStarted { get; set; }

        [JsonProperty("installation_to_track")]
        public string InstallationToTrack { get; set; }

        /// <summary>
        /// Holds one of the PORTHOLE_* codes, or 0 when unset, since no constant uses 0.
        /// </summary>
        [JsonProperty("porthole_app_login_status_changed")]
        public int PortholeAppChanged { get; set; }

        [JsonProperty("version_to_upgrade")]
        public string VersionToUpgrade { get; set; }

        public SettingsMessage() : base()
        {
            Associations = new List<DevicePortAssociation>();
        }

        public void Wipe()
        {
            AuthToken = null;
            // A fresh empty list rather than null, which keeps Associations non-null after both
            // construction and Wipe.
            Associations = new List<DevicePortAssociation>();
            User = null;
        }
    }
}
