using System;
using System.IO;
using SMU.Model.Sequence;

namespace SMU.Model
{
    /// <summary>
    /// Builds a packet: a setup or sequence image followed by the lists it uses, in one array.
    /// </summary>
    public static class PacketBuilder
    {
        public const byte PACKET_VERSION = 1;

        /// <summary>
        /// The packet of a mode or sequence; its lists are added to lists.
        /// </summary>
        public static byte[] GetBinary(IManualSetupMode mode, ref ListGroup lists)
        {
            PacketLoader.PACKET packet = new PacketLoader.PACKET() { version = PACKET_VERSION, sequence = mode is Sequence.Sequence };
            if (packet.sequence)
                packet.data = SequenceFileBuilder.BuildFile((Sequence.Sequence)mode, ref lists);
            else
                packet.data = ModeFileBuilder.BuildFile(mode, ref lists);
            packet.data_length_bytes = packet.data.Length;
            packet.list_data = BuildListFile(lists);
            packet.list_data_length_bytes = packet.list_data.Length;
            return BuildPacketArray(packet);
        }

        /// <summary>
        /// Every list as its slot number (int32), its byte count (int32) and its CSV file bytes
        /// (LIST.GetBytes).
        /// </summary>
        public static byte[] BuildListFile(ListGroup lists)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                foreach (LIST list in lists.Items)
                {
                    byte[] bytes = list.GetBytes();
                    writer.Write(list.number);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Version byte, sequence byte (1 or 0), data length and list data length (int32 each),
        /// then the first data_length_bytes of data and list_data_length_bytes of list_data, all
        /// little-endian.
        /// </summary>
        public static byte[] BuildPacketArray(PacketLoader.PACKET packet)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(packet.version);
                writer.Write((byte)(packet.sequence ? 1 : 0));
                writer.Write(packet.data_length_bytes);
                writer.Write(packet.list_data_length_bytes);
                writer.Write(packet.data ?? Array.Empty<byte>(), 0, packet.data_length_bytes);
                writer.Write(packet.list_data ?? Array.Empty<byte>(), 0, packet.list_data_length_bytes);
                return ms.ToArray();
            }
        }
    }
}
