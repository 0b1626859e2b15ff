/*
 * Message carrying a device UUID and a port as device_uuid and port, on top of the inherited auth
 * token and secret key.
 */
using Newtonsoft.Json;

namespace DalmeTor.Messages
{
    public class AssociatePortMessage:AuthMessage
    {

        

        public static string getTypeName()
        {
            return "<AssociatePortMessage>";
        }

        [JsonProperty("device_uuid")]
        public string UUID { get; set; }

        [JsonProperty("port")]
        public string Port {get; set; }

        public AssociatePortMessage() : base()
        {

        }

    }
}
