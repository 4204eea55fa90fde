using System;

namespace USB_VCP
{
    /// <summary>
    /// Request and reply use the same data area with different layouts. The request holds 10
    /// entries of 3 bytes (2-byte index, 1-byte subindex) from byte 4, and
    /// OFFSET_WATCH_INDEX/SUBINDEX describe the first entry only. The reply packs status fields
    /// from byte 4 and watch values from byte 21.
    /// </summary>
    public class PACKET_V2_ETHERCAT_WATCH : PACKET_V2_BASE
    {
        /// <summary>
        /// Watch Objects Command
        /// </summary>
        public const byte CMD_WATCH_OBJECTS = 0xB5;

        /// <summary>
        /// WATCH_OBJECT_MAX count
        /// </summary>
        public const byte MAX_WATCH_OBJECTS_CNT = 10;

        /// <summary>
        /// Watch Object Index
        /// </summary>
        protected const byte OFFSET_WATCH_INDEX = OFFSET_DATA;

        /// <summary>
        /// Watch Object Subindex
        /// </summary>
        protected const byte OFFSET_WATCH_SUBINDEX = OFFSET_DATA + 2;

        /// <summary>
        /// AL Status
        /// </summary>
        protected const byte OFFSET_WATCH_ALSTATUS = OFFSET_DATA + 0;

        /// <summary>
        /// Control Word
        /// </summary>
        protected const byte OFFSET_WATCH_CONTROLWORD = OFFSET_DATA + 1;

        /// <summary>
        /// Status Word
        /// </summary>
        protected const byte OFFSET_WATCH_STATUSWORD = OFFSET_DATA + 3;

        /// <summary>
        /// Mode Of Operation
        /// </summary>
        protected const byte OFFSET_WATCH_MODE_OP = OFFSET_DATA + 5;

        /// <summary>
        /// Mode Of Display
        /// </summary>
        protected const byte OFFSET_WATCH_MODE_DP = OFFSET_DATA + 6;

        /// <summary>
        /// Error Code
        /// </summary>
        protected const byte OFFSET_WATCH_ERRORCODE = OFFSET_DATA + 7;

        /// <summary>
        /// 4bytes Input (Object 0x2070)
        /// </summary>
        protected const byte OFFSET_WATCH_INPUT = OFFSET_DATA + 9;

        /// <summary>
        /// 4bytes Output (Object 0x2060)
        /// </summary>
        protected const byte OFFSET_WATCH_OUTPUT = OFFSET_DATA + 13;

        /// <summary>
        /// 4bytes MAX_WATCH_OBJECTS
        /// </summary>
        protected const byte OFFSET_WATCH_DATA = OFFSET_DATA + 17;

        public PACKET_V2_ETHERCAT_WATCH() : base() { }
        public PACKET_V2_ETHERCAT_WATCH(PACKET_V2_BASE frame) : base(frame) { }

        /// <summary>
        /// WATCH OBJECTS for inspecting motor
        /// </summary>
        /// <param name="buffID">index/subindex buffer of the watch objects (30 bytes)</param>
        public void SetObjectsIndex(byte[] buffID)
        {
            // buffID must hold at least 30 bytes or the copy throws; extra bytes are ignored.
            this.WriteFrameDataBuffer(buffID, 0, OFFSET_DATA, MAX_WATCH_OBJECTS_CNT * 3);
        }

        public byte AlStatus
        {
            get { return this.ReadFrameDataUint8(OFFSET_WATCH_ALSTATUS); }
        }

        public UInt16 ControlWord
        {
            get { return this.ReadFrameDataUint16(OFFSET_WATCH_CONTROLWORD); }
        }

        public UInt16 StatusWord
        {
            get { return this.ReadFrameDataUint16(OFFSET_WATCH_STATUSWORD); }
        }

        /// <summary>
        /// Raw byte read as signed: 0xFF gives -1.
        /// </summary>
        public sbyte ModeOfOp
        {
            get { return (sbyte)this.ReadFrameDataUint8(OFFSET_WATCH_MODE_OP); }
        }

        public sbyte ModeOfDisp
        {
            get { return (sbyte)this.ReadFrameDataUint8(OFFSET_WATCH_MODE_DP); }
        }

        public UInt16 ErrorCode
        {
            get { return this.ReadFrameDataUint16(OFFSET_WATCH_ERRORCODE); }
        }

        public UInt32 Input
        {
            get { return this.ReadFrameDataUint32(OFFSET_WATCH_INPUT); }
        }

        public UInt32 Output
        {
            get { return this.ReadFrameDataUint32(OFFSET_WATCH_OUTPUT); }
        }

        /// <summary>
        /// Watch Value on Max 10 Objects
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Int32 GetData(uint index)
        {
            // An out-of-range index returns 0, the same as a real zero value. Value i sits at 21 +
            // 4*i, so index 9 ends at byte 60.
            if (index >= MAX_WATCH_OBJECTS_CNT) return 0;
            return (Int32)this.ReadFrameDataUint32(OFFSET_WATCH_DATA + (int)(index * 4));
        }
    }
}
