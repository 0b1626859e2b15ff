/*
 * Wraps the backend's REST endpoints for signup, login, profile, device listing and remote device
 * services. Each method fills a GenericRESTMessage with parameters, chooses an HTTP verb and
 * either a relative path or a full caller-supplied URL, and hands it to the inherited CallAsREST.
 * Calls that must work before login set SkipAuth. The version string is computed once at
 * construction and added as the User-Agent header before dispatch. Connect is the only method here
 * that changes local state, storing the returned token in secure settings when the reply is valid.
 */
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.Messages.RESTMessages;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.Networking.Websocket;
using RenlaDor.Storage;
using DalmeTor.Messages;
using Newtonsoft.Json;
using ShellCore.RenlaDor.Networking.RESTMessages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace RenlaDor.Networking
{
    public class ShellRESTService : AbstractService
    {
        public const string HEADER_X_USER = "X-Telrato-User";
        public const string HEADER_USER_AGENT = "User-Agent";

        private static ShellRESTService _instance = null;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance on later
        /// calls.
        /// </summary>
        public static ShellRESTService Instance()
        {
            if (_instance == null)
                _instance = new ShellRESTService();
            return _instance;
        }

        public ShellRESTService() {
            // Computed once so each request reuses the same header value instead of reading the
            // assembly again.
            _userAgent = getUserAgent();
        }


        /// <summary>
        /// Returns the executing assembly's four-part version string, or "N/A" if reading it
        /// throws; only this version, with no product name, becomes the User-Agent value.
        /// </summary>
        private string getUserAgent() {
                string version = null;
                try
                {
                    version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {
                    version = "N/A";
                }
                return version;
        }

        /// <summary>
        /// Tells the base class this service targets REST_SHELL, which getRESTUrl also passes when
        /// resolving its base URL.
        /// </summary>
        protected override TargetService GetTargetService()
        {
            return TargetService.REST_SHELL;
        }

        /// <summary>
        /// The REST base that the device URLs and the routing service start from.
        /// </summary>
        public string getRESTUrl()
        {
            return resolveRESTUrl(GetTargetService(), null);
        }

        public override string getApiDomain() {
            return "telrato.com";
        }

        protected override Task<WsHTTPResponse<T>> performSessionKeepAlivePolicyAction<T>(GenericMessage message, WsHTTPResponse<T> result)
        {
            // Nothing to do in this instance is already handled.
            return null;
        }

        protected override void processRequestBuilderBeforeDispatch(HttpRequestMessage request)
        {
            try {
                // Headers.Add validates the value and throws on a format it rejects; the exception
                // is only written to debug output, so the request still goes out, just without
                // this header.
                request.Headers.Add(HEADER_USER_AGENT, _userAgent);
            } catch (Exception e) {
                Debug.WriteLine(e);
            }
        }

        /// <summary>
        /// Registers an account by POSTing to register/ without auth; a null or empty email is left
        /// out of the body rather than sent empty, and the reply is parsed as a login response.
        /// </summary>
        public async Task<RESTHTTPResponse<RESTLoginResponse>> signup(string email)
        {
            GenericRESTMessage message = new GenericRESTMessage();
            message.SkipAuth = true;

            if (!String.IsNullOrEmpty(email))
            {
                message.addParam("email", email);
            }

            RESTHTTPResponse<RESTLoginResponse> result = await this.CallAsREST<RESTLoginResponse>(message, "register/", HttpMethod.Post);

            return result;
        }

        /// <summary>
        /// Authenticates with email and password against auth/ without auth; when isEmailCheck is
        /// true, "email" is passed as the errorReturnKeys list, otherwise null is passed.
        /// </summary>
        public async Task<RESTHTTPResponse<RESTLoginResponse>> Connect(string login, string password, bool isEmailCheck)
        {

            GenericRESTMessage message = new GenericRESTMessage();
            message.SkipAuth = true;
            message.addParam("email", login);
            message.addParam("password", password);

            RESTHTTPResponse<RESTLoginResponse> result = await this.CallAsREST<RESTLoginResponse>(message, "auth/", HttpMethod.Post, errorReturnKeys: isEmailCheck ? new List<string> { "email" } : null);

            // Only a valid reply touches storage: the whole settings object is read, its AuthToken
            // replaced and the object committed back, so the other stored fields are written back
            // unchanged.
            if(result.isValid()) {
                RESTLoginResponse loginResult = result.getExpectedResponse();

                SettingsMessage settings = SecureStorage.getSettingsContent();
                settings.AuthToken = loginResult.Token;
                SecureStorage.commitSettings(settings);
            }

            return result;
        }

        /// <summary>
        /// Requests a password reset for the email without auth; an empty email is omitted, and the
        /// reply is typed as plain object because no field of it is read here.
        /// </summary>
        public async Task<RESTHTTPResponse<object>> resetPassword(string email) {
            
            GenericRESTMessage message = new GenericRESTMessage();
            message.SkipAuth = true;

            if (!String.IsNullOrEmpty(email))
            {
                message.addParam("email", email);
            }

            RESTHTTPResponse<object> result = await this.CallAsREST<object>(message, "reset-password/", HttpMethod.Post);

            return result;

        }




        /// <summary>
        /// GETs device state from a full URL supplied by the caller, with no message body and no
        /// relative path.
        /// </summary>
        public async Task<RESTHTTPResponse<RESTShellDevice>> getWormholeEnabled(string url) {
            
            RESTHTTPResponse<RESTShellDevice> result = await this.CallAsREST<RESTShellDevice>(null, null, HttpMethod.Get, targetUrl: url);

            return result;
        }

        public async Task<RESTHTTPResponse<RESTShellDevice>> setWormholeEnabled(string url, bool enabled) {

            GenericRESTMessage message = new GenericRESTMessage();
            // The PATCH body carries only this one field.
            message.addParam("wormhole_enabled", enabled);

            RESTHTTPResponse<RESTShellDevice> result = await this.CallAsREST<RESTShellDevice>(message, null, new HttpMethod("PATCH"), targetUrl: url);

            return result;
        }

        public async Task<RESTHTTPResponse<List<RESTShellDevice>>> getDevices() {
            
            // Lists devices as RESTShellDevice entries from devices/, sending no body.
            RESTHTTPResponse<List<RESTShellDevice>> result = await this.CallAsREST<List<RESTShellDevice>>(null, "devices/", HttpMethod.Get);

            return result;
        }

        public async Task<RESTHTTPResponse<RESTShellUser>> getProfile(string customAuthToken = null)
        {
            
            // customAuthToken is forwarded as is; when the caller omits it, null is passed
            // through.
            RESTHTTPResponse<RESTShellUser> result = await this.CallAsREST<RESTShellUser>(null, "profile/", HttpMethod.Get, customAuthToken: customAuthToken);

            return result;
        }

        public async Task<RESTHTTPResponse<RESTShellUser>> setProfile(RESTShellUser user)
        {
            
            GenericRESTMessage message = new GenericRESTMessage();
            // Turns the whole user object into request parameters, which are then sent with PUT to
            // profile/.
            message.setMessageAsParams(user);

            RESTHTTPResponse<RESTShellUser> result = await this.CallAsREST<RESTShellUser>(message, "profile/", HttpMethod.Put);

            return result;
        }

        /// <summary>
        /// Returns the task unawaited so the caller awaits it; posts to a device URL asking the
        /// remote-file service for path, with wantRootAnswer false.
        /// </summary>
        public Task<RESTHTTPResponse<RESTPortsResponse>> getFile(string url, string path, string identity)
        {
            
            GenericRESTMessage message = new GenericRESTMessage();
            message.addParam("m2m_identity", identity);
            message.addParam("service", "remote-file");
            message.addParam("path", path);

            Task<RESTHTTPResponse<RESTPortsResponse>> result = this.CallAsREST<RESTPortsResponse>(message, targetUrl: url, wantRootAnswer: false, httpMethod: HttpMethod.Post);

            return result;
        }

        public Task<RESTHTTPResponse<RESTPortsResponse>> callPorts(string url, string identity, string port, M2MServiceType serviceType)
        {
            
            GenericRESTMessage message = new GenericRESTMessage();
            message.addParam("m2m_identity", identity);
            message.addParam("service", serviceType.Name);
            // The port parameter is optional and left out when null.
            if (port != null)
                message.addParam("port", port);

            // wantRootAnswer is true only for ECHO, compared by Name because each ECHO read builds
            // a new instance; for example TERMINAL gives "terminal", which is not "echo", so
            // false.
            Task<RESTHTTPResponse<RESTPortsResponse>> result = this.CallAsREST<RESTPortsResponse>(message, targetUrl: url, wantRootAnswer: serviceType.Name.Equals(M2MServiceType.ECHO.Name), httpMethod: HttpMethod.Post);

            return result;
        }

        public Task<RESTHTTPResponse<List<GitRelease>>> getReleases(string url)
        {
            GenericRESTMessage message = new GenericRESTMessage();
            message.SkipAuth = true;

            // Unauthenticated GET of a release list from a caller-supplied URL.
            Task<RESTHTTPResponse<List<GitRelease>>> result = this.CallAsREST<List<GitRelease>>(message, targetUrl: url, wantRootAnswer: false, httpMethod: HttpMethod.Get);

            return result;
        }


        public Task<RESTHTTPResponse<object>> logout()
        {
            // DELETE on the same auth/ path Connect posts to; the token stored by Connect is not
            // cleared here.
            return this.CallAsREST<object>(null, "auth/", HttpMethod.Delete);
        }

        public Task<RESTHTTPResponse<AbstractMessage>> callReboot(string url) {
            // POSTs with no body to a caller-supplied device URL, with wantRootAnswer false.
            return this.CallAsREST<AbstractMessage>(null, targetUrl: url, wantRootAnswer: false, httpMethod: HttpMethod.Post);
        }

        /// <summary>
        /// Named service types sent as the "service" parameter; the private constructor limits
        /// values to the three static properties, each read returns a fresh instance, so compare
        /// Name rather than references.
        /// </summary>
        public class M2MServiceType
        {
            public static M2MServiceType ECHO { get { return new M2MServiceType("echo"); } }
            public static M2MServiceType TERMINAL { get { return new M2MServiceType("terminal"); } }
            public static M2MServiceType REDIRECT { get { return new M2MServiceType("redirect-port"); } }

            public string Name { get; private set; }
            private M2MServiceType(string name)
            {
                this.Name = name;
            }
        }

        public async Task<RESTHTTPResponse<RESTVerifyTokenResponse>> verify2faToken(string email, string token)
        {
            GenericRESTMessage message = new GenericRESTMessage();
            message.SkipAuth = true;
            message.addParam("email", email);
            message.addParam("token", token);

            // Checks a second-factor token for an email without auth, passing "non_field_errors"
            // as the errorReturnKeys list.
            RESTHTTPResponse<RESTVerifyTokenResponse> result = await this.CallAsREST<RESTVerifyTokenResponse>(message, "verify-2fa-token/", HttpMethod.Post, errorReturnKeys: new List<string> { "non_field_errors" });

            return result;
        }
    }
}
