/*
 * Log-message packet whose fields are decoded once in the constructor: an info byte at offset 4, a
 * level byte at 5, a millisecond time offset at 6-9, and message text from byte 10. The info byte
 * gives Exist (0x80), Continue (0x40) and a 4-bit No. TranslateMessage and CalcuratedTime attach
 * caller-supplied text and an absolute time. TranslatedTime shows that absolute time once
 * CalcuratedTime has run, and the relative offset otherwise.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_LOGMSG : PACKET_V2_LOG, LOGMSG_PACKET
    {
        /// <summary>
        /// Messages information Offset
        /// 0_7 : No info (Partial.Exist.NO)
        /// </summary>
        protected const byte OFFSET_INFO = OFFSET_DATA;

        /// <summary>
        /// LogLevel Offset
        /// </summary>
        protected const byte OFFSET_LEVEL = OFFSET_INFO + 1;

        /// <summary>
        /// Time offset Offset
        /// </summary>
        protected const byte OFFSET_TIME = OFFSET_INFO + 2;

        /// <summary>
        /// message Offset
        /// </summary>
        protected const byte OFFSET_MSG = OFFSET_INFO + 6;
        /// <summary>
        /// Log exist Info
        /// </summary>
        public const byte LOG_INFO_LOG_EXIST = 0x80;

        /// <summary>
        /// Log continue Info
        /// </summary>
        public const byte LOG_INFO_LOG_PARTIAL = 0x40;

        /// <summary>
        /// No information
        /// </summary>
        public const byte LOG_INFO_LOG_NO_MASK = 0x0F;

        /// <summary>
        /// Maximum incorrect response from device
        /// </summary>
        public const byte MAX_INCORRECT_RESPONSE = 0x14;

        /// <summary>
        /// These fields are snapshots taken in the constructor, so later changes to the frame do
        /// not reach them; Level, by contrast, is read from the frame on each access.
        /// </summary>
        private byte msginfo;
        private TimeSpan timeOffset;
        private string message;
        DateTime _TranslatedTime;

        private string sTranslatedMessage;

        public bool bFinalized;

        public PACKET_V2_LOGMSG(PACKET_V2_BASE frame) 
            : base(frame)
        {
            this.msginfo = ReadFrameDataUint8(OFFSET_INFO);
            this.timeOffset = TimeSpan.FromMilliseconds((double)ReadFrameDataUint32(OFFSET_TIME));
            this.message = ReadFrameDataString(OFFSET_MSG);
            _TranslatedTime = DateTime.MinValue;
            sTranslatedMessage = "";
        }

        public bool Exist
        {
            get { return (this.msginfo & LOG_INFO_LOG_EXIST) != 0; }
        }

        public bool Continue
        {
            get { return (this.msginfo & LOG_INFO_LOG_PARTIAL) != 0; }
        }

        /// <summary>
        /// Low nibble of the info byte. For example, 0xC3 gives Exist and Continue true and No 3;
        /// bits 0x30 are not read by these properties.
        /// </summary>
        public byte No
        {
            get { return (byte)(this.msginfo & LOG_INFO_LOG_NO_MASK); }
        }

        public LOGLEVEL Level
        {
            get { return (LOGLEVEL)ReadFrameDataUint8(OFFSET_LEVEL); }
        }

        public TimeSpan TimeOffset
        {
            get { return this.timeOffset; }
        }

        public String Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        public String TranslatedMessage
        {
            get { return sTranslatedMessage; }
        }

        public String TranslatedTime
        {
            get {
                // DateTime.MinValue means no absolute time has been calculated. With an offset of
                // 90500 ms and no CalcuratedTime call, this returns "+00:01:30.500".
                if (_TranslatedTime != DateTime.MinValue) return string.Format("{0:HH:mm:ss.fff}", _TranslatedTime);
                else return string.Format("+{0:hh\\:mm\\:ss\\.fff}", TimeOffset);
            }
        }

        public void TranslateMessage(String message)
        {
            sTranslatedMessage = message;
        }

        /// <summary>
        /// After this call, TranslatedTime switches to the absolute HH:mm:ss.fff form.
        /// </summary>
        public void CalcuratedTime(DateTime timeRef)
        {
            _TranslatedTime = timeRef.Add(TimeOffset);
        }
    }

}
