namespace MonoTorrent.Client.Messages
{
    /// <summary>
    /// Wire message. Encode(buffer, offset) returns the byte count written, which is expected to
    /// match ByteLength.
    /// </summary>
    internal interface IMessage
    {
        #region Properties

        /// <summary>
        /// The total length of the Message in bytes
        /// </summary>
        int ByteLength { get; }

        #endregion

        #region Methods
        
        byte[] Encode();
        int Encode(byte[] buffer, int offset);
        void Decode(byte[] buffer, int offset, int length);

        #endregion
    }
}
