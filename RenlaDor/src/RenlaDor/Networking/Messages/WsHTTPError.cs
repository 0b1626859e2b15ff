/*
 * Carries an HTTP-level failure as a numeric code and a message. WsHTTPResponse treats code 304 as
 * not-modified.
 */
namespace RenlaDor.Networking.Messages
{
    public class WsHTTPError
    {
        private int code;
        private string message;

        public WsHTTPError(int code, string message)
        {
            this.code = code;
            this.message = message;
        }

        public int getCode()
        {
            return code;
        }

        public string getMessage()
        {
            return message;
        }

        public void setCode(int code)
        {
            this.code = code;
        }

        public void setMessage(string msg)
        {
            message = msg;
        }
    }
}
