namespace SMU.Model
{
    /// <summary>
    /// The packet that carries a setup or sequence image together with its list file (see
    /// PacketBuilder for the byte layout).
    /// </summary>
    public static class PacketLoader
    {
        public struct PACKET
        {
            public byte version;
            /// <summary>
            /// True when data is a sequence image, false for a setup image.
            /// </summary>
            public bool sequence;
            public int data_length_bytes;
            public int list_data_length_bytes;
            public byte[] data;
            public byte[] list_data;
        }
    }
}
