/*
 * Watch packet holding up to 15 signed 32-bit values at bytes 4 through 63. OFFSET_VALUE equals
 * OFFSET_DATA, so the values overlay the PACK and index positions.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_WATCH : PACKET_V2_BASE
    {
        /// <summary>
        /// PACK TYPE Offset
        /// </summary>
        protected const byte OFFSET_PACK = OFFSET_DATA;

        /// <summary>
        /// Offset of Object index
        /// </summary>
        protected const byte OFFSET_INDEX = OFFSET_DATA + 2;

        /// <summary>
        /// Value Offset
        /// </summary>
        protected const byte OFFSET_VALUE = OFFSET_DATA + 0;

        /// <summary>
        /// Watch Object Command
        /// </summary>
        public const byte CMD_WATCH_OBJECT = 0x5F;

        /// <summary>
        /// Maximum refrence objects (15)
        /// </summary>
        public const byte MAX_WATCH_COUNT = 15;

        public PACKET_V2_WATCH()
            : base()
        {
        }

        public PACKET_V2_WATCH(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public Int32 GetValue(byte index)
        {
            // An index of 15 or above returns 0, and index 14 reads bytes 60-63; GetValues reads
            // all 15 values without this check.
            if (index >= MAX_WATCH_COUNT) return 0;
            return (Int32)ReadFrameDataUint32(OFFSET_VALUE + (index * 4));
        }

        public Int32[] GetValues()
        {
            Int32[] result = new Int32[MAX_WATCH_COUNT];
            for (int i = 0; i < MAX_WATCH_COUNT; i++)
            {
                result[i] = (Int32)ReadFrameDataUint32(OFFSET_VALUE + (i * 4));
            }
            return result;
        }

        public void WriteObjectIDBuffer(byte[] src)
        {
            // Copies 60 bytes (64 - 4) from src into bytes 4-63, so src must hold at least 60
            // bytes or BlockCopy throws.
            WriteFrameDataBuffer(src, 0, OFFSET_VALUE, PACKET_FRAME_LENGTH - OFFSET_VALUE);
        }
    }
}
