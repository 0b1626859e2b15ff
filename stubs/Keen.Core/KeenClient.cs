// Stand-in for the Keen IO analytics client (Keen.Core), which no registry here serves: only the
// members the project calls. Events are collected in memory with the global properties; there is
// no analytics service to deliver them to, so a send empties the cache.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Keen.Core
{
    public class ProjectSettingsProvider
    {
        public string ProjectId { get; }
        public string WriteKey { get; }

        public ProjectSettingsProvider(string projectId, string masterKey, string writeKey, string readKey, string keenUrl)
        {
            ProjectId = projectId;
            WriteKey = writeKey;
        }
    }

    public class KeenClient
    {
        private readonly Dictionary<string, object> globalProperties = new Dictionary<string, object>();
        private readonly List<KeyValuePair<string, Dictionary<string, object>>> cache = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public KeenClient(ProjectSettingsProvider settings)
        {
        }

        public void AddGlobalProperty(string property, object value)
        {
            lock (cache) globalProperties[property] = value;
        }

        public void AddEvent(string collection, object eventInfo, object addOns = null)
        {
            var properties = new Dictionary<string, object>();
            lock (cache)
            {
                foreach (var pair in globalProperties) properties[pair.Key] = pair.Value;
                if (eventInfo is IDictionary<string, object> values)
                    foreach (var pair in values) properties[pair.Key] = pair.Value;
                cache.Add(new KeyValuePair<string, Dictionary<string, object>>(collection, properties));
            }
        }

        public Task SendCachedEventsAsync()
        {
            lock (cache) cache.Clear();
            return Task.CompletedTask;
        }
    }
}
