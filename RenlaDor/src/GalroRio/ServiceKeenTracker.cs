/*
 * Builds one analytics event that summarizes an editing session and passes it to the inherited
 * TrackRawEvent. The event holds the counts of created, edited and deleted forwards, an optional
 * user, and the elapsed session time. Callers reach the tracker only through Instance, because the
 * constructor is private.
 */
using System;
using System.Collections.Generic;

using RenlaDor.Utils;

namespace GalroRio
{
    public class ServiceKeenTracker : KeenTracker
    {
        // Service-specific
        private const string SESSION_EVENT = "PortholeServiceEvent";

        private const string KEY_CREATED = "forwards_created";
        private const string KEY_DELETED = "forwards_deleted";
        private const string KEY_USERNAME = "user_email";
        private const string KEY_EDITED = "forwards_edited";
        private const string KEY_SESSION_TIME = "session_time";

        private static ServiceKeenTracker _instance;

        public static ServiceKeenTracker Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (_instance == null) _instance = new ServiceKeenTracker();
                return _instance;
            }
        }

        private bool initialized = false;

        private ServiceKeenTracker()
        {
        }

        public void sendEdits(int created, int edited, int deleted, DateTime started, string username)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            // Counts of zero or below are left out of the event rather than sent as zero.
            if (created > 0 )
            {
                eventData.Add(KEY_CREATED, created);
            }
            if (edited > 0)
            {
                eventData.Add(KEY_EDITED, edited);
            }
            if (deleted > 0)
            {
                eventData.Add(KEY_DELETED, deleted);
            }

            // A null, empty or blank username is omitted.
            if (!String.IsNullOrWhiteSpace(username))
            { eventData.Add(KEY_USERNAME, username); }

            // Elapsed time is in milliseconds. For example, a session started 90 seconds ago gives
            // 90000.
            Int64 elapsed = DateUtils.DateTimeToMillis(DateTime.Now) - DateUtils.DateTimeToMillis(started);
            eventData.Add(KEY_SESSION_TIME, elapsed);

            TrackRawEvent(SESSION_EVENT, eventData, false);
        }
    }
}
