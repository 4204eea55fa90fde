/*
 * Packet for motor object information. ID is settable at bytes 4-5, and ObjectInfo decodes the
 * payload into a MOBJINFO: index at 6-7, attribute at 8-9, range min at 10-13, range max at 14-17,
 * value at 18-21 and default at 22-25.
 */
using System;

namespace USB_VCP
{
    public class PACKET_V2_OBJINFO : PACKET_V2_BASE
    {
        /// <summary>
        /// ID Offset
        /// </summary>
        protected const byte OFFSET_ID = OFFSET_DATA;

        /// <summary>
        /// Index Offset
        /// </summary>
        protected const byte OFFSET_INDEX = OFFSET_DATA + 2;

        /// <summary>
        /// Attribute Offset
        /// </summary>
        protected const byte OFFSET_ATTR = OFFSET_DATA + 4;

        /// <summary>
        /// Range Min Offset
        /// </summary>
        protected const byte OFFSET_MIN = OFFSET_DATA + 6;

        /// <summary>
        /// Range Max Offset
        /// </summary>
        protected const byte OFFSET_MAX = OFFSET_DATA + 10;

        /// <summary>
        /// Value Offset
        /// </summary>
        protected const byte OFFSET_VALUE = OFFSET_DATA + 14;

        /// <summary>
        /// Default Value Offset
        /// </summary>
        protected const byte OFFSET_DEFAULT = OFFSET_DATA + 18;

        /// <summary>
        /// Get Motor Object Info
        /// </summary>
        public const byte CMD_OBJINFO = 0x50; // 80

        public PACKET_V2_OBJINFO()
            : base()
        {
        }

        public PACKET_V2_OBJINFO(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public UInt16 ID
        {
            get { return ReadFrameDataUint16(OFFSET_ID); }
            set { WriteFrameDataUint16(OFFSET_ID, value); }
        }

        public MOBJINFO ObjectInfo {
            get {
                // Builds a new MOBJINFO from the current buffer on every call, with ObjectID
                // repeating the ID bytes. The four 32-bit fields are read unsigned and cast to
                // Int32 in the default unchecked context, which reinterprets the bits: 0xFFFFFFFF
                // becomes -1 and 0x80000000 becomes Int32.MinValue.
                return new MOBJINFO()
                {
                    ObjectID = this.ReadFrameDataUint16(OFFSET_ID),
                    Index = this.ReadFrameDataUint16(OFFSET_INDEX),
                    Attribute = this.ReadFrameDataUint16(OFFSET_ATTR),
                    RangeMin = (Int32)this.ReadFrameDataUint32(OFFSET_MIN),
                    RangeMax = (Int32)this.ReadFrameDataUint32(OFFSET_MAX),
                    Value = (Int32)this.ReadFrameDataUint32(OFFSET_VALUE),
                    DefaultValue = (Int32)this.ReadFrameDataUint32(OFFSET_DEFAULT)
                };
            }
        }

    }
}
