/*
 * Holds up to 15 UInt32 timing values at bytes 4, 8, … 60, read by index.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_ETHERCAT_PACKET_TIMING : PACKET_V2_BASE
    {
        public const byte CMD_PACKET_TIMING = 0xBA;

        public const byte MAX_DATA_COUNT = 15;

        protected const byte OFFSET_TIMINGDATA = OFFSET_DATA;

        public PACKET_V2_ETHERCAT_PACKET_TIMING() : base() { }
        public PACKET_V2_ETHERCAT_PACKET_TIMING(PACKET_V2_BASE frame) : base(frame) { }

        public UInt32 GetData(UInt32 index)
        {
            // An out-of-range index returns 0 instead of throwing; index 14 reads bytes 60-63.
            if (index >= MAX_DATA_COUNT) return 0;
            return this.ReadFrameDataUint32(OFFSET_TIMINGDATA + 4*((int)index));
        }
    }
}
