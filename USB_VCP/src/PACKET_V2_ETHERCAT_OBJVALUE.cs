/*
 * Packet for reading and writing EtherCAT object values. The layout is index at bytes 4-5,
 * subindex at 6, access result at 7, value length at 8-9, and the raw value from byte 10. Index,
 * Subindex and ValueLength are settable; AccessResult is read-only.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_ETHERCAT_OBJVALUE : PACKET_V2_BASE
    {
        /// <summary>
        /// Read Object Value Command
        /// </summary>
        public const byte CMD_READ_OBJ_VALUE = 0xB3;

        /// <summary>
        /// Write Object Value Command
        /// </summary>
        public const byte CMD_WRITE_OBJ_VALUE = 0xB4;

        /// <summary>
        /// INDEX Offset
        /// </summary>
        protected const byte OFFSET_OBJ_INDEX = OFFSET_DATA;

        /// <summary>
        /// SUBINDEX Offset
        /// </summary>
        protected const byte OFFSET_OBJ_SUBINDEX = OFFSET_DATA + 2;

        /// <summary>
        /// ACCESS RESULT Offset
        /// </summary>
        protected const byte OFFSET_ACCESS_RESULT = OFFSET_DATA + 3;

        /// <summary>
        /// VALUE LENGTH Offset
        /// </summary>
        protected const byte OFFSET_RW_LENGTH = OFFSET_DATA + 4;

        /// <summary>
        /// READWIRTE DATA Offset
        /// </summary>
        protected const byte OFFSET_RW_BUFFER = OFFSET_DATA + 6;


        public PACKET_V2_ETHERCAT_OBJVALUE() : base() { }
        public PACKET_V2_ETHERCAT_OBJVALUE(PACKET_V2_BASE frame) : base(frame) { }

        public UInt16 Index
        {
            get { return this.ReadFrameDataUint16(OFFSET_OBJ_INDEX); }
            set { this.WriteFrameDataUint16(OFFSET_OBJ_INDEX, value); }
        }

        public byte Subindex
        {
            get { return this.ReadFrameDataUint8(OFFSET_OBJ_SUBINDEX); }
            set { this.WriteFrameDataUint8(OFFSET_OBJ_SUBINDEX, value); }
        }

        public byte AccessResult
        {
            get { return this.ReadFrameDataUint8(OFFSET_ACCESS_RESULT); }
        }

        public UInt16 ValueLength
        {
            get { return this.ReadFrameDataUint16(OFFSET_RW_LENGTH); }
            set { this.WriteFrameDataUint16(OFFSET_RW_LENGTH, value); }
        }

        public byte[] Value
        {
            // Reads ValueLength from the frame, allocates that many bytes and copies them from
            // byte 10; for example, ValueLength 4 copies bytes 10-13. A length that reaches past
            // the end of the frame buffer makes BlockCopy throw.
            get { byte[] buff = new byte[ValueLength];
                this.ReadFrameDataBuffer(OFFSET_RW_BUFFER, buff, 0, ValueLength);
                return buff; }
            // Writes all of value from byte 10 but leaves ValueLength unchanged, so set
            // ValueLength separately for the getter to return the same size.
            set { this.WriteFrameDataBuffer(value, 0, OFFSET_RW_BUFFER, value.Length); }
        }
    }
}
