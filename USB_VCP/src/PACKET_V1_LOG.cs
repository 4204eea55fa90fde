/*
 * Holds one device log message decoded from a received frame. The constructor captures the info
 * byte, the millisecond time offset and the message, so later writes to the frame bytes do not
 * change them; Level is still read live from offset 5. The caller later adds translated text, and
 * CalcuratedTime anchors the offset to a reference time.
 */
using System;

namespace USB_VCP
{
    #region CMD_LOG
    public class PACKET_V1_LOG : PACKET_V1_BASE, LOGMSG_PACKET
    {
        protected const byte OFFSET_INFO = 4;       /* UINT8 */
        protected const byte OFFSET_LEVEL = 5;      /* UINT8 */
        protected const byte OFFSET_TIME = 6;       /* UINT32 */
        protected const byte OFFSET_MSG = 10;    /* UINT8[52] */

        public const byte CMD_LOG = 0x40;

        /// <summary>
        /// Info byte: bit 7 drives Exist, bit 6 drives Continue, and the low four bits give No;
        /// e.g. 0xC3 gives Exist, Continue and No = 3.
        /// </summary>
        public const byte LOG_INFO_LOG_EXIST = 0x80;
        public const byte LOG_INFO_LOG_PARTIAL = 0x40;
        public const byte LOG_INFO_LOG_NO_MASK = 0x0F;

        public const byte MAX_INCORRECT_RESPONSE = 20;

        byte msginfo;
        TimeSpan timeOffset;
        string message;
        DateTime _TranslatedTime;
        string sTranslatedMessage;
        public bool bFinalized;

        public PACKET_V1_LOG(PACKET_V1_BASE frame):
            base(frame)
        {
            this.msginfo    = this.ReadFrameDataUint8(OFFSET_INFO);
            this.timeOffset = TimeSpan.FromMilliseconds(this.ReadFrameDataUint32(OFFSET_TIME));
            // Decoded from 10 up to index 62, at most 52 bytes, and truncated at the first NUL.
            this.message    = this.ReadFrameDataString(OFFSET_MSG);
            _TranslatedTime = DateTime.MinValue;
            sTranslatedMessage = "";
        }

        public bool     Exist     => (msginfo & LOG_INFO_LOG_EXIST) != 0;
        public bool     Continue  => (msginfo & LOG_INFO_LOG_PARTIAL) != 0;
        public byte     No        => (byte)(msginfo & LOG_INFO_LOG_NO_MASK);
        public LOGLEVEL Level     => (LOGLEVEL)this.ReadFrameDataUint8(OFFSET_LEVEL);
        public TimeSpan TimeOffset => timeOffset;
        public string   Message    { get => message; set { message = value; } }        /* set for translate */

        public string TranslatedMessage => sTranslatedMessage;
        /// <summary>
        /// Without a reference time, 83,456 ms prints as +00:01:23.456. Here hh is the hours
        /// component only, so offsets of a day or more drop the days.
        /// </summary>
        public string TranslatedTime => (_TranslatedTime != DateTime.MinValue) ? string.Format("{0:HH:mm:ss.fff}", this._TranslatedTime) : string.Format(@"+{0:hh\:mm\:ss\.fff}", this.TimeOffset);
        /* translate */
        public void TranslateMessage(string message)
            => sTranslatedMessage = message;
        /// <summary>
        /// If timeRef is DateTime.MinValue and the offset is zero, the result equals MinValue and
        /// TranslatedTime stays in the relative form.
        /// </summary>
        public void CalcuratedTime(DateTime timeRef)
            => _TranslatedTime = timeRef.Add(timeOffset);
    }
    #endregion CMD_LOG
}
