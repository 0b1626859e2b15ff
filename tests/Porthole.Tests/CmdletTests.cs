/*
 * Runs the PowerShell cmdlets of the built module in a separate pwsh process for each call,
 * feeding input and capturing standard output and standard error. Scripts tag each value they
 * print (P:, D:, F: and so on) so the assertions can find it in the text. Errors are read either
 * from standard error or through -ErrorVariable and their category. Because xUnit builds a new
 * instance for each test, the constructor signs alice in and picks a fresh free local port before
 * every test, while the settings file and the server's in-memory state carry over between runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// Each test runs pwsh as a user would: imports the built module and runs cmdlets against the
    /// stand-in server. They share the one settings file, so each first sets the user it needs.
    /// </summary>
    [Collection("settings")]
    public class CmdletTests
    {
        const string NoUser = "There is no logged in user. Aborting.";

        /// <summary>
        /// PWSH, or where the README installs it.
        /// </summary>
        static readonly string Pwsh = Environment.GetEnvironmentVariable("PWSH") ?? Path.Combine(StandIn.Root, ".tools/pwsh");

        /// <summary>
        /// Takes the name of the folder above the test's own output folder, so the module is loaded
        /// from the matching folder under portholeCmdlet/bin, in its net48 build.
        /// </summary>
        static readonly string Module = Path.Combine(StandIn.Root, "portholeCmdlet/bin",
            new DirectoryInfo(StandIn.Bin).Parent.Name, "net48/portholeCmdlet.dll");

        readonly string url;
        /// <summary>
        /// The local port for the forward tests; each test gets a new one, since each test gets its
        /// own instance.
        /// </summary>
        readonly string local = GalroRio.Forwarding.RoutingServer.FreeTcpPort().ToString();

        public CmdletTests(StandIn standIn)
        {
            url = standIn.Url;
            // Every test starts signed in as alice unless it switches user itself.
            StandIn.SignIn("alice-token-0001");
        }

        /// <summary>
        /// Runs script after Import-Module; with terminal, in a pseudo-terminal (script(1)), for
        /// cmdlets that read keys. Returns standard output and standard error.
        /// </summary>
        (string Out, string Err) Run(string script, string input = "", bool terminal = false)
        {
            // The module path sits in single quotes so it stays one literal string inside the
            // double-quoted -Command argument.
            string command = "Import-Module '" + Module + "'; " + script;
            // The shell that script(1) starts takes pwsh and the command from the environment, so
            // neither needs quoting for it.
            var start = terminal
                ? new ProcessStartInfo("script", "-qfec \"exec \\\"$PWSH\\\" -NoProfile -NonInteractive -Command \\\"$PWSH_COMMAND\\\"\" /dev/null")
                : new ProcessStartInfo(Pwsh, "-NoProfile -NonInteractive -Command \"" + command + "\"");
            // Both variables are set on either path, but only the script(1) command line reads
            // them.
            start.EnvironmentVariables["PWSH"] = Pwsh;
            start.EnvironmentVariables["PWSH_COMMAND"] = command;
            start.UseShellExecute = false;
            start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
            start.EnvironmentVariables["TELRATO_API_URL"] = url;
            // NO_COLOR keeps colour escape codes out of the text the assertions search.
            start.EnvironmentVariables["NO_COLOR"] = "1";
            using (var p = Process.Start(start))
            {
                // Both streams are drained asynchronously before any input is written, so a full
                // output pipe cannot block the child while the test waits on it.
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(input);
                p.StandardInput.Flush();
                // script(1) ends the session when its input ends, so its input stays open.
                if (!terminal) p.StandardInput.Close();
                // After 60 seconds the process is killed. The reads then finish at end of stream,
                // so a hung cmdlet yields whatever output it gave instead of hanging the test.
                if (!p.WaitForExit(60000)) p.Kill();
                return (stdout.Result, stderr.Result);
            }
        }

        [Fact]
        public void UpdateTokenShowsProfileRejectsBadTokenIgnoresBlank()
        {
            // Output is tagged so the values from the three calls can be told apart; @(...).Count
            // counts the objects the blank-token call writes.
            var r = Run("Update-PortholeToken -Token alice-token-0001 | % { 'P:' + $_.Name + '|' + $_.Email }; "
                + "Update-PortholeToken -Token bad-token; 'B:' + @(Update-PortholeToken -Token ' ').Count");
            Assert.Contains("P:Alice Example|alice@example.com", r.Out);
            Assert.Contains("Invalid token. Keeping old user", r.Err);
            // A blank token writes nothing to the pipeline, so the count is zero.
            Assert.Contains("B:0", r.Out);
        }

        [Fact]
        public void RegisterPromptsForLoginAndPassword()
        {
            // Runs in a terminal because the prompts read keys; each answer ends with a carriage
            // return, which is what Enter sends.
            var r = Run("Register-Porthole | % { 'P:' + $_.Name + '|' + $_.Email }", "alice@example.com\ralice-pass\r", terminal: true);
            Assert.Contains("Login:", r.Out);
            Assert.Contains("Password:", r.Out);
            Assert.Contains("P:Alice Example|alice@example.com", r.Out);
        }

        [Fact]
        public void GetProfile()
        {
            var r = Run("Get-PortholeProfile | % { 'P:' + $_.Name + '|' + $_.Email }");
            Assert.Contains("P:Alice Example|alice@example.com", r.Out);
        }

        [Fact]
        public void UnregisterAfterConfirmation()
        {
            // Logging out ends the token, so a fresh one from a login.
            StandIn.Porthole("carol@example.com\ncarol-pass\r", "account:login");
            // The 'y' answers the confirmation. The profile call after it finds no user, because
            // unregistering cleared the signed-in user.
            var r = Run("'U:' + (Unregister-Porthole); Get-PortholeProfile", "y\n");
            Assert.Contains("U:True", r.Out);
            Assert.Contains(NoUser, r.Err);
        }

        [Fact]
        public void GetDevicesOnePerDevice()
        {
            var r = Run("Get-PortholeDevices | % { 'D:' + $_.DeviceId + '|' + $_.DeviceName + '|' + $_.DeviceStatus }");
            Assert.Contains("D:PI-0001|Kitchen Pi|Online", r.Out);
            Assert.Contains("D:PI-0002|Garage Pi|Offline", r.Out);
            // The status of PI-0003 is not checked. The restart tests here and in DeviceTests
            // leave it offline until its reboot time passes, so its status depends on test order.
            Assert.Contains("D:PI-0003|", r.Out);
        }

        [Fact]
        public void GetDeviceStatusOfOneAndOfUnknown()
        {
            var r = Run("Get-PortholeDeviceStatus -Device PI-0002 | % { 'S:' + $_.DeviceId + '|' + $_.DeviceStatus }; "
                + "Get-PortholeDeviceStatus -Device NO-SUCH");
            Assert.Contains("S:PI-0002|Offline", r.Out);
            Assert.DoesNotContain("S:PI-0001", r.Out);
            Assert.Contains("Specified device with ID NO-SUCH doesn't exist.", r.Err);
        }

        [Fact]
        public void RestartDevice()
        {
            // Restarting a device the account lacks gives False, not an exception that would stop
            // the script.
            var r = Run("'R:' + (Restart-PortholeDevice -Device PI-0003); 'X:' + (Restart-PortholeDevice -Device NO-SUCH)");
            Assert.Contains("R:True", r.Out);
            Assert.Contains("X:False", r.Out);
        }

        [Fact]
        public void AddForward()
        {
            var r = Run("Add-PortholeForward -LocalPort " + local + " -Device PI-0001 -RemotePort 22 -IsLocalOnly $false "
                + "| % { 'F:' + $_.DeviceId + '|' + $_.LocalPort + '|' + $_.RemotePort + '|' + $_.IsLocalOnly }");
            Assert.Contains("F:PI-0001|" + local + "|22|False", r.Out);

            // The forward from the first run is still in the settings, so it is removed before the
            // same port is added again with positional arguments (local port, device, remote
            // port).
            var positional = Run("Remove-PortholeForward -LocalPort " + local + " | Out-Null; Add-PortholeForward " + local + " PI-0001 22 | % { 'F:' + $_.LocalPort }");
            Assert.Contains("F:" + local, positional.Out);
        }

        [Fact]
        public void AddForwardToARemotePortNotAllowed()
        {
            StandIn.SignIn("carol-token-0001");
            // -ErrorVariable collects the non-terminating error, so its category can be printed to
            // standard output.
            var r = Run("Add-PortholeForward -LocalPort " + local + " -Device PI-0201 -RemotePort 22 -ErrorVariable e; 'E:' + $e[0].CategoryInfo.Category");
            Assert.Contains("E:PermissionDenied", r.Out);
        }

        [Fact]
        public void GetForwards()
        {
            var r = Run("Add-PortholeForward -LocalPort " + local + " -Device PI-0001 -RemotePort 22 | Out-Null; "
                + "Get-PortholeForwards | % { 'F:' + $_.DeviceName + '|' + $_.LocalPort + '|' + $_.IsLocalOnly }");
            // Without -IsLocalOnly the forward comes back local only.
            Assert.Contains("F:Kitchen Pi|" + local + "|True", r.Out);
        }

        [Fact]
        public void RemoveForward()
        {
            var r = Run("Add-PortholeForward -LocalPort " + local + " -Device PI-0001 -RemotePort 22 | Out-Null; "
                + "'N:' + (Remove-PortholeForward -LocalPort " + local + ").RemovedForwardsCount; "
                + "Remove-PortholeForward -LocalPort " + local + " -ErrorVariable e; 'E:' + $e[0].CategoryInfo.Category");
            Assert.Contains("N:1", r.Out);
            // The second removal finds no forward left on that port.
            Assert.Contains("E:ObjectNotFound", r.Out);
        }

        [Fact]
        public void EachCmdletNeedsALoggedInUser()
        {
            StandIn.SignIn(null);
            var r = Run("Get-PortholeProfile; Unregister-Porthole; Get-PortholeDevices; Get-PortholeDeviceStatus; "
                + "Restart-PortholeDevice -Device PI-0001; Get-PortholeForwards; "
                + "Add-PortholeForward -LocalPort " + local + " -Device PI-0001 -RemotePort 22; Remove-PortholeForward -LocalPort " + local);
            // Eight cmdlets run, and each must report the missing user once; Regex.Escape stops
            // the final period from matching any character.
            Assert.Equal(8, Regex.Matches(r.Err, Regex.Escape(NoUser)).Count);
        }
    }
}
