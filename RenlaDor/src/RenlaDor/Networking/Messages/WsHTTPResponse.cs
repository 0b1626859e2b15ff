/*
 * Holds the outcome of an RPC call over HTTP: the parsed GenericResult, the request, and any HTTP
 * error.
 */
using System.Net.Http;

namespace RenlaDor.Networking.Messages
{
    public class WsHTTPResponse<T>
    {
        private GenericResult<T> expectedResponse;
        public HttpRequestMessage WebRequest;
        private WsHTTPError error;

        public bool ok()
        {
            return error == null;
        }

        /// <summary>
        /// A 304 is stored as an error, so ok is false for it. Check this before treating a false
        /// ok as a failure.
        /// </summary>
        public bool notModified()
        {
            return error != null && error.getCode() == 304;
        }

        /// <summary>
        /// Valid means no HTTP error, a parsed reply, and no JSON-RPC error inside that reply.
        /// </summary>
        public bool isValid()
        {
            return error == null && expectedResponse != null && expectedResponse.getJsonError() == null;
        }

        public GenericResult<T> getExpectedResponse()
        {
            return expectedResponse;
        }

        public void setExpectedResponse(GenericResult<T> expectedResponse)
        {
            this.expectedResponse = expectedResponse;
        }

        public WsHTTPError getError()
        {
            return error;
        }

        public void setError(WsHTTPError error)
        {
            this.error = error;
        }
    }
}
