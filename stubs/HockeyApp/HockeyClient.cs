// Stand-in for the HockeyApp crash-reporting client, which is not served here: only the members
// the desktop app calls. There is no crash-reporting server, so nothing is collected or sent.
using System;
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        private static HockeyClient _current = new HockeyClient();

        public static HockeyClient Current
        {
            get { return _current; }
        }

        public HockeyClient Configure(string appId)
        {
            return this;
        }

        public HockeyClient SetExceptionDescriptionLoader(Func<Exception, string> descriptionLoader)
        {
            return this;
        }

        /// <summary>
        /// No crash reports are stored, so none are sent; the result is always false.
        /// </summary>
        public Task<bool> SendCrashesAsync(bool sendWithoutAsking)
        {
            return Task.FromResult(false);
        }
    }
}
