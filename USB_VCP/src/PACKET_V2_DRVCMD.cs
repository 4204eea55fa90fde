using System;

namespace USB_VCP
{
    /// <summary>
    /// Drive command frame: sub-command at byte 4, then Data1 (bytes 5-6), Data2 (7-10) and Data3
    /// (11-14) packed with no padding. Widening one field moves every later offset.
    /// </summary>
    public class PACKET_V2_DRVCMD : PACKET_V2_BASE
    {
        /// <summary>
        /// Command.DriveCommand protocol sub-command offset
        /// </summary>
        protected const byte OFFSET_DRVCMD = 4;

        /// <summary>
        /// Command.DriveCommand protocol data 1 offset
        /// </summary>
        protected const byte OFFSET_DATA1 = 5;

        /// <summary>
        /// Command.DriveCommand protocol data 2 offset
        /// </summary>
        protected const byte OFFSET_DATA2 = 7;

        /// <summary>
        /// Command.DriveCommand protocol data 3 offset
        /// </summary>
        protected const byte OFFSET_DATA3 = 11;

        /// <summary>
        /// Run Drive Command protocol.
        /// </summary>
        public const byte CMD_DRVCMD = 0x40;

        /// <summary>
        /// Run Drive Command protocol with Position data.
        /// </summary>
        public const byte CMD_POS_DRVCMD = 0x41;

        public PACKET_V2_DRVCMD()
            : base()
        {
        }

        public PACKET_V2_DRVCMD(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public byte DrvCmd
        {
            get { return ReadFrameDataUint8(OFFSET_DRVCMD); }
            set { WriteFrameDataUint8(OFFSET_DRVCMD, value); }
        }

        public UInt16 Data1
        {
            get { return ReadFrameDataUint16(OFFSET_DATA1); }
            set { WriteFrameDataUint16(OFFSET_DATA1, value); }
        }

        public UInt32 Data2
        {
            get { return ReadFrameDataUint32(OFFSET_DATA2); }
            set { WriteFrameDataUint32(OFFSET_DATA2, value); }
        }

        /// <summary>
        /// Read-only; only DrvCmd, Data1 and Data2 can be set on an outgoing frame.
        /// </summary>
        public UInt32 Data3
        {
            get { return ReadFrameDataUint32(OFFSET_DATA3); }
        }
    }
}
