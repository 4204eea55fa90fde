/*
 * Lays out a drive command (0x50) as a packed payload: one sub-command byte at offset 4, a 16-bit
 * argument at 5–6 and a 32-bit argument at 7–10, with no alignment padding, so Data2 starts at an
 * odd offset.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V1_DRVCMD : PACKET_V1_BASE
    {
        protected const byte OFFSET_DRVCMD = 4;
        protected const byte OFFSET_DATA1 = 5;
        protected const byte OFFSET_DATA2 = 7;

        public const byte CMD_DRVCMD = 0x50;

        public PACKET_V1_DRVCMD() { }

        public PACKET_V1_DRVCMD(PACKET_V1_BASE frame):
            base(frame)
        {

        }

        public byte   DrvCmd {
            get => this.ReadFrameDataUint8 (OFFSET_DRVCMD);
            set => this.WriteFrameDataUint8(OFFSET_DRVCMD, value);
        }

        public UInt16 Data1 {
            get => this.ReadFrameDataUint16(OFFSET_DATA1);
            set => this.WriteFrameDataUint16(OFFSET_DATA1, value);
        }

        public UInt32 Data2 {
            get => this.ReadFrameDataUint32(OFFSET_DATA2);
            set => this.WriteFrameDataUint32(OFFSET_DATA2, value);
        }
    }
}
