/*
 * Decodes one entry of the error or warning history. The request sets Index at offset 4, and the
 * reply adds a code type, a 16-bit code, two 32-bit second counters and five 32-bit data words,
 * all read from the same object.
 */
using System;

namespace USB_VCP
{
    #region CMD_HISTORY_ERROR & CMD_HISTORY_WARNING
    public class PACKET_V1_HISTORY : PACKET_V1_BASE
    {
        protected const byte OFFSET_INDEX = 4;        /* UINT8 */
        protected const byte OFFSET_CODETYPE = 5;     /* UINT8 */
        protected const byte OFFSET_CODE = 6;         /* UINT16 */
        protected const byte OFFSET_LIFETIME = 8;     /* UINT32 */
        protected const byte OFFSET_CURRTIME = 12;    /* UINT32 */
        protected const byte OFFSET_DATA1 = 16;       /* UINT32 */
        protected const byte OFFSET_DATA2 = 20;       /* UINT32 */
        protected const byte OFFSET_DATA3 = 24;       /* UINT32 */
        protected const byte OFFSET_DATA4 = 28;       /* UINT32 */
        protected const byte OFFSET_DATA5 = 32;       /* UINT32 */

        public const byte CMD_HISTORY_ERROR = 113;
        public const byte CMD_HISTORY_WARNING = 114;

        public PACKET_V1_HISTORY() { }

        public PACKET_V1_HISTORY(PACKET_V1_BASE frame):
            base(frame)
        {

        }

        public byte Index
        {
            get => this.ReadFrameDataUint8(OFFSET_INDEX);
            set => this.WriteFrameDataUint8(OFFSET_INDEX, value);
        }

        public byte   CodeType => this.ReadFrameDataUint8(OFFSET_CODETYPE);
        public UInt16 Code => this.ReadFrameDataUint16(OFFSET_CODE);
        /// <summary>
        /// Both counters are whole seconds, e.g. a raw 3661 becomes 01:01:01.
        /// </summary>
        public TimeSpan Lifetime   => TimeSpan.FromSeconds(this.ReadFrameDataUint32(OFFSET_LIFETIME));
        public TimeSpan CurrTime => TimeSpan.FromSeconds(this.ReadFrameDataUint32(OFFSET_CURRTIME));
        /// <summary>
        /// Builds a new five-element array on each call from offsets 16, 20, 24, 28 and 32, so the
        /// words occupy bytes 16–35.
        /// </summary>
        public uint[] HistoryData {
            get
            {
                uint[] data = new uint[5];

                for (int i = 0; i < 5; i++)
                    data[i] = this.ReadFrameDataUint32(OFFSET_DATA1 + i * 4);

                return data;
            }
        }
    }

    #endregion CMD_HISTORY_ERROR & CMD_HISTORY_WARNING
}
