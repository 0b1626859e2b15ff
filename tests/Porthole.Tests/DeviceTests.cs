/*
 * Checks porthole's device and forward commands by matching its table output against patterns,
 * because the columns are padded with a varying number of spaces. Each test signs in the account
 * whose devices it needs. Forward tests take their local ports from FreePort, and the forwards
 * they add are kept in the shared settings as Associations.
 */
using System.Net;
using System.Net.Sockets;
using RenlaDor.Storage;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// The device and forward commands of porthole against the stand-in server.
    /// </summary>
    [Collection("settings")]
    public class DeviceTests
    {
        [Fact]
        public void DeviceList()
        {
            StandIn.SignIn("alice-token-0001");
            var devices = StandIn.Porthole(null, "devices");
            // The " +" accepts any width of padding between columns.
            Assert.Matches(@"Device name +Device ID +Status +Machine type +Agent version", devices.output);
            Assert.Matches(@"Kitchen Pi +PI-0001 +Online", devices.output);
            Assert.Matches(@"Garage Pi +PI-0002 +Offline", devices.output);
        }

        [Fact]
        public void DeviceStatus()
        {
            StandIn.SignIn("alice-token-0001");
            var all = StandIn.Porthole(null, "devices:status");
            Assert.Matches(@"Kitchen Pi +PI-0001 +Online", all.output);
            Assert.Matches(@"Garage Pi +PI-0002 +Offline", all.output);

            var one = StandIn.Porthole(null, "devices:status", "PI-0002");
            Assert.Matches(@"Garage Pi +PI-0002 +Offline", one.output);
            Assert.DoesNotContain("Kitchen Pi", one.output);

            // PI-0101 is a device that bob forwards to further down. Store.FindDevice searches
            // only the given account's devices, so for alice it doesn't exist; 1162 & 0xFF is 138.
            var unknown = StandIn.Porthole(null, "devices:status", "PI-0101");
            Assert.Contains("Specified device with ID PI-0101 doesn't exist.", unknown.output);
            Assert.Equal(1162 & 0xFF, unknown.code);
        }

        [Fact]
        public void Reboot()
        {
            StandIn.SignIn("alice-token-0001");
            var reboot = StandIn.Porthole(null, "devices:reboot", "PI-0003");
            Assert.Contains("Reboot successful.", reboot.output);
            // Right after the reboot the device reads Offline, because a rebooted device stays
            // offline until its RebootingUntil time.
            Assert.Matches(@"Attic Pi +PI-0003 +Offline", StandIn.Porthole(null, "devices:status", "PI-0003").output);

            var foreign = StandIn.Porthole(null, "devices:reboot", "PI-0101");
            Assert.Contains("Error rebooting: Not found.", foreign.output);
            // 13816 & 0xFF is 248.
            Assert.Equal(13816 & 0xFF, foreign.code);

            Assert.Contains("You need to provide device ID.", StandIn.Porthole(null, "devices:reboot").output);
        }

        [Fact]
        public void AddListAndDeleteForwards()
        {
            StandIn.SignIn("alice-token-0001");
            string local = FreePort();
            // The trailing global argument shows up in the list below as Is local only NO.
            var add = StandIn.Porthole(null, "forwards:add", local, "PI-0001", "22", "global");
            Assert.Contains("Added forward successfully.", add.output);

            var list = StandIn.Porthole(null, "forwards");
            Assert.Matches(@"Device name +Local port +Is local only +Device ID +Remote port", list.output);
            Assert.Matches("Kitchen Pi +" + local + @" +NO +PI-0001 +22", list.output);

            var delete = StandIn.Porthole(null, "forwards:delete", local);
            Assert.Contains("Removed 1 forwards.", delete.output);
            // Deleting the one forward leaves the settings with none.
            Assert.Empty(SecureStorage.getSettingsContent().Associations);
        }

        [Fact]
        public void ForwardRules()
        {
            StandIn.SignIn("alice-token-0001");
            string local = FreePort();
            // This first forward holds the local port in the settings for the rest of the test.
            StandIn.Porthole(null, "forwards:add", local, "PI-0001", "80");

            // Same local port with another device: the add is refused because the settings already
            // assign that port.
            var assigned = StandIn.Porthole(null, "forwards:add", local, "PI-0003", "81");
            Assert.Contains("This local port is already assigned.", assigned.output);
            // 1760 & 0xFF is 224.
            Assert.Equal(1760 & 0xFF, assigned.code);

            // Port 0 lets the system choose a free port. The listener holds it open while porthole
            // tries to use it, and is stopped afterwards.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            var inUse = StandIn.Porthole(null, "forwards:add", ((IPEndPoint)busy.LocalEndpoint).Port.ToString(), "PI-0001", "80");
            busy.Stop();
            Assert.Contains("This local port is currently in use...", inUse.output);
            // 10056 & 0xFF is 72.
            Assert.Equal(10056 & 0xFF, inUse.code);

            var unknown = StandIn.Porthole(null, "forwards:add", FreePort(), "PI-0101", "80");
            Assert.Contains("Specified device with ID PI-0101 doesn't exist.", unknown.output);
            Assert.Equal(1162 & 0xFF, unknown.code);
            // Deletes the first forward so later tests don't meet it in the settings.
            StandIn.Porthole(null, "forwards:delete", local);
        }

        [Fact]
        public void RemotePortPermissions()
        {
            StandIn.SignIn("bob-token-0001");
            var listed = StandIn.Porthole(null, "forwards:add", FreePort(), "PI-0101", "8080");
            Assert.Contains("Added forward successfully.", listed.output);
            var unlisted = StandIn.Porthole(null, "forwards:add", FreePort(), "PI-0101", "9999");
            // The double space is matched exactly as it is printed.
            Assert.Contains("You're not allowed to assign  remote port 9999.", unlisted.output);

            StandIn.SignIn("carol-token-0001");
            var none = StandIn.Porthole(null, "forwards:add", FreePort(), "PI-0201", "22");
            // Carol's account may assign no remote port at all, and that gets a different message
            // from an unlisted port.
            Assert.Contains("You're not allowed to assign any remote port.", none.output);
            Assert.Empty(SecureStorage.getSettingsContent().Associations);
        }

        private static string FreePort()
        {
            return GalroRio.Forwarding.RoutingServer.FreeTcpPort().ToString();
        }
    }
}
