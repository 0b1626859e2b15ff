using System.Text;
using RenlaDor.ShellCore;
using RenlaDor.ShellCore.Networking;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// The routing client's frames, the buffer that spots the end of a terminal session, and the
    /// terminal and command jobs of porthole.
    /// </summary>
    public class RoutingTests
    {
        [Fact]
        public void FramesCarryCodePortAndData()
        {
            var command = new ShellCommand(new DeviceConnection("id", 70000), M2MCode.REQUEST_SEND, new byte[] { 7, 8 });
            byte[] frame = command.Encode();
            // The port 70000, hex 0x011170, takes three big-endian bytes after the two leading
            // bytes, and the data bytes end the frame.
            Assert.Equal(new byte[] { 4, 0, 1, 0x11, 0x70, 7, 8 }, frame);

            // Built with another code and with no data, so the asserts show that Decode takes the
            // code, port and data from the frame.
            var decoded = new ShellCommand(null, M2MCode.ROUTE_DATA, null);
            decoded.Decode(frame, 0, frame.Length);
            Assert.Equal(M2MCode.REQUEST_SEND, decoded.Code);
            Assert.Equal(70000, decoded.Port);
            Assert.Equal(new byte[] { 7, 8 }, decoded.Data);
        }

        [Fact]
        public void BufferKeepsTheNewestItems()
        {
            var buffer = new CircularBuffer<byte>(6);
            byte dropped = 0;
            foreach (byte b in Encoding.ASCII.GetBytes("$ exit\r\n")) dropped = buffer.Enqueue(b);
            // With capacity 6 and 8 bytes, the 7th enqueue pushes out '$' and the 8th pushes out '
            // '; Enqueue returns the item it pushed out.
            Assert.Equal((byte)' ', dropped);
            Assert.Equal("exit\r\n", Encoding.ASCII.GetString(buffer.ToArray()));
            Assert.Equal((byte)'e', buffer.Dequeue());
            buffer.Insert(0, (byte)'>');
            // Dequeue removed the oldest byte, 'e', and Insert at 0 puts '>' in front of the rest.
            Assert.Equal(">xit\r\n", Encoding.ASCII.GetString(buffer.ToArray()));
        }
    }

    [Collection("settings")]
    public class DeviceSessionTests
    {
        [Fact]
        public void CommandPrintsTheDeviceOutput()
        {
            StandIn.SignIn("alice-token-0001");
            var command = StandIn.Porthole(null, "devices:command", "PI-0001", "echo", "hello-from-device");
            Assert.Contains("hello-from-device", command.output);
            Assert.Equal(0, command.code);

            Assert.Contains("You need to provide device ID and the command", StandIn.Porthole(null, "devices:command", "PI-0001").output);
        }

        [Fact]
        public void TerminalRunsTypedCommandsUntilExit()
        {
            StandIn.SignIn("alice-token-0001");
            // The input holds $((6*7)) literally, so typed-42 in the output shows the device shell
            // ran the command rather than echoing it back; exit ends the session with code 0.
            var terminal = StandIn.Porthole("echo typed-$((6*7))\rexit\r", 4000, "devices:terminal", "PI-0001");
            Assert.Contains("typed-42", terminal.output);
            Assert.Equal(0, terminal.code);
        }

        [Fact]
        public void TerminalToAnOfflineDeviceFails()
        {
            StandIn.SignIn("alice-token-0001");
            var terminal = StandIn.Porthole(null, "devices:terminal", "PI-0002");
            Assert.Contains("Connection error: Device is offline.", terminal.output);
            // 10061 & 0xFF is 77.
            Assert.Equal(10061 & 0xFF, terminal.code);
        }
    }
}
