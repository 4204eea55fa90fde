/*
 * Packet for reading and writing EtherCAT ESC registers. The layout is register offset at bytes
 * 4-5, data length at byte 6, and register data from byte 7.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_ETHERCAT_REGISTER : PACKET_V2_BASE
    {
        public const byte CMD_READ_ESC_REG = 0xB6;

        public const byte CMD_WRITE_ESC_REG = 0xB7;

        protected const byte OFFSET_OFFSET = OFFSET_DATA;

        protected const byte OFFSET_LENGTH = OFFSET_DATA + 2;

        protected const byte OFFSET_REGDATA = OFFSET_DATA + 3;

        /// <summary>
        /// (64 - 7) - 1 = 56 bytes of register data at most.
        /// </summary>
        public const byte MAX_DATA_LENGTH = (byte)(PACKET_FRAME_LENGTH - OFFSET_REGDATA) - 1;

        public PACKET_V2_ETHERCAT_REGISTER() : base() { }
        public PACKET_V2_ETHERCAT_REGISTER(PACKET_V2_BASE frame) : base(frame) { }

        public UInt16 Offset
        {
            get { return this.ReadFrameDataUint16(OFFSET_OFFSET); }
            set { this.WriteFrameDataUint16(OFFSET_OFFSET, value); }
        }

        public byte Length
        {
            get { return this.ReadFrameDataUint8(OFFSET_LENGTH); }
            // Clamps the value to 56, so setting 100 stores 56. Because Data's getter copies
            // Length bytes, this clamp also bounds that read.
            set { this.WriteFrameDataUint8(OFFSET_LENGTH, value < MAX_DATA_LENGTH ? value : MAX_DATA_LENGTH); }
        }

        public byte[] Data
        {
            get
            {
                byte[] buff = new byte[Length];
                this.ReadFrameDataBuffer(OFFSET_REGDATA, buff, 0, Length);
                return buff;
            }
            // Writes all of value without clamping and leaves Length unchanged; set Length to
            // match.
            set { this.WriteFrameDataBuffer(value, 0, OFFSET_REGDATA, value.Length); }
        }
        
    }
}
