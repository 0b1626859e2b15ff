/*
 * Encodes and decodes routing-service frames: one code byte, the route's port as four big-endian
 * bytes, then the payload. RoutingServer sends REQUEST_SEND frames built with Encode,
 * ShellRoutingHandler parses ROUTE_DATA frames with Decode, and that handler also uses ReadPort
 * for PORT_OPENED frames.
 */
using System;
using MonoTorrent.Client.Messages;

namespace RenlaDor.ShellCore.Networking
{
    /// <summary>
    /// A routing-service frame: the code, the route's port as four big-endian bytes, then the data.
    /// </summary>
    public class ShellCommand : IMessage
    {
        private const int HEADER_LENGTH = 5;

        public M2MCode Code { get; private set; }
        public long Port { get; private set; }
        public byte[] Data { get; private set; }

        public ShellCommand(DeviceConnection connection, M2MCode code, byte[] data)
        {
            Code = code;
            // Without a connection or a port, the port written is 0.
            Port = connection != null && connection.Port.HasValue ? connection.Port.Value : 0;
            // Null data becomes empty, so the frame is just the five header bytes.
            Data = data ?? new byte[0];
        }

        public int ByteLength => HEADER_LENGTH + Data.Length;

        public byte[] Encode()
        {
            var buffer = new byte[ByteLength];
            Encode(buffer, 0);
            return buffer;
        }

        public int Encode(byte[] buffer, int offset)
        {
            // Example: code 4, port 513 (0x201) and data {9} encode as 4, 0, 0, 2, 1, 9.
            buffer[offset] = (byte)Code;
            WritePort(buffer, offset + 1, Port);
            Array.Copy(Data, 0, buffer, offset + HEADER_LENGTH, Data.Length);
            return ByteLength;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            // Anything shorter could not hold the code byte and the four port bytes.
            if (length < HEADER_LENGTH) throw new ArgumentException("A route frame has at least five bytes.");
            Code = (M2MCode)buffer[offset];
            Port = ReadPort(buffer, offset + 1);
            Data = new byte[length - HEADER_LENGTH];
            Array.Copy(buffer, offset + HEADER_LENGTH, Data, 0, Data.Length);
        }

        internal static int ReadPort(byte[] buffer, int offset)
        {
            // The result is an int, so a first port byte of 0x80 or more gives a negative port.
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        private static void WritePort(byte[] buffer, int offset, long port)
        {
            // Only the low 32 bits of port are written.
            buffer[offset] = (byte)(port >> 24);
            buffer[offset + 1] = (byte)(port >> 16);
            buffer[offset + 2] = (byte)(port >> 8);
            buffer[offset + 3] = (byte)port;
        }
    }
}
