using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using RenlaDor.ShellCore.Networking;
using RenlaDor.Networking;
using RenlaDor.Networking.Messages.RESTMessages;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// ShellRESTService against the stand-in: how CallAsREST reads errors, the session-expired
    /// path, SkipAuth, and the calls no program makes yet.
    /// </summary>
    [Collection("settings")]
    public class RestServiceTests
    {
        private readonly ShellRESTService service = ShellRESTService.Instance();

        public RestServiceTests()
        {
            AvailabilityProvider.Init();
        }

        [Fact]
        public void ErrorsAreReadFromTheFieldsAsked()
        {
            StandIn.SignIn(null);
            // With the third argument true, an unknown email gives a 400 whose message names the
            // email field, but a wrong password gives an empty message. With false the credentials
            // message comes through, so the flag decides which fields of the error body are read.
            var unknown = service.Connect("nobody@example.com", "x", true).Result;
            Assert.Equal(400, unknown.getError().getCode());
            Assert.Contains("email", unknown.getError().getMessage());

            var wrongPassword = service.Connect("alice@example.com", "x", true).Result;
            Assert.Equal("", wrongPassword.getError().getMessage());
            var allFields = service.Connect("alice@example.com", "x", false).Result;
            Assert.Equal("Unable to log in with provided credentials.", allFields.getError().getMessage());
        }

        [Fact]
        public void FailuresKeepAnErrorWhateverTheBody()
        {
            // A free loopback port for a hand-made server; an HttpListener prefix must end with a
            // slash.
            string url = "http://127.0.0.1:" + GalroRio.Forwarding.RoutingServer.FreeTcpPort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves exactly two requests, both answered with 403: a JSON detail first, then an
            // HTML page. The two calls below are sequential, so they receive the bodies in that
            // order.
            var served = Task.Run(() =>
            {
                foreach (string body in new[] { "{\"detail\": \"Not a device of yours.\"}", "<html>Forbidden</html>" })
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = 403;
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            });
            var singleValue = service.getWormholeEnabled(url).Result;
            var notJson = service.getWormholeEnabled(url).Result;
            // Waits for the server loop to finish before the listener is stopped.
            served.Wait();
            listener.Stop();
            Assert.Equal("Not a device of yours.", singleValue.getError().getMessage());
            // The HTML body gives no message, yet the result still fails and keeps the status
            // code.
            Assert.False(notJson.ok());
            Assert.Equal(403, notJson.getError().getCode());
        }

        [Fact]
        public void UnauthorizedRaisesSessionExpired()
        {
            bool expired = false;
            // The service is shared, so the hook is cleared right after the call to keep it from
            // firing in other tests.
            service.OnSessionExpired = () => expired = true;
            var profile = service.getProfile("no-such-token").Result;
            service.OnSessionExpired = null;
            Assert.Equal(401, profile.getError().getCode());
            Assert.True(expired);
        }

        [Fact]
        public void SkipAuthLeavesTheStoredTokenOff()
        {
            // Stores a token the server doesn't know. If Connect sent it, the login would get a
            // 401, so the success shows the call goes without the stored token and then saves the
            // new one.
            StandIn.SignIn("ended-token");
            var login = service.Connect("alice@example.com", "alice-pass", false).Result;
            Assert.True(login.isValid());
            Assert.Equal(login.getExpectedResponse().Token, RenlaDor.Storage.SecureStorage.getSettingsContent().AuthToken);
        }

        [Fact]
        public void SignupAndResetPassword()
        {
            string email = System.Guid.NewGuid().ToString("N") + "@example.com";
            Assert.True(service.signup(email).Result.ok());
            Assert.False(service.signup(email).Result.ok());
            Assert.True(service.resetPassword(email).Result.ok());
            Assert.False(service.resetPassword("nobody@example.com").Result.ok());
        }

        [Fact]
        public void ProfileAndDeviceSettings()
        {
            StandIn.SignIn("carol-token-0001");
            var user = service.getProfile().Result.getExpectedResponse();
            user.Name = "Carol Renamed";
            Assert.Equal("Carol Renamed", service.setProfile(user).Result.getExpectedResponse().Name);
            user.Name = "Carol Example";
            // Puts the original name back, so the shared in-memory account is left as it was
            // found.
            service.setProfile(user).Wait();

            string url = service.getRESTUrl() + "devices/PI-0201/";
            Assert.True(service.setWormholeEnabled(url, true).Result.getExpectedResponse().WormholeEnabled);
            Assert.True(service.getWormholeEnabled(url).Result.getExpectedResponse().WormholeEnabled);
            // The last call switches wormhole off again.
            Assert.False(service.setWormholeEnabled(url, false).Result.getExpectedResponse().WormholeEnabled);
        }

        [Fact]
        public void FilesAndReleases()
        {
            StandIn.SignIn("alice-token-0001");
            var routing = new ShellRoutingHandler("PI-0001");
            var identity = new TaskCompletionSource<string>();
            // The identifier is requested once the routing connection is up; the file call waits
            // on identity.Task.Result until the identifier arrives.
            routing.OnConnected += (sender, e) => routing.GetIdentifierForDevice();
            routing.OnIdentityRetrieved += (sender, id) => identity.SetResult(id);
            routing.Open();
            var file = service.getFile(service.getRESTUrl() + "devices/PI-0001/ports/", "/etc/hostname", identity.Task.Result).Result;
            routing.Close();
            Assert.Equal("remote-file", file.getExpectedResponse().Service);
            Assert.True(file.getExpectedResponse().Port.HasValue);

            List<GitRelease> releases = service.getReleases(service.getRESTUrl() + "releases/").Result.getExpectedResponse();
            Assert.NotEmpty(releases);
            Assert.All(releases, release => Assert.False(string.IsNullOrEmpty(release.ZipballUrl)));
        }
    }
}
