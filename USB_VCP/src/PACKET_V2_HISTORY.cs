using System;

namespace USB_VCP
{
    /// <summary>
    /// History entry: category 4, index 5, code 6-7, code type 8, current time 10-13, lifetime
    /// 14-17, and five 32-bit values at 18, 22, 26, 30 and 34. Byte 9 is not read.
    /// </summary>
    public class PACKET_V2_HISTORY : PACKET_V2_BASE
    {
        /// <summary>
        /// Categoty Offset
        /// </summary>
        protected const byte OFFSET_CATEGORY = OFFSET_DATA;

        /// <summary>
        /// Index Offset
        /// </summary>
        protected const byte OFFSET_INDEX = OFFSET_DATA + 1;

        /// <summary>
        /// Code Offset
        /// </summary>
        protected const byte OFFSET_CODE = OFFSET_DATA + 2;

        /// <summary>
        /// Codetype Offset
        /// </summary>
        protected const byte OFFSET_CODETYPE = OFFSET_DATA + 4;

        /// <summary>
        /// Current Time Offset
        /// </summary>
        protected const byte OFFSET_CURRTIME = OFFSET_DATA + 6;

        /// <summary>
        /// Life Time Offset
        /// </summary>
        protected const byte OFFSET_LIFETIME = OFFSET_DATA + 10;

        /// <summary>
        /// History Value Data1 Offset
        /// </summary>
        protected const byte OFFSET_DATA1 = OFFSET_DATA + 14;

        /// <summary>
        /// History Value Data2 Offset
        /// </summary>
        protected const byte OFFSET_DATA2 = OFFSET_DATA + 18;

        /// <summary>
        /// History Value Data3 Offset
        /// </summary>
        protected const byte OFFSET_DATA3 = OFFSET_DATA + 22;

        /// <summary>
        /// History Value Data4 Offset
        /// </summary>
        protected const byte OFFSET_DATA4 = OFFSET_DATA + 26;

        /// <summary>
        /// History Value Data5 Offset
        /// </summary>
        protected const byte OFFSET_DATA5 = OFFSET_DATA + 30;

        /// <summary>
        /// Get History List
        /// </summary>
        public const byte CMD_GET_HISTORY = 0x21; // 33

        /// <summary>
        /// Clear History List
        /// </summary>
        public const byte CMD_CLEAR_HISTORY = 0x22; // 34

        private readonly UInt32[] historydata;

        public PACKET_V2_HISTORY()
            : base()
        {

            historydata = new UInt32[5] { 0, 0, 0, 0, 0 };
        }

        public PACKET_V2_HISTORY(PACKET_V2_BASE frame)
            : base(frame)
        {
            this.historydata = new UInt32[5] { 0, 0, 0, 0, 0 };
            // The five values are read here once, and only for a CMD_GET_HISTORY reply with code
            // type 2. Otherwise HistoryData stays all zero, and it never re-reads the frame later.
            if ( Command == CMD_GET_HISTORY && CodeType == 0x02)
            {
                for (int i = 0; i < 5; i++)
                {
                    this.historydata[i] = ReadFrameDataUint32(OFFSET_DATA1 + (i*4));
                }
            }
        }

        public byte Category
        {
            get { return ReadFrameDataUint8(OFFSET_CATEGORY); }
            set { WriteFrameDataUint8(OFFSET_CATEGORY, value); }
        }

        public byte Index
        {
            get { return ReadFrameDataUint8(OFFSET_INDEX); }
            set { WriteFrameDataUint8(OFFSET_INDEX, value); }
        }

        public UInt16 Code
        {
            get { return ReadFrameDataUint16(OFFSET_CODE); }
        }

        public byte CodeType
        {
            get { return ReadFrameDataUint8(OFFSET_CODETYPE); }
        }

        public TimeSpan CurrTime
        {
            // Whole seconds: 3661 gives 01:01:01.
            get { return TimeSpan.FromSeconds((double)ReadFrameDataUint32(OFFSET_CURRTIME)); }
        }

        public TimeSpan Lifetime
        {
            get { return TimeSpan.FromSeconds((double)ReadFrameDataUint32(OFFSET_LIFETIME)); }
        }

        /// <summary>
        /// Returns the array itself, not a copy.
        /// </summary>
        public UInt32[] HistoryData
        {
            get { return historydata; }
        }

    }
}
