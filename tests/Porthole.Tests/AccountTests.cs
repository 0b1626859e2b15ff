/*
 * Drives the porthole command-line program through StandIn.Porthole, feeding typed input and
 * arguments, then checks what it prints, its exit code and what ends up in the stored settings.
 * Each test first sets or clears the signed-in user with StandIn.SignIn. This is needed because
 * all tests share one settings file, and the settings collection keeps them from running at the
 * same time.
 */
using RenlaDor.Storage;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// The account commands of porthole against the stand-in server.
    /// </summary>
    [Collection("settings")]
    public class AccountTests
    {
        [Fact]
        public void UsageAndSignedOutCommands()
        {
            var usage = StandIn.Porthole(null);
            Assert.Contains("Usage:", usage.output);
            // Exit codes are compared by their low byte, because a process's exit status carries
            // only eight bits; 10022 & 0xFF is 38.
            Assert.Equal(10022 & 0xFF, usage.code);

            StandIn.SignIn(null);
            var devices = StandIn.Porthole(null, "devices");
            Assert.Contains("There is no logged in user. Aborting.", devices.output);
            Assert.Equal(1394 & 0xFF, devices.code);
        }

        [Fact]
        public void LoginWithPassword()
        {
            StandIn.SignIn(null);
            // The input answers the email prompt, then the password prompt; the password ends with
            // a carriage return, like an Enter key press.
            var login = StandIn.Porthole("alice@example.com\nalice-pass\r", "account:login");
            Assert.Contains("Logged in successfully as Alice Example (alice@example.com).", login.output);
            Assert.Equal(0, login.code);
            Assert.False(string.IsNullOrEmpty(SecureStorage.getSettingsContent().AuthToken));

            var account = StandIn.Porthole(null, "account");
            Assert.Contains("Signed in as Alice Example (alice@example.com)", account.output);
        }

        [Fact]
        public void LoginWithTwoFactorCode()
        {
            StandIn.SignIn(null);
            // Bob's login takes a third answer, the authentication code, which is read after the
            // password.
            var login = StandIn.Porthole("bob@example.com\nbob-pass\r123456\n", "account:login");
            Assert.Contains("Enter authentication code:", login.output);
            Assert.Contains("Logged in successfully as Bob Example (bob@example.com).", login.output);
        }

        [Fact]
        public void LoginWithWrongPasswordOrCode()
        {
            StandIn.SignIn(null);
            var wrong = StandIn.Porthole("alice@example.com\nnot-her-pass\r", "account:login");
            Assert.Contains("Couldn't log in:Unable to log in with provided credentials.", wrong.output);
            // 1326 & 0xFF is 46.
            Assert.Equal(1326 & 0xFF, wrong.code);

            var code = StandIn.Porthole("bob@example.com\nbob-pass\r000000\n", "account:login");
            Assert.Contains("Authentication failed: Invalid token.", code.output);
            // The token is still null from SignIn(null), so neither failed login stored one.
            Assert.Null(SecureStorage.getSettingsContent().AuthToken);
        }

        [Fact]
        public void SetKey()
        {
            // Starting as bob shows that setkey replaces the stored user with the account of the
            // given token.
            StandIn.SignIn("bob-token-0001");
            var valid = StandIn.Porthole(null, "account:setkey", "alice-token-0001");
            Assert.Contains("Success.", valid.output);
            Assert.Equal("Alice Example", SecureStorage.getSettingsContent().User.Name);

            var invalid = StandIn.Porthole(null, "account:setkey", "no-such-token");
            Assert.Contains("Invalid token. Keeping old user:", invalid.output);
            Assert.Equal(12, invalid.code);
            // A rejected token leaves the token from the previous setkey in place.
            Assert.Equal("alice-token-0001", SecureStorage.getSettingsContent().AuthToken);

            var missing = StandIn.Porthole(null, "account:setkey");
            Assert.Contains("You need to provide [auth token].", missing.output);
        }

        [Fact]
        public void Logout()
        {
            StandIn.Porthole("carol@example.com\ncarol-pass\r", "account:login");
            string token = SecureStorage.getSettingsContent().AuthToken;
            var cancelled = StandIn.Porthole("n\n", "account:logout");
            Assert.Contains("Cancelled.", cancelled.output);
            Assert.Equal(token, SecureStorage.getSettingsContent().AuthToken);

            var confirmed = StandIn.Porthole("y\n", "account:logout");
            Assert.Contains("Logged out successfully.", confirmed.output);
            Assert.Null(SecureStorage.getSettingsContent().AuthToken);

            // Logout also ends the token on the server (Store.EndToken removes it), so putting it
            // back into the settings no longer authenticates.
            StandIn.SignIn(token);
            Assert.Contains("Invalid token.", StandIn.Porthole(null, "account").output);
        }
    }
}
