/*
 * Base for HTTP services that builds request URLs from a TargetService and a domain, attaches an
 * auth token, sends through a shared HttpClient and turns responses into typed results or errors.
 * Subclasses supply the target, a hook that edits each request before its body is set, and a
 * keep-alive policy. In CallAsREST the URL, auth header, hook and body are set up in that order,
 * then the request is sent and the reply is parsed as T on success or flattened from a
 * field-to-messages error body into one message; a 401 also fires OnSessionExpired. Separate
 * helpers fetch raw text from any URL and look up a required app version per OS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RenlaDor.Networking;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Storage;
using DalmeTor.Messages;
using Newtonsoft.Json.Linq;

namespace RenlaDor
{
    public abstract class AbstractService
    {
        /// <summary>
        /// getVersionRequirement reads this as a JSON object keyed by OS name, each value mapping
        /// app names to version strings.
        /// </summary>
        private const string VERSION_URL = "https://telrato.telrato.com/static/files/app_versions.json";

        /// <summary>
        /// TELRATO_API_URL, when set, stands for every host the code names: the REST base, the
        /// device URLs, the routing service and the availability probe.
        /// </summary>
        public static readonly string API_URL_SETTING = Environment.GetEnvironmentVariable("TELRATO_API_URL");

        /// <summary>
        /// Called with no arguments whenever CallAsREST gets 401 Unauthorized, after the error
        /// message has been built.
        /// </summary>
        public Action OnSessionExpired;
        /// <summary>
        /// Shared by every CallAsREST call except those with wantRootAnswer, and the only client
        /// AbortAllRequests cancels.
        /// </summary>
        private HttpClient client;
        protected static string _userAgent = "";
        protected static readonly String API_SCHEME = "https";
        protected static readonly String API_DOMAIN = "telrato.com";
        protected static readonly String HEADER_CACHE_TOKEN = "cache-token";
        protected static readonly String HEADER_AUTH = "Authorization";
        public const string APP_HYDIP = "hydip";
        public const string APP_HYDIP_DM = "hydip-dm";
        public const string APP_TELRATO = "telrato";

        public const string OS_WP = "windows-mobile";
        public const string OS_WINDOWS = "windows-desktop";

        public class TargetService
        {
            private string service;
            private string path;

            public TargetService(string service, string path)
            {
                this.service = service;
                this.path = path;
            }

            public static readonly TargetService DEV = new TargetService("api.dev", "app");
            public static readonly TargetService SHELL_DEV = new TargetService("dev", "jsonrpc");
            public static readonly TargetService SHELL = new TargetService("www", "jsonrpc/v2");
            public static readonly TargetService GENERAL = new TargetService(null, "jsonrpc");
            public static readonly TargetService GENERAL_DEV = new TargetService("dev", "jsonrpc");
            public static readonly TargetService HYDIP = new TargetService("api", null);
            public static readonly TargetService REST_SHELL = new TargetService("apps", null);
            public static readonly TargetService REST_SHELL_DEV = new TargetService("apps", null);

            public string getService()
            {
                return service;
            }

            public string getPath()
            {
                return path;
            }
        }

        /// <summary>
        /// The request methods by name, PATCH included, which System.Net.Http.HttpMethod lacks here.
        /// </summary>
        protected class HttpMethod : System.Net.Http.HttpMethod
        {
            public HttpMethod(string method) : base(method) { }

            /// <summary>
            /// Each getter builds a new instance on every read; new hides the base static property
            /// of the same name.
            /// </summary>
            public static new System.Net.Http.HttpMethod Head { get { return new HttpMethod("HEAD"); } }
            public static new System.Net.Http.HttpMethod Post { get { return new HttpMethod("POST"); } }
            public static new System.Net.Http.HttpMethod Put { get { return new HttpMethod("PUT"); } }
            public static new System.Net.Http.HttpMethod Get { get { return new HttpMethod("GET"); } }
            public static new System.Net.Http.HttpMethod Delete { get { return new HttpMethod("DELETE"); } }
            public static new System.Net.Http.HttpMethod Trace { get { return new HttpMethod("TRACE"); } }
            public static new System.Net.Http.HttpMethod Options { get { return new HttpMethod("OPTIONS"); } }
            public static System.Net.Http.HttpMethod Connect { get { return new HttpMethod("CONNECT"); } }
            public static System.Net.Http.HttpMethod Patch { get { return new HttpMethod("PATCH"); } }
        }
        protected abstract TargetService GetTargetService();
        /// <summary>
        /// Runs on every CallAsREST request after the Authorization header is added and before any
        /// body is attached.
        /// </summary>
        protected abstract void processRequestBuilderBeforeDispatch(HttpRequestMessage request);
        protected abstract Task<WsHTTPResponse<T>> performSessionKeepAlivePolicyAction<T>(GenericMessage message, WsHTTPResponse<T> result);

        List<HttpWebRequest> requests = new List<HttpWebRequest>();

        public AbstractService()
        {
            // One client per service instance, kept for the instance's lifetime.
            client = createNewClient();
        }

        protected HttpClient createNewClient()
        {
            // ServicePointManager holds a process-wide setting, so this line changes it for the
            // whole process each time a client is created, not only for this client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // reset the scheme, since it gets overridden with SSL3 for some reason
            var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("User-Agent", "Telrato Windows App");

            return client;
        }

        public string getImageUrl()
        {
            return string.Format("{0}://{1}.{2}", API_SCHEME, "api", getApiDomain());
        }

        protected String resolveRESTUrl(TargetService target, string customApiDomain)
        {
            string url = null;
            if (!string.IsNullOrWhiteSpace(API_URL_SETTING))
                return API_URL_SETTING.TrimEnd('/') + "/";
            url = string.Format("{0}://{1}{2}/", API_SCHEME, (!string.IsNullOrEmpty(target.getService()) ? target.getService() + "." : ""), 
                (string.IsNullOrWhiteSpace(customApiDomain) ? getApiDomain() : customApiDomain));

            if (target.getPath() != null)
            {
                url = string.Format("{0}{1}/", url, target.getPath());
            }

            return url;
        }

		/// <summary>
		/// Overridable domain used by both getImageUrl and resolveRESTUrl.
		/// </summary>
		public virtual string getApiDomain()
		{
			return API_DOMAIN;
		}

        public void AbortAllRequests()
        {
            // Clients made for wantRootAnswer calls are separate objects and are not cancelled
            // here.
            client.CancelPendingRequests();
        }

        /// <summary>
        /// Returns the string stored under appName inside the os object, or null when the download
        /// is empty, the os key is missing, the app key is missing, or any step throws. For
        /// example, with os OS_WINDOWS and appName APP_TELRATO, the body
        /// {"windows-desktop":{"telrato":"…"}} yields the telrato string.
        /// </summary>
        public async Task<string> getVersionRequirement(string appName, string os)
        {
            string version = null;

            try
            {
                // A network failure inside getStringContentForUrl propagates to here and is caught
                // below, so it also ends in null.
                var versionData = await getStringContentForUrl(VERSION_URL);
                if (string.IsNullOrWhiteSpace(versionData))
                    return null;

                // Json.NET turns nested objects inside a Dictionary<string, object> into JObject,
                // which is what makes the cast below work.
                var versionDict = AbstractNetworkMessage.FromJsonString<Dictionary<string, object>>(versionData);
                if (versionDict == null || !versionDict.ContainsKey(os))
                    return null;

                var osObject = (JObject)versionDict[os];
                var osDict = osObject.ToObject<Dictionary<string, string>>();
                if (osDict == null)
                    return null;

                if (osDict.ContainsKey(appName))
                    version = osDict[appName];

            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }

            return version;
        }

        /// <summary>
        /// Returns null on a non-success status; a failure in GetAsync itself is outside the try
        /// and propagates. The client and the response are disposed on return.
        /// </summary>
        public async Task<string> getStringContentForUrl(string url)
        {
            string content = null;

            // A separate client per call, so the shared client's Accept and User-Agent headers are
            // not sent here.
            using var httpClient = new HttpClient();
            using var response = await httpClient.GetAsync(url);
            try
            {
                // Throw if not success
                response.EnsureSuccessStatusCode();
                content = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return content;
        }

        public static void setUserAgent(string agent)
        {
            _userAgent = agent;
        }

        public static string getUserAgent()
        {
            return _userAgent;
        }

        /// <summary>
        /// path is appended to the base URL and targetUrl takes the place of that base.
        /// errorReturnKeys picks which error fields are reported, wantRootAnswer sends through a
        /// fresh client that is disposed afterwards, and a non-empty customAuthToken takes
        /// precedence over the stored token. Send failures come back as an error result instead of
        /// an exception.
        /// </summary>
        protected async Task<RESTHTTPResponse<T>> CallAsREST<T>(GenericRESTMessage message, string path = null, System.Net.Http.HttpMethod httpMethod = null,
                                                                           string targetUrl = null,
                                                                           List<string> errorReturnKeys = null,
                                                                           bool wantRootAnswer = false, string customAuthToken = null)
        {
            var target = GetTargetService();

            RESTHTTPResponse<T> result = new RESTHTTPResponse<T>();

            // prepare the url
            string url = string.IsNullOrWhiteSpace(targetUrl) ? resolveRESTUrl(target, null) : 
                targetUrl;

            if (!string.IsNullOrWhiteSpace(path))
            {
                url += path;
            }

            // set up new request
            HttpRequestMessage newRequest = new HttpRequestMessage(httpMethod, url);
            // Exposed on the result so callers can inspect the request even when sending fails.
            result.WebRequest = newRequest;

            string authToken = null;
            if (!String.IsNullOrEmpty(customAuthToken))
            {
                authToken = customAuthToken;
            }
            else
            {
                // Falls back to the stored settings token; with neither token, no Authorization
                // header is sent.
                var settings = SecureStorage.getSettingsContent();
                if (settings != null && settings.AuthToken != null)
                {
                    authToken = settings.AuthToken;
                }
            }

            if (authToken != null)
            {
                // The header is added when there is no message or when the message does not set
                // SkipAuth; the value has the form Token followed by a space and the token.
                if (message == null || (message != null && !message.SkipAuth))
                {
                    newRequest.Headers.Add(HEADER_AUTH, "Token " + authToken);
                }
            }

            // Runs after the auth header is set, so the subclass sees it and can change it, and
            // before the body exists.
            processRequestBuilderBeforeDispatch(newRequest);

            if (message != null)
            {
                // A GET never carries a body. HttpMethod equality compares method names, so
                // instances from the nested HttpMethod class match as well. Every other method,
                // DELETE included, sends message.getParams() as UTF-8 JSON.
                if (!System.Net.Http.HttpMethod.Get.Equals(httpMethod))
                {
                    string postData = AbstractNetworkMessage.Serialize(message.getParams());
                    newRequest.Content = new StringContent(postData, Encoding.UTF8, "application/json");
                }
            }

            // A fresh client cannot be cancelled by AbortAllRequests; it is disposed on both the
            // failure path and the normal path.
            var currentClient = wantRootAnswer ? createNewClient() : client;
            HttpResponseMessage respMessage;
            try
            {
                respMessage = await currentClient.SendAsync(newRequest);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                if (wantRootAnswer)
                    currentClient.Dispose();
                // Handle Web Request Exception
                result.setError(new WsHTTPError(500, "Unknown error"));
                return result;
            }

            // Read response string from server
            string responseJson = await respMessage.Content.ReadAsStringAsync();
            // Checked after the body is read and before the status: when IsOnline is false, even a
            // successful reply is reported as error 0.
            if (!AvailabilityProvider.Instance.IsOnline)
            {
                result.setError(new WsHTTPError(0, "No network connection. Please make sure you have internet access"));
            }
            else if (respMessage.IsSuccessStatusCode)
            {
                T expected = AbstractNetworkMessage.FromJsonString<T>(responseJson);
                result.setExpectedResponse(expected);
            }
            else
            {
                // The status code and reason phrase are the error until a parsed error body
                // replaces the message below.
                result.setError(new WsHTTPError((int)respMessage.StatusCode, respMessage.ReasonPhrase.ToString()));

                // check if the response is in json and has error message
                if (!String.IsNullOrEmpty(responseJson) && !result.ok())
                {
                    Dictionary<string, List<string>> errors = null;
                    try
                    {
                        // if the error is a list; otherwise its fields hold single values
                        object errorBody;
                        try
                        {
                            // The list shape comes first, e.g. {"email":["Taken."]}. A body such
                            // as {"detail":"Invalid token."} fails that and is read again as plain
                            // fields.
                            errorBody = AbstractNetworkMessage.FromJsonString<Dictionary<string, List<string>>>(responseJson);
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                            errorBody = AbstractNetworkMessage.FromJsonString<Dictionary<string, object>>(responseJson);
                        }

                        if (errorBody is Dictionary<string, List<string>>)
                        {
                            errors = (Dictionary<string, List<string>>)errorBody;
                        }
                        else if (errorBody is Dictionary<string, object>)
                        {
                            var simpleDict = errorBody as Dictionary<string, object>;
                            errors = new Dictionary<string, List<string>>();
                            // Each single value becomes a one-item list, so both shapes are joined
                            // the same way below.
                            foreach (string key in simpleDict.Keys)
                            {
                                errors.Add(key, new List<string>() { (string)simpleDict[key] });
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e);
                    }

                    if (errors != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        // With errorReturnKeys only those fields are reported, in list order;
                        // otherwise every field is, joined by CRLF.
                        if (errorReturnKeys != null)
                        {
                            // Keys absent from the body are skipped. For example, keys
                            // ["password","email"] with body {"email":["Taken."],"password":["Too
                            // short."]} give Too short., CRLF, Taken.
                            foreach (string field in errorReturnKeys)
                            {
                                if (errors.ContainsKey(field))
                                {
                                    var error = errors[field];
                                    foreach (string line in error)
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append("\r\n");
                                        }
                                        sb.Append(line);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Fields come out in the dictionary's enumeration order.
                            foreach (List<string> error in errors.Values)
                            {
                                foreach (string line in error)
                                {
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("\r\n");
                                    }
                                    sb.Append(line);
                                }
                            }
                        }

                        // When errors exists but yields no lines, for example when none of the
                        // errorReturnKeys are present, the reason phrase is still replaced by an
                        // empty message.
                        result.getError().setMessage(sb.ToString());
                    }
                    // If the body is not that error shape, the HTTP status and reason phrase stay
                    // the error.

                }

                // This check does not depend on whether the body parsed, and the caller still
                // receives the 401 result.
                if (respMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (OnSessionExpired != null)
                        OnSessionExpired();
                }
            }

            if (wantRootAnswer)
                currentClient.Dispose();

            return result;
        }

        /// <summary>
        /// Two lowercase hex digits per byte, e.g. {0x0A, 0xFF} gives 0aff; an empty array gives an
        /// empty string.
        /// </summary>
        public static string HexStringFromBytes(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                var hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }


    }
}
