/*
 * Defines the EtherCAT-side layouts: object dictionary browsing, object value read and write, a
 * combined watch of drive state plus up to ten objects, ESC register access and a timing dump.
 * Each class overlays request fields and reply fields on the same bytes after the command byte. A
 * request is built by setting the writable properties, and the reply is decoded by wrapping the
 * received frame in the same class and reading the rest. Fields are packed without padding.
 */
using System;

namespace USB_VCP
{
    #region GET_NEXT_OBJTINFO
    public class PACKET_V1_ETHERCAT_OBJDESC : PACKET_V1_BASE
    {
        /// <summary>
        /// The request puts index and subindex at 4–6; the reply adds type, length and access at
        /// 7–12 and a name string decoded from 13 up to index 62, at most 49 bytes.
        /// </summary>
        protected const byte OFFSET_OBJ_INDEX = 4;    /* UINT16 */
        protected const byte OFFSET_OBJ_SUBINDEX = 6; /* UINT8 */
        protected const byte OFFSET_DESC_TYPE = 7;    /* UINT16 */
        protected const byte OFFSET_DESC_LENGTH = 9;  /* UINT16 */
        protected const byte OFFSET_DESC_ACCESS = 11; /* UINT16 */
        protected const byte OFFSET_DESC_NAME = 13;   /* char[51] */

        public const byte CMD_GET_NEXT_OBJINFO = 0x91;
        public const byte CMD_GET_OBJ_DESC = 0x92;

        public PACKET_V1_ETHERCAT_OBJDESC() { }

        public PACKET_V1_ETHERCAT_OBJDESC(PACKET_V1_BASE frame):
            base(frame)
        {

        }

        public UInt16 Index
        {
            get => this.ReadFrameDataUint16(OFFSET_OBJ_INDEX);
            set => this.WriteFrameDataUint16(OFFSET_OBJ_INDEX, value);
        }

        public byte Subindex
        {
            get => this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX);
            set => this.WriteFrameDataUint8(OFFSET_OBJ_SUBINDEX, value);
        }

        /// <summary>
        /// Reads the same bytes as ObjectDesc, but stores the byte at offset 6 as MaxSubindex
        /// rather than Subindex.
        /// </summary>
        public ECATOBJ_INFO ObjectInfo
        {
            get
            {
                ECATOBJ_INFO info = new ECATOBJ_INFO
                {
                    Index     = this.ReadFrameDataUint16(OFFSET_OBJ_INDEX),
                    MaxSubindex = this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX),
                    ObjType    = this.ReadFrameDataUint16(OFFSET_DESC_TYPE),
                    Length  = this.ReadFrameDataUint16(OFFSET_DESC_LENGTH),
                    Access  = this.ReadFrameDataUint16(OFFSET_DESC_ACCESS),
                    Name    = this.ReadFrameDataString(OFFSET_DESC_NAME),
                };
                return info;
            }
        }
        public ECATOBJ_DESC ObjectDesc
        {
            get
            {
                ECATOBJ_DESC info = new ECATOBJ_DESC
                {
                    Index = this.ReadFrameDataUint16(OFFSET_OBJ_INDEX),
                    Subindex = this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX),
                    ObjType = this.ReadFrameDataUint16(OFFSET_DESC_TYPE),
                    Length  = this.ReadFrameDataUint16(OFFSET_DESC_LENGTH),
                    Access  = this.ReadFrameDataUint16(OFFSET_DESC_ACCESS),
                    Name    = this.ReadFrameDataString(OFFSET_DESC_NAME),
                };
                return info;
            }
        }
    }

    #endregion GET_NEXT_OBJTINFO

    #region READ_OBJ_VALUE & WRITE_OBJ_VALUE
    public class PACKET_V1_ETHERCAT_OBJVALUE : PACKET_V1_BASE
    {
        protected const byte OFFSET_OBJ_INDEX = 4;    /* UINT16 */
        protected const byte OFFSET_OBJ_SUBINDEX = 6; /* UINT8 */
        /// <summary>
        /// Reply layout: an access result byte at 7, a 16-bit byte count at 8–9, then that many
        /// value bytes from 10.
        /// </summary>
        protected const byte OFFSET_ACCESS_RESULT = 7;/* UINT8 */
        protected const byte OFFSET_RW_LENGTH = 8;    /* UINT16 */
        protected const byte OFFSET_RW_BUFFER = 10;   /* UINT8[] */

        public const byte CMD_READ_OBJ_VALUE = 0x94;
        public const byte CMD_WRITE_OBJ_VALUE = 0x95;

        public PACKET_V1_ETHERCAT_OBJVALUE() { }

        public PACKET_V1_ETHERCAT_OBJVALUE(PACKET_V1_BASE frame) : 
            base(frame)
        {

        }

        public UInt16 Index
        {
            get => this.ReadFrameDataUint16(OFFSET_OBJ_INDEX);
            set => this.WriteFrameDataUint16(OFFSET_OBJ_INDEX, value);
        }

        public byte Subindex
        {
            get => this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX);
            set => this.WriteFrameDataUint8(OFFSET_OBJ_SUBINDEX, value);
        }

        public byte AccessResult => this.ReadFrameDataUint8(OFFSET_ACCESS_RESULT);

        public UInt16 ValueLength
        {
            get => this.ReadFrameDataUint16(OFFSET_RW_LENGTH);
            set => this.WriteFrameDataUint16(OFFSET_RW_LENGTH, value);
        }

        /// <summary>
        /// The getter copies exactly ValueLength bytes from offset 10, e.g. ValueLength 4 returns
        /// bytes 10–13. The setter copies value.Length bytes but leaves ValueLength untouched, so
        /// set ValueLength as well for both to describe the same count.
        /// </summary>
        public byte[] Value
        {
            get
            {
                byte[] buf = new byte[ValueLength];
                ReadFrameDataBuffer(OFFSET_RW_BUFFER, buf, 0, ValueLength);
                return buf;
            }
            set => this.WriteFrameDataBuffer(value, 0, OFFSET_RW_BUFFER, value.Length);
        }
    }

    #endregion READ_OBJ_VALUE

    #region WATCH_OBJECTS
    public class PACKET_V1_ETHERCAT_WATCH : PACKET_V1_BASE
    {
        /// <summary>
        /// Request layout: object selectors packed three bytes each from offset 4, 30 bytes for ten
        /// objects. The reply reuses offset 4 onward for the state block below.
        /// </summary>
        protected const byte OFFSET_WATCH_INDEX = 4;    /* UINT16[10] */
        protected const byte OFFSET_WATCH_SUBINDEX = 6; /* UINT16[10] */

        /// <summary>
        /// Reply layout: AL status byte, 16-bit control and status words, two signed mode bytes, a
        /// 16-bit error code, 32-bit input and output images, then ten 32-bit watch values in bytes
        /// 21–60.
        /// </summary>
        protected const byte OFFSET_WATCH_ALSTATUS = 4;
        protected const byte OFFSET_WATCH_CONTROLWORD = 5;
        protected const byte OFFSET_WATCH_STATUSWORD = 7;
        protected const byte OFFSET_WATCH_MODE_OP = 9;
        protected const byte OFFSET_WATCH_MODE_DP = 10;
        protected const byte OFFSET_WATCH_ERRORCODE = 11;
        protected const byte OFFSET_WATCH_INPUT = 13;
        protected const byte OFFSET_WATCH_OUTPUT = 17;
        protected const byte OFFSET_WATCH_DATA = 21;

        public const byte CMD_WATCH_OBJECTS = 0x96;
        public const byte MAX_WATCH_OBJECTS_CNT = 10;

        public PACKET_V1_ETHERCAT_WATCH() { }

        public PACKET_V1_ETHERCAT_WATCH(PACKET_V1_BASE frame) : 
            base(frame)
        {

        }

        /// <summary>
        /// Always copies 30 bytes, so buffID must hold at least that many or Buffer.BlockCopy
        /// throws; bytes past 30 are ignored.
        /// </summary>
        public void SetObjectsIndex(byte[] buffID)
        {
            WriteFrameDataBuffer(buffID, 0, OFFSET_WATCH_INDEX, 3 * MAX_WATCH_OBJECTS_CNT);
        }

        public byte AlStatus => this.ReadFrameDataUint8(OFFSET_WATCH_ALSTATUS);
        public UInt16 ControlWord => this.ReadFrameDataUint16(OFFSET_WATCH_CONTROLWORD);
        public UInt16 StatusWord => this.ReadFrameDataUint16(OFFSET_WATCH_STATUSWORD);
        /// <summary>
        /// The raw byte is reinterpreted as signed, e.g. 0xFF reads as -1.
        /// </summary>
        public SByte ModeOfOp => (SByte)this.ReadFrameDataUint8(OFFSET_WATCH_MODE_OP);
        public SByte ModeOfDisp => (SByte)this.ReadFrameDataUint8(OFFSET_WATCH_MODE_DP);
        public UInt16 ErrorCode => this.ReadFrameDataUint16(OFFSET_WATCH_ERRORCODE);
        public UInt32 Input => this.ReadFrameDataUint32(OFFSET_WATCH_INPUT);
        public UInt32 Output => this.ReadFrameDataUint32(OFFSET_WATCH_OUTPUT);

        /// <summary>
        /// Value i sits at 21 + 4*i, e.g. i = 9 reads bytes 57–60; any index of 10 or more returns
        /// 0, which cannot be told apart from a real zero.
        /// </summary>
        public Int32 GetData(UInt32 index)
        {
            return (index < MAX_WATCH_OBJECTS_CNT)
                ? (Int32)this.ReadFrameDataUint32(OFFSET_WATCH_DATA + 4 * ((int)index))
                : 0;
        }
    }
    #endregion WATCH_OBJECTS

    #region READ_ESC_REG & WRITE_ESC_REG
    public class PACKET_V1_ETHERCAT_REGISTER : PACKET_V1_BASE
    {
        /// <summary>
        /// Request layout: a 16-bit register offset at 4–5, a byte count at 6, and register bytes
        /// from 7.
        /// </summary>
        protected const byte OFFSET_OFFSET = 4;         /* UINT16 */
        protected const byte OFFSET_LENGTH = 6;
        protected const byte OFFSET_REGDATA = 7;

        public const byte CMD_READ_ESC_REG = 0x97;
        public const byte CMD_WRITE_ESC_REG = 0x98;
        /// <summary>
        /// 62 - 6 = 56, so a full block occupies bytes 7 to 62.
        /// </summary>
        public const byte MAX_DATA_LENGTH = PACKET_DATA_LENGTH - 6;

        public PACKET_V1_ETHERCAT_REGISTER() { }

        public PACKET_V1_ETHERCAT_REGISTER(PACKET_V1_BASE frame) : 
            base(frame)
        {

        }

        /// <summary>
        /// The getter takes its copy size from the Length byte. The setter copies value.Length
        /// bytes without setting or clamping Length, so set Length too and keep value within 56
        /// bytes.
        /// </summary>
        public byte[] Data
        {
            get
            {
                byte[] buf = new byte[Length];
                ReadFrameDataBuffer(OFFSET_REGDATA, buf, 0, Length);
                return buf;
            }
            set => this.WriteFrameDataBuffer(value, 0, OFFSET_REGDATA, value.Length);
        }

        public UInt16 Offset
        {
            get => this.ReadFrameDataUint16(OFFSET_OFFSET);
            set => this.WriteFrameDataUint16(OFFSET_OFFSET, value);
        }

        public byte Length
        {
            get => this.ReadFrameDataUint8(OFFSET_LENGTH);
            // Clamps the count: 200 is stored as 56, while 20 is stored unchanged.
            set => this.WriteFrameDataUint8(OFFSET_LENGTH, (value < MAX_DATA_LENGTH) ? value : MAX_DATA_LENGTH);
        }
    }

    #endregion READ_ESC_REG & WRITE_ESC_REG

    #region PACKET TIMING
    public class PACKET_V1_ETHERCAT_PACKET_TIMING : PACKET_V1_BASE
    {
        protected const byte OFFSET_TIMINGDATA = 4;

        public const byte CMD_PACKET_TIMING = 0x99;

        /// <summary>
        /// (64 - 4) / 4 = 15 words. The last one, index 14, reads bytes 60–63, so this layout uses
        /// the full frame rather than stopping at PACKET_DATA_LENGTH. Indexes of 15 or more return
        /// 0 instead of throwing.
        /// </summary>
        public const byte MAX_DATA_COUNT = (PACKET_FRAME_LENGTH - OFFSET_TIMINGDATA) / 4;        /* 4 byte x 15 */

        public PACKET_V1_ETHERCAT_PACKET_TIMING() { }

        public PACKET_V1_ETHERCAT_PACKET_TIMING(PACKET_V1_BASE frame) :
            base(frame)
        {

        }

        public uint GetData(uint index)
            => (uint)((index < MAX_DATA_COUNT)
            ? this.ReadFrameDataUint32(OFFSET_TIMINGDATA + 4 * ((int)index))
            : 0);
    }
    #endregion PACKET TIMING
}
