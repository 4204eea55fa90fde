using System;

namespace USB_VCP
{
    /// <summary>
    /// Motor database ROM frame: sub-command at byte 4 (one of the SUBCMD_ values), result 5,
    /// address 6-7, value 8-11.
    /// </summary>
    public class PACKET_V2_MOTORDBROM : PACKET_V2_BASE
    {
        /// <summary>
        /// SubCommand Offset
        /// </summary>
        protected const byte OFFSET_SUBCMD = OFFSET_DATA;

        /// <summary>
        /// Result Offset
        /// </summary>
        protected const byte OFFSET_RESULT = OFFSET_DATA + 1;

        /// <summary>
        /// Address Offset
        /// </summary>
        protected const byte OFFSET_ADDRESS = OFFSET_DATA + 2;

        /// <summary>
        /// Value Offset
        /// </summary>
        protected const byte OFFSET_VALUE = OFFSET_DATA + 4;

        /// <summary>
        /// Motor Database ROM access command
        /// </summary>
        public const byte CMD_MOTORDBROM = 0x37; // 55

        /// <summary>
        /// Motor Database Initialize
        /// </summary>
        public const byte SUBCMD_INIT = 0x01;

        /// <summary>
        /// Motor Database Is ready
        /// </summary>
        public const byte SUBCMD_IS_READY = 0x02;

        /// <summary>
        /// Motor Database WriteROM
        /// </summary>
        public const byte SUBCMD_WRITEROM = 0x03;

        /// <summary>
        /// Motor Database WriteDone
        /// </summary>
        public const byte SUBCMD_WRITEDONE = 0x04;

        /// <summary>
        /// Motor Database ReadROM
        /// </summary>
        public const byte SUBCMD_READROM = 0x05;

        public PACKET_V2_MOTORDBROM()
            : base()
        {
        }

        public PACKET_V2_MOTORDBROM(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public byte SubCmd
        {
            get { return ReadFrameDataUint8(OFFSET_SUBCMD); }
            set { WriteFrameDataUint8(OFFSET_SUBCMD, value); }
        }

        public byte Result
        {
            get { return ReadFrameDataUint8(OFFSET_RESULT); }
        }

        public UInt16 Address
        {
            get { return ReadFrameDataUint16(OFFSET_ADDRESS); }
            set { WriteFrameDataUint16(OFFSET_ADDRESS, value); }
        }

        /// <summary>
        /// Read-only; Result and Value are only read back from the frame.
        /// </summary>
        public UInt32 Value
        {
            get { return ReadFrameDataUint32(OFFSET_VALUE); }
        }

    }
}
