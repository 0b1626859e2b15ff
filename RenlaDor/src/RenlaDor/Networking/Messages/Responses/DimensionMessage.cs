using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages.Responses
{
    /// <summary>
    ///     Message for sending dimensions from client to shell
    /// </summary>
    public class DimensionMessage : AbstractNetworkMessage
    {
        /// <summary>
        /// Size is sent as [rows, cols] in that order.
        /// </summary>
        public DimensionMessage(int rows, int cols)
        {
            Size = new[] {rows, cols};
        }

        [JsonProperty("size")]
        public int[] Size { get; private set; }

        /// <summary>
        /// Type tag the receiver uses to recognise a resize message.
        /// </summary>
        [JsonProperty("type")] public string Type = "window_resize";
    }
}
