using System;

namespace USB_VCP
{
    /// <summary>
    /// Frames for log, log config, time and hello carry two 32-bit values at bytes 4-7 and 8-11.
    /// PACKET_V2_LOGMSG reads the same bytes with another layout.
    /// </summary>
    public class PACKET_V2_LOG : PACKET_V2_BASE
    {
        /// <summary>
        /// Data 1 Offset
        /// </summary>
        protected const byte OFFSET_DATA1 = OFFSET_DATA;

        /// <summary>
        /// Data 2 Offset
        /// </summary>
        protected const byte OFFSET_DATA2 = OFFSET_DATA + 4;

        /// <summary>
        /// Log Message Packet Command.
        /// 16 is MsgOriginCode
        /// </summary>
        public const byte CMD_LOG = 16;

        /// <summary>
        /// Log Configuration Packet Command
        /// </summary>
        public const byte CMD_CONFIG_LOG = 17;

        /// <summary>
        /// READ 
        /// </summary>
        public const byte CMD_READ_TIME = 18;

        /// <summary>
        /// HELLO
        /// </summary>
        public const byte CMD_HELLO = 19;

        public PACKET_V2_LOG()
            : base()
        {
        }

        public PACKET_V2_LOG(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public UInt32 Data
        {
            get { return ReadFrameDataUint32(OFFSET_DATA1); }
            set { WriteFrameDataUint32(OFFSET_DATA1, value); }
        }

        /// <summary>
        /// Read-only; only Data can be set on an outgoing frame.
        /// </summary>
        public UInt32 Data2
        {
            get { return ReadFrameDataUint32(OFFSET_DATA2); }
        }

    }
}
