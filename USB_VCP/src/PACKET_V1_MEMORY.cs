/*
 * Describes memory block access. Map info, read, write enable, erase and write requests share one
 * layout: a location byte at 4, a 32-bit address at 5–8, a 32-bit length at 9–12, then up to 32
 * data bytes from offset 13. A map info reply instead overlays a map type byte at 13 and a name
 * string from 14 on the same data area.
 */
namespace USB_VCP
{
    #region CMD_READ_INFO & CMD_READ & CMD_WRITE_EN & CMD_ERASE & CMD_WRITE
    public class PACKET_V1_MEMORY : PACKET_V1_BASE
    {
        protected const byte OFFSET_LOCATION = 4;       /* UINT8 */
        protected const byte OFFSET_ADDR = 5;           /* UINT32 */
        protected const byte OFFSET_LENGTH = 9;         /* UINT32 */
        protected const byte OFFSET_BUFFER = 13;        /* UINT8[32] */
        protected const byte OFFSET_MAPTYPE = 13;       /* UINT8 */
        protected const byte OFFSET_NAME = 14;          /* UINT8[48] */

        public const byte CMD_READ_INFO = 0x61;
        public const byte CMD_READ      = 0x62;
        public const byte CMD_WRITE_EN  = 0x63;
        public const byte CMD_ERASE     = 0x64;
        public const byte CMD_WRITE     = 0x66;

        public const byte MEMORY_BLOCK_SIZE = 32;

        public PACKET_V1_MEMORY() { }
        public PACKET_V1_MEMORY(PACKET_V1_BASE frame):
            base(frame)
        {

        }

        public byte  Location {
            get => this.ReadFrameDataUint8(OFFSET_LOCATION);
            set => this.WriteFrameDataUint8(OFFSET_LOCATION, value);
        }
        public uint  Address {
            get => this.ReadFrameDataUint32(OFFSET_ADDR);
            set => this.WriteFrameDataUint32(OFFSET_ADDR, value);
        }
        public uint  DataLength {
            get => this.ReadFrameDataUint32(OFFSET_LENGTH);
            set => this.WriteFrameDataUint32(OFFSET_LENGTH, value);
        }

        public byte  MapType => this.ReadFrameDataUint8(OFFSET_MAPTYPE);
        public string MapName => this.ReadFrameDataString(OFFSET_NAME);

        /// <summary>
        /// Allocates DataLength bytes and copies them from offset 13, so DataLength must match what
        /// the reply carries; e.g. 16 returns bytes 13–28.
        /// </summary>
        public byte[] GetBuffer()
        {
            byte[] buf = new byte[DataLength];
            ReadFrameDataBuffer(OFFSET_BUFFER, buf, 0, (int)DataLength);
            return buf;
        }

        /// <summary>
        /// Copies at most 32 bytes and returns the count, e.g. a 40-byte array gives 32. It does
        /// not set DataLength, and bytes past the copied count keep their earlier content.
        /// </summary>
        public byte PutBuffer(byte[] data)
        {
            int length = data.GetLength(0);
            if (length > MEMORY_BLOCK_SIZE) length = MEMORY_BLOCK_SIZE;
            WriteFrameDataBuffer(data, 0, OFFSET_BUFFER, length);
            return (byte)length;
        }
    }

    #endregion
}
