/*
 * Decodes two packed status words into flags and fields. The setters store the raw 16-bit and
 * 32-bit words, and the getters extract bit ranges from them on each read.
 */
namespace USB_VCP
{
    public class AT_FINISH_DATA
    {
        public enum DATATYPE
        {
            SPEED = 0,
            POSITION,
            TYPE2,
            TYPE3,
            TYPE4,
            TYPE5,
            TYPE6,
            TYPE7
        }

        private ushort data1;
        private uint data2;

        public AT_FINISH_DATA()
        {
            this.data1 = (ushort)0;
            this.data2 = (uint)0;
        }

        public ushort Data1 { set => this.data1 = value; }
        public int Data2 { set => this.data2 = (uint)value; }

        public bool ATReady { get => (this.data1 & (ushort)0x01) != 0; }
        /// <summary>
        /// ATStatus is bits 1-2 of data1. For example, data1 0x0006 gives 3.
        /// </summary>
        public byte ATStatus { get => (byte)((this.data1 >> 1) & (ushort)0x03); }

        public bool BufferEmpty { get => (this.data1 & (ushort)0x100) != 0; }
        public byte BufferFull { get => (byte)((this.data1 >> 9) & (ushort)0x3); }

        public bool BufferOverflow { get => (this.data1 & (ushort)0x0800) != 0; }

        public DATATYPE Type
        {
            get => (DATATYPE)((this.data1 >> 13) & (ushort)0x07);
            // Clears bits 13-15 and then ORs in the low three bits of the enum, so the other bits
            // of data1 keep their value.
            set => this.data1 = (ushort)((this.data1 & ~(ushort)0xE000) | (((ushort)value & (ushort)0x07) << 13));
        }

        /// <summary>
        /// ReferenceData is the upper 16 bits of data2 and FeedbackData the lower 16, each read as
        /// signed. For example, 0xFFFF0001 gives -1 and 1.
        /// </summary>
        public short ReferenceData { get => (short)((this.data2 & 0xFFFF0000) >> 16); }
        public short FeedbackData { get => (short)(this.data2 & (uint)0xFFFF); }
    }
}
