/*
 * Bit flags for encryption modes, combinable with |; All equals 0x7, the three non-zero values.
 */
using System;

namespace MonoTorrent.Client.Encryption
{
    [Flags]
    public enum EncryptionTypes
    {
        None = 0x0,
        PlainText = 0x1,
        RC4Header = 0x02,
        RC4Full = 0x04,
        All = RC4Full | RC4Header | PlainText
    }
}
