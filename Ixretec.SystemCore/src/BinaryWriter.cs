namespace Ixretec.SystemCore
{
    using System.IO;
    using System.Text;
    using static SimplifyIO;

    /// <summary>
    /// A custom binary writer with compression for smaller ints and slightly modified interface.
    /// </summary>
    public class BinaryWriter : System.IO.BinaryWriter
    {
        public BinaryWriter(Stream stream, bool leaveOpen) : base(stream, Encoding.UTF8, leaveOpen)
        {
        }

        // We slightly change the encoding format of normal binarywriter so that
        // the null encoding is 0 instead of 255. You can cast directly into an
        // uint which lets us store smaller ints as needed for count values.

        public override void Write(int i)
        {
            // The +1 offset matches BinaryReader.ReadInt32. The wrap for int.MaxValue is undone by
            // the reader's -1 in unchecked arithmetic.
            base.Write7BitEncodedInt(i + 1);
        }

        public override void Write(uint i)
        {
            // Written without an offset, and read back by ReadUInt32.
            base.Write7BitEncodedInt((int)i);
        }

        public override void Write(short i)
        {
            // The short is promoted to int before the +1, so -1 is stored as 0.
            base.Write7BitEncodedInt(i + 1);
        }

        public override void Write(ushort i)
        {
            base.Write7BitEncodedInt((int)i);
        }
    }
}
