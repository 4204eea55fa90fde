/*
 * Packs and unpacks motion-test packet fields in a 16-bit and a 32-bit word, and holds device data
 * for timing capture, drive monitoring, history entries and memory blocks. Each AT_ class keeps
 * data1 and data2, and its properties read or write bit ranges in them with masks and shifts.
 * Data1 and Data2 move the raw words to and from the packet. Flag setters clear their bit, set it
 * again when the value is true, and leave all other bits as they were. ECATPacketTimingData
 * decodes packed timing words one at a time, and ECATMonitorPack turns a list of watched objects
 * into the three-byte index table.
 */
using System;

namespace USB_VCP
{
    /// <summary>
    /// Packet class for motion test
    /// </summary>
    public class AT_MOTION_DATA
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AT_MOTION_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        /// <summary>
        /// data1 layout: ReadWrite in bit 15, TestMotion in bit 14, SamplingPeriod in bits 8 to 11
        /// and Position in bits 0 to 7. The SamplingPeriod setter keeps only 4 bits, so only 0 to
        /// 15 survive; a value of 17 is stored as 1.
        /// </summary>
        private ushort data1;
        /// <summary>
        /// data2 layout: Speed in the upper 16 bits, AccDec in the lower 16. Example: Speed 0x1234
        /// and AccDec 0x0056 give 0x12340056. Data2 exposes the word as an int, so a Speed of
        /// 0x8000 or more reads back negative.
        /// </summary>
        private uint data2;

        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public ushort Data1 { get { return data1; } set { data1 = value; } }
        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public int Data2 { get { return (int)data2; } set { data2 = (uint)value; } }

        /// <summary>
        /// Flag whether it is test motion
        /// </summary>
        public bool ReadWrite { get { return (data1 & 0x8000) != 0; } set { data1 = (ushort)((value) ? ((data1 & ~0x8000) | 0x8000) : (data1 & ~0x8000)); } }
        /// <summary>
        /// Flag whether it is test motion
        /// </summary>
        public bool TestMotion { get { return (data1 & 0x4000) != 0; } set { data1 = (ushort)((value) ? ((data1 & ~0x4000) | 0x4000) : (data1 & ~0x4000)); } }

        /// <summary>
        /// Time period for resending reference data : 0 to 1000 (0 = none, 1~1000 = 0.1~100ms)
        /// </summary>
        public byte SamplingPeriod { get { return (byte)((data1 & 0x0F00) >> 8); } set { data1 = (ushort)((data1 & ~0x0F00) | ((value & 0x0F) << 8)); } }

        /// <summary>
        /// Target position
        /// </summary>
        public char Position { get { return (char)(data1 & 0x0FF); } set { data1 = (ushort)((data1 & ~0x0FF) | (value & 0x0FF)); } }

        /// <summary>
        /// Target speed
        /// </summary>
        public ushort Speed { get { return (ushort)((data2 & 0xFFFF0000U) >> 16); } set { data2 = (data2 & 0x0000FFFF) | ((value & 0x0FFFFU) << 16); } }

        /// <summary>
        /// Target acceleration or deceleration
        /// </summary>
        public ushort AccDec { get { return (ushort)(data2 & 0x0FFFF); } set { data2 = (uint)((data2 &0xFFFFFFFFFFFF0000) | (value & 0x0FFFFU)); } }
    }

    /// <summary>
    /// Packet class for configuring motion tester
    /// </summary>
    public class AT_CONFIG_DATA
    {
        /// <summary>
        /// Stands for bit 14 of data1: clear for VEL_WN, set for POS_KP.
        /// </summary>
        public enum CONFIGTYPE : int
        {
            VEL_WN = 0,
            POS_KP = 1,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AT_CONFIG_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        /// <summary>
        /// data1 layout: ReadWrite in bit 15, ConfigType in bit 14 and ConfigData1 in bits 0 to 13.
        /// data2 is ConfigData2 taken whole.
        /// </summary>
        private ushort data1;
        private uint data2;

        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public ushort Data1 { get { return data1; } set { data1 = value; } }
        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public int Data2 { get { return (int)data2; } set { data2 = (uint)value; } }

        /// <summary>
        /// Flag whether it is test motion
        /// </summary>
        public bool ReadWrite { get { return (data1 & 0x8000) != 0; } set { data1 = (ushort)((value) ? ((data1 & ~0x8000) | 0x8000) : (data1 & ~0x8000)); } }

        /// <summary>
        /// Any ConfigType other than VEL_WN sets bit 14, and a set bit always reads back as POS_KP.
        /// </summary>
        public CONFIGTYPE ConfigType { get { return ((data1 & 0x4000) == 0) ? CONFIGTYPE.VEL_WN : CONFIGTYPE.POS_KP; } set { data1 = (ushort)((value != 0) ? ((data1 & ~0x4000) | 0x4000) : (data1 & ~0x4000)); } }
        /// <summary>
        /// Holds 0 to 16383; higher bits of an assigned value are dropped. Example: data1 0xC005
        /// reads as ReadWrite true, POS_KP and ConfigData1 5.
        /// </summary>
        public ushort ConfigData1 { get { return (ushort)(data1 & 0x3FFF); } set { data1 = (ushort)((data1 & ~0x3FFF) | (value & 0x3FFF)); } }
        public uint ConfigData2 { get { return (uint)data2; } set { data2 = value; } }
    }

    /// <summary>
    /// Packet class for controlling ATControl or functionTest of C3Mini
    /// </summary>
    public class AT_CONTROL_DATA
    {
        /// <summary>
        /// Decoded by ATStatus from bits 1 and 2 of data1; all four 2-bit values have names.
        /// </summary>
        public enum ATSTATUS : int
        {
            IDLE    = 0,
            BUSY    = 1,
            HOLD    = 2,
            ERROR   = 3,
        }

        /// <summary>
        /// Masks for the low half of data2: single flags in bits 0 to 3 and bit 6, and the two-bit
        /// AH field in bits 4 and 5.
        /// </summary>
        private const uint ATCONTROL_AE = 0x00000001;
        private const uint ATCONTROL_JS = 0x00000002;
        private const uint ATCONTROL_AS = 0x00000004;
        private const uint ATCONTROL_TS = 0x00000008;
        private const uint ATCONTROL_AH = 0x00000030;
        private const uint ATCONTROL_AR = 0x00000040;
        /// <summary>
        /// Same layout as the low half moved up 16 bits, so MAE pairs with AE, MAH with AH, and so
        /// on.
        /// </summary>
        private const uint ATCONTROL_MAE = 0x00010000;
        private const uint ATCONTROL_MJS = 0x00020000;
        private const uint ATCONTROL_MAS = 0x00040000;
        private const uint ATCONTROL_MTS = 0x00080000;
        private const uint ATCONTROL_MAH = 0x00300000;
        private const uint ATCONTROL_MAR = 0x00400000;

        /// <summary>
        /// Constructor
        /// </summary>
        public AT_CONTROL_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        /// <summary>
        /// data1 is written only through Data1 and read only through ATReady (bit 0) and ATStatus
        /// (bits 1 and 2). Example: 0x0005 reads as ready with status HOLD.
        /// </summary>
        ushort data1;
        /// <summary>
        /// data2 holds both flag halves. Example: AH = 2 stores 0x20 and MAH = 3 stores 0x300000;
        /// setters keep only the low two bits of the value.
        /// </summary>
        uint data2;

        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public ushort Data1 { set { data1 = value; } }
        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public int Data2 { get { return (int)data2; } set { data2 = (uint)value; } }

        /// <summary>
        /// Flag whether ATControl proram is available
        /// </summary>
        public bool ATReady { get { return (data1 & 0x0001) != 0; } }
        /// <summary>
        /// ATControl program status
        /// </summary>
        public ATSTATUS ATStatus { get { return (ATSTATUS)((data1 >> 1) & 0x0003); } }

        /// <summary>
        /// Flag whether it is executing reference error test
        /// </summary>
        public bool AE { get { return (data2 & ATCONTROL_AE) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_AE) | ATCONTROL_AE : (data2 & ~ATCONTROL_AE)); } }
        /// <summary>
        /// Flag whether it is executing jerky speed test
        /// </summary>
        public bool JS { get { return (data2 & ATCONTROL_JS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_JS) | ATCONTROL_JS : (data2 & ~ATCONTROL_JS)); } }
        /// <summary>
        /// Flag whether it is executing active speed test
        /// </summary>
        public bool AS { get { return (data2 & ATCONTROL_AS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_AS) | ATCONTROL_AS : (data2 & ~ATCONTROL_AS)); } }
        /// <summary>
        /// Flag whether it is executing transient speed test
        /// </summary>
        public bool TS { get { return (data2 & ATCONTROL_TS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_TS) | ATCONTROL_TS : (data2 & ~ATCONTROL_TS)); } }
        /// <summary>
        /// Control information of speed test
        /// </summary>
        public byte AH { get { return (byte)((data2 & ATCONTROL_AH) >> 4); } set { data2 = (uint)((data2 & ~ATCONTROL_AH) | ((value & 0x03) << 4)); } }
        /// <summary>
        /// Flag whether it is executing reference kinematics test
        /// </summary>
        public bool AR { get { return (data2 & ATCONTROL_AR) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_AR) | ATCONTROL_AR : (data2 & ~ATCONTROL_AR)); } }

        /// <summary>
        /// Flag whether abort request of executing reference speed kinematics test
        /// </summary>
        public bool MAE { get { return (data2 & ATCONTROL_MAE) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_MAE) | ATCONTROL_MAE : (data2 & ~ATCONTROL_MAE)); } }
        /// <summary>
        /// Flag whether abort request of jerky speed test
        /// </summary>
        public bool MJS { get { return (data2 & ATCONTROL_MJS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_MJS) | ATCONTROL_MJS : (data2 & ~ATCONTROL_MJS)); } }
        /// <summary>
        /// Flag whether abort request of executing active speed test
        /// </summary>
        public bool MAS { get { return (data2 & ATCONTROL_MAS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_MAS) | ATCONTROL_MAS : (data2 & ~ATCONTROL_MAS)); } }
        /// <summary>
        /// Flag whether it is executing transient speed test
        /// </summary>
        public bool MTS { get { return (data2 & ATCONTROL_MTS) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_MTS) | ATCONTROL_MTS : (data2 & ~ATCONTROL_MTS)); } }
        /// <summary>
        /// Control information of speed test
        /// </summary>
        public byte MAH { get { return (byte)((data2 & ATCONTROL_MAH) >> 20); } set { data2 = (uint)((data2 & ~ATCONTROL_MAH) | ((value & 0x03) << 20)); } }
        /// <summary>
        /// Flag whether it is executing reference kinematics test
        /// </summary>
        public bool MAR { get { return (data2 & ATCONTROL_MAR) != 0; } set { data2 = (uint)(value ? (data2 & ~ATCONTROL_MAR) | ATCONTROL_MAR : (data2 & ~ATCONTROL_MAR)); } }
    }

    /// <summary>
    /// Finish packet class for motion tester
    /// </summary>
    public class AT_FINISH_DATA
    {
        /// <summary>
        /// Three-bit type code read from bits 13 to 15 of data1; only SPEED and POSITION have their
        /// own names.
        /// </summary>
        public enum DATATYPE : int
        {
            SPEED = 0,
            POSITION = 1,
            TYPE2 = 2,
            TYPE3 = 3,
            TYPE4 = 4,
            TYPE5 = 5,
            TYPE6 = 6,
            TYPE7 = 7,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AT_FINISH_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        /// <summary>
        /// data1 layout: ATReady in bit 0, status in bits 1 and 2, BufferEmpty in bit 8, BufferFull
        /// in bits 9 and 10 (0 to 3), BufferOverflow in bit 11 and Type in bits 13 to 15. Bits 3 to
        /// 7 and bit 12 are not read.
        /// </summary>
        private ushort data1;
        /// <summary>
        /// data2 holds the reference value in the upper 16 bits and the feedback value in the lower
        /// 16, each read as signed. Example: 0xFFFE0003 gives ReferenceData -2 and FeedbackData 3.
        /// </summary>
        private uint data2;

        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public ushort Data1 { set { data1 = value; } }
        /// <summary>
        /// Data to control ATControl program
        /// </summary>
        public int Data2 { set { data2 = (uint)value; } }

        /// <summary>
        /// Flag whether ATControl proram is available
        /// </summary>
        public bool ATReady { get { return (data1 & 0x0001) != 0; } }
        /// <summary>
        /// Data type in the buffer
        /// </summary>
        public byte ATStatus { get { return (byte)((data1 >> 1) & 0x003); } }

        /// <summary>
        /// Flag whether internal buffer is empty
        /// </summary>
        public bool BufferEmpty { get { return (data1 & 0x0100) != 0; } }
        /// <summary>
        /// Ratio of filled data in the internal buffer
        /// </summary>
        public byte BufferFull { get { return (byte)((data1 >> 9) & 0x03); } }
        /// <summary>
        /// Flag whether internal buffer is overflow
        /// </summary>
        public bool BufferOverflow { get { return (data1 & 0x0800) != 0; } }

        /// <summary>
        /// Data type in the internal buffer
        /// </summary>
        public DATATYPE Type { get { return (DATATYPE)((data1 >> 13) & 0x07); } set { data1 = (ushort)((data1 & ~0xE000) | (((byte)value & 0x07) << 13)); } }

        /// <summary>
        /// Reference data of finished motion
        /// </summary>
        public short ReferenceData { get { return (short)((data2 & 0xFFFF0000U) >> 16); } }
        /// <summary>
        /// Feedback data of finished motion
        /// </summary>
        public short FeedbackData { get { return (short)(data2 & 0x0FFFF); } }
    }

    /// <summary>
    /// Packet received from SentWithTimingData() command
    /// </summary>
    public class ECATPacketTimingData
    {
        /// <summary>
        /// Size of the preallocated TimingData array; at most this many nonzero words can be stored
        /// between calls to Clear.
        /// </summary>
        public const byte MAX_DATA_COUNT = 15;

        /// <summary>
        /// One decoded timing word; its public fields are overwritten in place by SetData.
        /// </summary>
        public class TIMING_DATA
        {
            /// <summary>
            /// True when type and sync difference are both zero, whatever uEventDiff and uSyncCnt
            /// hold.
            /// </summary>
            public bool IsEmpty { get { return (nType == 0 && nSyncDiff == 0); } }

            public UInt16 uEventDiff;
            public Int16 nSyncDiff;
            public byte nType;
            public byte uSyncCnt;

            /// <summary>
            /// Values of nType: a DC sync packet on time, repeated in one cycle or overlapping the
            /// next cycle, or an SM event packet.
            /// </summary>
            public enum eTYPE { DCSYNC_NORMAL, DCSYNC_DUPLICATED, DCSYNC_OVERLAPPED, SYNC_EVENT }
        }

        public TIMING_DATA[] TimingData { get; private set; }
        /// <summary>
        /// Number of leading TimingData entries filled since the last Clear.
        /// </summary>
        public uint nTimingDataCount { get; private set; }

        public ECATPacketTimingData()
        {
            // Entries are created once and reused, so decoding never allocates.
            TimingData = new TIMING_DATA[MAX_DATA_COUNT];
            for (int i = 0; i < MAX_DATA_COUNT; i++)
                TimingData[i] = new TIMING_DATA();
            nTimingDataCount = 0;
        }

        public void Clear()
        {
            // Only the count is reset; old entries keep their values until SetData overwrites
            // them.
            nTimingDataCount = 0;
        }

        public void SetData(UInt32 data)
        {
            // A zero word is skipped and does not advance the count.
            if (data != 0)
            {
                uint cnt = nTimingDataCount;
                ++nTimingDataCount;
                // Word layout: bits 0 to 13 event difference, bits 14 to 26 a 13-bit signed sync
                // difference, bits 27 and 28 type, and bits 29 to 31 sync count.
                TimingData[cnt].uEventDiff = (UInt16)(data & 0x00003FFF);
                TimingData[cnt].nType = (byte)((data >> 27) & 0x03);
                TimingData[cnt].uSyncCnt = (byte)((data >> 29) & 0x07);
                // Bit 12 of the extracted field is its sign, so values above 0x0FFF get the top
                // four bits filled. Example: 0x1FFF becomes -1 and 0x1000 becomes -4096.
                Int16 sdiff = (Int16)((data >> 14) & 0x00001FFF);
                if (sdiff > 0x0FFF)
                    sdiff = (Int16)(sdiff | 0xF000);
                TimingData[cnt].nSyncDiff = sdiff;
            }
        }
    }


    /// <summary>
    /// One watched object, identified by ID and Subindex; Value and nValueLength are filled in
    /// after construction.
    /// </summary>
    public class ECATOBJECT_MONITOR
    {
        public readonly UInt16 ID;
        public readonly byte Subindex;
        public readonly bool bShowHexValue;
        public readonly bool isCmd;
        /// <summary>
        /// Width in bits that ToString uses to choose the number of hex digits; it stays 0 until
        /// assigned.
        /// </summary>
        public UInt16 nValueLength;
        public string Name;
        public int Value;

        public ECATOBJECT_MONITOR(UInt16 id, byte subindex, bool bHex, bool bCmd, string name)
        {
            ID = id;
            Subindex = subindex;
            bShowHexValue = bHex;
            isCmd = bCmd;
            nValueLength = 0;
            Name = name;
            Value = 0;
        }

        public override string ToString()
        {
            // Example: Value 0x1F shows as 0x1F with nValueLength 8, as 0x001F with 16, and as
            // 0x0000001F otherwise. Without bShowHexValue it shows as 31.
            if (bShowHexValue)
            {
                if (nValueLength == 8) return string.Format("0x{0:X2}", Value);
                else if (nValueLength == 16) return string.Format("0x{0:X4}", Value);
                else return string.Format("0x{0:X8}", Value);
            }
            else
            {
                return string.Format("{0}", Value);
            }
        }
    }

    public class ECATMonitorPack
    {
        /// <summary>
        /// Capacity of the index table; AssignNewObjects writes three bytes per object, so it holds
        /// at most this many objects.
        /// </summary>
        public const byte MAX_WATCH_OBJECTS_CNT = 10;

        public byte AlStatus { get; set; }
        public UInt16 ControlWord { get; set; }
        public UInt16 StatusWord { get; set; }
        public SByte ModeofOp { get; set; }
        public SByte ModeofDp { get; set; }
        public UInt16 ErrorCode { get; set; }
        public UInt32 DigitalInput { get; set; }
        public UInt32 DigitalOutput { get; set; }

        /// <summary>
        /// Starts as an empty array and is replaced as a whole by AssignNewObjects; it is never
        /// null.
        /// </summary>
        public ECATOBJECT_MONITOR[] Objects { get; private set; }

        /// <summary>
        /// Three bytes per watched object: ID low byte, ID high byte, then subindex. Example: ID
        /// 0x6041 with subindex 0 gives 41 60 00.
        /// </summary>
        private byte[] buffObjID;
        /// <summary>
        /// Returns the internal array itself, so a later AssignNewObjects call changes what a
        /// caller already holds.
        /// </summary>
        public byte[] ObjectsIndex { get { return buffObjID; } }

        public ECATMonitorPack()
        {
            AlStatus = 0;
            ControlWord = 0;
            StatusWord = 0;
            ModeofOp = 0;
            ModeofDp = 0;
            ErrorCode = 0;
            DigitalInput = 0;
            DigitalOutput = 0;

            Objects = new ECATOBJECT_MONITOR[0];
            buffObjID = new byte[MAX_WATCH_OBJECTS_CNT * 3];
            for (int i = 0; i < buffObjID.Length; i++)
                buffObjID[i] = 0;
        }

        public void AssignNewObjects(ECATOBJECT_MONITOR[] newobjects)
        {
            // Zeroed first so entries from a longer earlier list do not remain behind a shorter
            // new one. A null or empty argument leaves an all-zero table and an empty Objects.
            for (int i = 0; i < buffObjID.Length; i++)
                buffObjID[i] = 0;

            if (newobjects != null && newobjects.Length > 0)
            {
                // The caller's array is kept as is, not copied.
                Objects = newobjects;

                for (int i = 0; i < newobjects.Length && i < MAX_WATCH_OBJECTS_CNT; i++)
                {
                    buffObjID[i * 3] = (byte)(newobjects[i].ID & 0xFF);
                    buffObjID[i * 3 + 1] = (byte)((newobjects[i].ID >> 8) & 0xFF);
                    buffObjID[i * 3 + 2] = newobjects[i].Subindex;
                }
            }
            else
            {
                Objects = new ECATOBJECT_MONITOR[0];
            }
        }

    }

    public class HISTORY_ITEM
    {
        public byte Category;
        public byte Index;
        public UInt16 Code;
        public UInt16 CodeType;
        public TimeSpan CurrTime;
        public TimeSpan LifeTime;
        public UInt32[] Data;

        public HISTORY_ITEM()
        {
            // Data starts as an empty array, so readers can enumerate it without a null check.
            Data = new UInt32[0];
        }
    }

    public class MEMORY_DATA_BLOCK
    {
        public UInt32 Address = 0;
        public UInt32 Length = 0;
        /// <summary>
        /// Starts as an empty array rather than null, matching the zero Length.
        /// </summary>
        public byte[] data = new byte[0];
    }
}
