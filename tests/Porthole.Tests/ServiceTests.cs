/*
 * Runs the GalroRio.exe forwarding service under mono-service and checks which local ports it
 * opens and relays to a device port. Forwards are saved either through porthole.exe commands or by
 * writing the settings directly with Forward. Each test starts the service only after the forwards
 * are saved, and Service's Stopper kills it on dispose. The tests share the "settings" collection,
 * so they run one at a time against the same settings file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalmeTor.Messages;
using RenlaDor.Storage;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// The forwarding service as mono-service starts it, with forwards saved by porthole.
    /// </summary>
    [Collection("settings")]
    public class ServiceTests
    {
        [Fact]
        public void ForwardsCarryConversationsToTheDevicePort()
        {
            StandIn.Porthole(null, "account:setkey", "bob-token-0001");
            // A listener on the fixed port 8080 plays the device port, and both porthole forwards
            // point at it.
            var device = new TcpListener(IPAddress.Loopback, 8080);
            device.Start();
            string localOnly = FreePort(), global = FreePort(), refused = FreePort();
            StandIn.Porthole(null, "forwards:add", localOnly, "PI-0101", "8080", "local");
            StandIn.Porthole(null, "forwards:add", global, "PI-0101", "8080", "global");
            var settings = SecureStorage.getSettingsContent();
            // This forward is saved without porthole's checks and points at 9999, where nothing
            // listens; the test expects the service to leave this local port closed.
            Forward(settings, refused, "PI-0101", "9999");

            using (Service())
            {
                // Echo must be waiting before Talk connects, because it accepts exactly one
                // connection.
                Task<string> answered = Echo(device);
                Assert.Equal("ping-local", Talk(localOnly, "ping-local"));
                Assert.Equal("ping-local", answered.Result);
                // A new Echo is needed for the second conversation, because the first one's task
                // has already finished.
                answered = Echo(device);
                Assert.Equal("ping-global", Talk(global, "ping-global"));
                Assert.False(Listening(refused));
            }
            device.Stop();
            StandIn.Porthole(null, "forwards:delete", localOnly);
            StandIn.Porthole(null, "forwards:delete", global);
            // After the deletes, a freshly started service must no longer open the deleted port.
            using (Service())
            {
                Assert.False(Listening(localOnly));
            }
        }

        [Fact]
        public void ValidatorStopsForwardsToDevicesNoLongerTheAccounts()
        {
            StandIn.Porthole(null, "account:setkey", "alice-token-0001");
            string foreign = FreePort();
            // The forward is saved directly under a different signed-in token. The polling below
            // expects the service to close it within 30 seconds, checking once a second.
            Forward(SecureStorage.getSettingsContent(), foreign, "PI-0101", "22");

            using (Service())
            {
                Assert.True(Listening(foreign));
                var stopped = Stopwatch.StartNew();
                while (Listening(foreign) && stopped.Elapsed < TimeSpan.FromSeconds(30)) Thread.Sleep(1000);
                Assert.False(Listening(foreign));
            }
        }

        /// <summary>
        /// Saves a forward the way the desktop app's import would, without porthole's checks.
        /// </summary>
        private static DevicePortAssociation Forward(SettingsMessage settings, string local, string serial, string remote)
        {
            var association = new DevicePortAssociation
            {
                ID = Guid.NewGuid().ToString("N"),
                LocalPort = local,
                RemotePort = remote,
                Device = new RenlaDor.Networking.RESTMessages.RESTShellDevice { Serial = serial, Name = serial }
            };
            settings.Associations.Add(association);
            SecureStorage.commitSettings(settings);
            return association;
        }

        private static IDisposable Service()
        {
            // GetTempFileName creates the file, and it is deleted so only its unique path is
            // handed to mono-service as the lock file.
            string lockFile = Path.GetTempFileName();
            File.Delete(lockFile);
            var service = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " GalroRio.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = StandIn.Bin
            });
            // The fixed four-second pause gives the service time to open its listeners before the
            // test connects.
            Thread.Sleep(4000);
            return new Stopper(service);
        }

        private class Stopper : IDisposable
        {
            private readonly Process process;
            public Stopper(Process process) { this.process = process; }
            public void Dispose()
            {
                // Waiting for exit ensures the process has ended before the next Service call or
                // assertion.
                process.Kill();
                process.WaitForExit();
            }
        }

        private static Task<string> Echo(TcpListener device)
        {
            return Task.Run(() =>
            {
                using (var client = device.AcceptTcpClient())
                {
                    var buffer = new byte[256];
                    // A single Read handles only a message of up to 256 bytes that arrives in one
                    // piece, which holds for the short test strings.
                    int read = client.GetStream().Read(buffer, 0, buffer.Length);
                    client.GetStream().Write(buffer, 0, read);
                    return Encoding.ASCII.GetString(buffer, 0, read);
                }
            });
        }

        private static string Talk(string port, string message)
        {
            using (var client = new TcpClient("127.0.0.1", int.Parse(port)))
            {
                // With a 10-second receive timeout, a forward that never answers makes Read throw
                // instead of hanging the test.
                client.ReceiveTimeout = 10000;
                var data = Encoding.ASCII.GetBytes(message);
                client.GetStream().Write(data, 0, data.Length);
                var buffer = new byte[256];
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                return Encoding.ASCII.GetString(buffer, 0, read);
            }
        }

        private static bool Listening(string port)
        {
            try
            {
                // A successful connect means something is listening, while a refused connect
                // throws SocketException and returns false.
                using (new TcpClient("127.0.0.1", int.Parse(port))) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FreePort()
        {
            return GalroRio.Forwarding.RoutingServer.FreeTcpPort().ToString();
        }
    }
}
