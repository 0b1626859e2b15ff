/*
 * Holds the outcome of a REST call: the deserialized body, the request that produced it, and any
 * error.
 */
using System.Net.Http;

namespace RenlaDor.Networking.Messages
{
    public class RESTHTTPResponse<T>
    {
        private T expectedResponse;
        public HttpRequestMessage WebRequest;
        private WsHTTPError error;

        /// <summary>
        /// Checks only the error. A call that succeeds with an empty body is ok but not valid.
        /// </summary>
        public bool ok()
        {
            return error == null;
        }

        /// <summary>
        /// Needs both no error and a non-null body.
        /// </summary>
        public bool isValid()
        {
            return error == null && expectedResponse != null;
        }

        public T getExpectedResponse()
        {
            return expectedResponse;
        }

        public void setExpectedResponse(T expectedResponse)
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
