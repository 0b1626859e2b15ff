using System.Collections.Generic;

using RenlaDor.Utils;

namespace ShellCore.RenlaDor.Utils
{
    public class ShellKeenTracker : KeenTracker
    {
        private static ShellKeenTracker _instance;

        public static ShellKeenTracker Instance
        {
            get
            {
                // Created on first access; every caller then shares this one tracker.
                if (_instance == null) _instance = new ShellKeenTracker();
                return _instance;
            }
        }

        private ShellKeenTracker()
        {
        }

        /// <summary>
        /// Records a page view as a clickstream event carrying the page name and, when someone is
        /// signed in, the username.
        /// </summary>
        public static void trackKeenPage(string pageName)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add(KEY_EVENT_TYPE, EVENT_TYPE_PAGEVIEW);
            eventData.Add(KEY_PAGE, pageName);
            fillKeenDictWithStandardData(eventData);

            Instance.TrackRawEvent(EVENT_CLICKSTREAM, eventData, false);
        }
    }
}
