using System.IO;

namespace SMU.Model
{
    /// <summary>
    /// A little-endian reader of structures written with the given packing: each 4-byte field
    /// starts at a multiple of min(4, packing) from the start of the stream (packing 1 reads the
    /// fields back to back).
    /// </summary>
    public class BinaryReaderExtended : BinaryReader
    {
        public BinaryReaderExtended(Stream input, int packing) : base(input)
        {
            Packing = packing;
        }

        public int Packing { get; private set; }

        private void Align(int size)
        {
            int alignment = System.Math.Min(size, Packing);
            if (alignment > 1)
            {
                long offset = BaseStream.Position % alignment;
                if (offset != 0)
                {
                    BaseStream.Position += alignment - offset;
                }
            }
        }

        public override int ReadInt32()
        {
            Align(4);
            return base.ReadInt32();
        }

        public override uint ReadUInt32()
        {
            Align(4);
            return base.ReadUInt32();
        }

        public override float ReadSingle()
        {
            Align(4);
            return base.ReadSingle();
        }
    }
}
