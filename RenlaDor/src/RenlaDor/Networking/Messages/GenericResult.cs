/*
 * Holds an RPC reply, which is either a "result" of type ResponseType or an "error" object with a
 * code and message. WsHTTPResponse.isValid counts a reply with a non-null error as invalid.
 */
using Newtonsoft.Json;

namespace RenlaDor.Networking.Messages
{
    public class GenericResult<ResponseType> : RPCMessage
    {
        [JsonProperty("result")]
        protected ResponseType result;

        [JsonProperty("error")]
        protected JSONError jsonError;

        public ResponseType getResult()
        {
            return result;
        }

        public JSONError getJsonError()
        {
            return jsonError;
        }

        /// <summary>
        /// Mock an error for testing purposes
        /// </summary>
        public void mockError()
        {
            // Sets code 1 and a fixed message, so a reply looks failed without any server
            // involved.
            jsonError = new JSONError();
            jsonError.code = 1;
            jsonError.message = "session expired mock";
        }
    }

    public class JSONError
    {
        [JsonProperty("message")] public string message;
        [JsonProperty("code")] public long code;

        public JSONError()
        {
        }

        public JSONError(long code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
