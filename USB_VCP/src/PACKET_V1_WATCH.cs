/*
 * Defines the motion-object layouts: a full description of one object with range, current and
 * default values, single object read, write and reset, and a watch returning up to fifteen values
 * at once. Requests set an object ID or ID list, and the reply is decoded by wrapping the received
 * frame in the same class. 32-bit values are read unsigned and cast to Int32, so 0xFFFFFFFF reads
 * as -1.
 */
using System;

namespace USB_VCP
{
    #region CMD_OBJINFO_MOTION
    public class PACKET_V1_OBJINFO : PACKET_V1_BASE
    {
        /// <summary>
        /// The request sets the ID at 4–5; the reply adds a 16-bit index and attribute at 6–9 and
        /// four signed 32-bit values at 10, 14, 18 and 22, ending at byte 25.
        /// </summary>
        protected const byte OFFSET_ID = 4;             /* UINT16 */
        protected const byte OFFSET_INDEX = 6;          /* UINT16 */
        protected const byte OFFSET_ATTR = 8;           /* UINT16 */
        protected const byte OFFSET_MIN = 10;           /* UINT32 */
        protected const byte OFFSET_MAX = 14;           /* UINT32 */
        protected const byte OFFSET_VALUE = 18;         /* UINT32 */
        protected const byte OFFSET_DEFAULT = 22;       /* UINT32 */

        public const byte CMD_OBJINFO_MOTION = 0x21;

        public PACKET_V1_OBJINFO() { }

        public PACKET_V1_OBJINFO(PACKET_V1_BASE frame) :
            base(frame)
        {

        }

        public UInt16 ID
        {
            get => this.ReadFrameDataUint16(OFFSET_ID);
            set => this.WriteFrameDataUint16(OFFSET_ID, value);
        }
        public MOBJINFO ObjectInfo
        {
            get
            {
                MOBJINFO info = new MOBJINFO
                {
                    ObjectID  = this.ReadFrameDataUint16(OFFSET_ID),
                    Index     = this.ReadFrameDataUint16(OFFSET_INDEX),
                    Attribute = this.ReadFrameDataUint16(OFFSET_ATTR),
                    RangeMin  = (Int32)this.ReadFrameDataUint32(OFFSET_MIN),
                    RangeMax  = (Int32)this.ReadFrameDataUint32(OFFSET_MAX),
                    Value     = (Int32)this.ReadFrameDataUint32(OFFSET_VALUE),
                    DefaultValue = (Int32)this.ReadFrameDataUint32(OFFSET_DEFAULT)
                };
                return info;
            }
        }
    }
    #endregion CMD_OBJINFO_MOTION

    #region CMD_READ & CMD_WRITE & CMD_RESET & CMD_WRITE2
    public class PACKET_V1_OBJECT : PACKET_V1_BASE
    {
        /// <summary>
        /// All four commands share this layout: ID at 4–5, signed value at 6–9 and a result byte at
        /// 10.
        /// </summary>
        protected const byte OFFSET_ID = 4;             /* UINT16 */
        protected const byte OFFSET_VALUE = 6;          /* UINT32 */
        protected const byte OFFSET_RESULT = 10;        /* UINT8 */

        public const byte   CMD_READ    = 0x11;
        public const byte   CMD_WRITE   = 0x12;
        public const byte   CMD_RESET   = 0x13;
        public const byte   CMD_WRITE2  = 0x14;

        public PACKET_V1_OBJECT() { }

        public PACKET_V1_OBJECT(PACKET_V1_BASE frame) : 
            base(frame)
        {

        }

        public UInt16 ID
        {
            get => this.ReadFrameDataUint16(OFFSET_ID);
            set => this.WriteFrameDataUint16(OFFSET_ID, value);
        }
        /// <summary>
        /// Written through WriteFrameDataInt32 and read back through a cast, so a value such as -5
        /// round-trips unchanged.
        /// </summary>
        public int  Value
        {
            get => (Int32)this.ReadFrameDataUint32(OFFSET_VALUE);
            set => this.WriteFrameDataInt32(OFFSET_VALUE, value);
        }
        public byte Result => this.ReadFrameDataUint8(OFFSET_RESULT);
    }
    #endregion CMD_READ & CMD_WRITE & CMD_RESET & CMD_WRITE2

    #region CMD_WATCH
    public class PACKET_V1_WATCH : PACKET_V1_BASE
    {
        /// <summary>
        /// The request ID list and the reply values both start at offset 4 and fill 60 bytes, 4–63.
        /// </summary>
        protected const byte OFFSET_PACK = 4;        /* UINT32[15] */
        protected const byte OFFSET_INDEX = 6;          /* UINT16[15] */
        protected const byte OFFSET_VALUE = 4;

        public const byte   CMD_WATCH_OBJECT = 0x30;
        public const byte   MAX_WATCH_COUNT = 15;

        public PACKET_V1_WATCH() { }

        public PACKET_V1_WATCH(PACKET_V1_BASE frame) :
            base(frame)
        {

        }

        /// <summary>
        /// Value i sits at 4 + 4*i, e.g. index 14 reads 60–63; indexes of 15 or more return 0.
        /// </summary>
        public int GetValue(byte index)
        {
            return (index < MAX_WATCH_COUNT)
                ? (int)this.ReadFrameDataUint32(OFFSET_VALUE + 4 * (index))
                : 0;
        }
        public int[] GetValues()
        {
            int[] values = new int[MAX_WATCH_COUNT];
            for (int i = 0; i < MAX_WATCH_COUNT; i++)
                values[i] = (int)this.ReadFrameDataUint32(OFFSET_VALUE + 4 * (i));

            return values;
        }

        /// <summary>
        /// Always copies 4 * 15 = 60 bytes, so src must hold at least that many or Buffer.BlockCopy
        /// throws; each ID entry takes four bytes.
        /// </summary>
        public void WriteObjectIDBuffer(byte[] src)
            => WriteFrameDataBuffer(src, 0, OFFSET_PACK, 4 * MAX_WATCH_COUNT);
    }
    #endregion CMD_WATCH
}
