using System;

namespace USB_VCP
{
    /// <summary>
    /// Object read/write frame: id 4-5, signed value 6-9, result 10.
    /// </summary>
    public class PACKET_V2_OBJECT : PACKET_V2_BASE
    {
        /// <summary>
        /// ID Offset
        /// </summary>
        protected const byte OFFSET_ID = OFFSET_DATA;

        /// <summary>
        /// Value Offset
        /// </summary>
        protected const byte OFFSET_VALUE = OFFSET_DATA + 2;

        /// <summary>
        /// Result Offset
        /// </summary>
        protected const byte OFFSET_RESULT = OFFSET_DATA + 6;

        /// <summary>
        /// Read Motor Object
        /// </summary>
        public const byte CMD_READ = 0x51; // 81

        /// <summary>
        /// Write Motor Object
        /// </summary>
        public const byte CMD_WRITE = 0x52; // 82

        /// <summary>
        /// Reset Motor Object
        /// </summary>
        public const byte CMD_RESET = 0x53; // 83

        public PACKET_V2_OBJECT() : base() { }
        
        public PACKET_V2_OBJECT(PACKET_V2_BASE frame) : base(frame) { }

        public UInt16 ID
        {
            get { return ReadFrameDataUint16(OFFSET_ID); }
            set { WriteFrameDataUint16(OFFSET_ID, value); }
        }

        /// <summary>
        /// Written as Int32 and read back as UInt32 cast to Int32, so negatives survive: -5 travels
        /// as 0xFFFFFFFB.
        /// </summary>
        public Int32 Value
        {
            get { return (Int32)ReadFrameDataUint32(OFFSET_VALUE); }
            set { WriteFrameDataInt32(OFFSET_VALUE, value); }
        }

        public byte Result
        {
            get { return ReadFrameDataUint8(OFFSET_RESULT); }
        }

    }
}
