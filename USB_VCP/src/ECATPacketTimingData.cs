/*
 * Collects up to fifteen timing samples in preallocated slots. SetData decodes each sample from
 * one packed 32-bit word, and Clear only resets the count so the slots are reused.
 */
namespace USB_VCP
{
    public class ECATPacketTimingData
    {
        public class TIMING_DATA
        {
            public ushort uEventDiff;
            public short nSyncDiff;
            public byte nType;
            public byte uSyncCnt;
            /// <summary>
            /// Only type and sync difference are tested; event difference and sync count are
            /// ignored.
            /// </summary>
            public bool IsEmpty { get => (this.nType == 0 && this.nSyncDiff == 0); }
        }
        public const byte MAX_DATA_COUNT = 15;
        public TIMING_DATA[] TimingData { get; private set; }
        public uint nTimingDataCount { get; private set; }

        public ECATPacketTimingData()
        {
            this.TimingData = new TIMING_DATA[MAX_DATA_COUNT];
            for(int i = 0; i < MAX_DATA_COUNT; i++)
                this.TimingData[i] = new TIMING_DATA();

            this.nTimingDataCount = (uint)0;
        }
        public void Clear() { this.nTimingDataCount = (uint)0; }

        public void SetData(uint data)
        {
            // A zero word is ignored and does not use a slot.
            if (data != (uint)0)
            {
                uint newindex = nTimingDataCount++;
                // Layout of the word: bits 0-13 event difference, 14-26 sync difference, 27-28
                // type, 29-31 sync count.
                this.TimingData[newindex].uEventDiff = (ushort)(data & (uint)0x3FFF);
                this.TimingData[newindex].nType = (byte)((data >> 27) & (uint)0x03);
                this.TimingData[newindex].uSyncCnt = (byte)((data >> 29) & (uint)0x07);
                short value = (short)((data >> 14) & (uint)0x1FFF);
                // The 13-bit sync difference is sign-extended. A raw value above 0x0FFF has bit 12
                // set, so the upper bits are filled; 0x1FFF becomes -1.
                if (value > 0x0FFF)
                    value |= unchecked((short)(0xF000));
                this.TimingData[newindex].nSyncDiff = value;
            }
        }
    }
}
