/*
 * Generic layout for handshake and status commands, where a reply carries either a 32-bit value at
 * offset 4 with a second one at 8, or a NUL-terminated string. Text starts at the same offset as
 * Data, so the caller picks the reading that matches the command.
 */
namespace USB_VCP
{
    public class PACKET_V1_COMM: PACKET_V1_BASE
    {
        protected const byte OFFSET_DATA1 = 4;
        protected const byte OFFSET_DATA2 = 8;

        public const byte CMD_NOK = 1;
        public const byte CMD_HELLO = 2;
        public const byte CMD_READ_TIME = 3;
        public const byte CMD_LOG_LEVEL = 4;
        public const byte CMD_NETWORK_TYPE = 5;
        public const byte CMD_FEATURE_AVAIL = 6;

        public PACKET_V1_COMM() { }

        public PACKET_V1_COMM(PACKET_V1_BASE frame):
            base(frame)
        {

        }

        public uint Data
        {
            get => this.ReadFrameDataUint32(OFFSET_DATA1);
            set => this.WriteFrameDataUint32(OFFSET_DATA1, value);
        }
        public uint Data2 => this.ReadFrameDataUint32(OFFSET_DATA2);
        public string Text => this.ReadFrameDataString(OFFSET_DATA1);
    }
}
