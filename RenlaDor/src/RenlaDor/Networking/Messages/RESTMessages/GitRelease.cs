/*
 * Maps three fields of a release JSON object: its name and the download URLs of its zip and tar
 * archives.
 */
using RenlaDor.Networking.Messages;
using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages.RESTMessages
{
    public class GitRelease : AbstractNetworkMessage
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("zipball_url")]
        public string ZipballUrl { get; set; }

        [JsonProperty("tarball_url")]
        public string TarballUrl { get; set; }
    }
}
