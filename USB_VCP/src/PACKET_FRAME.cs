/*
 * Holds one outgoing frame in a fixed 64-byte buffer laid out as header, length, version and
 * payload, and renders it as hex text for logs. The constructor writes the header byte. Length and
 * Version read and write their bytes in place, and the payload is filled through FrameBuffer
 * starting at OFFSET_FRAMEDATA. FrameSize is kept separate from Length and tells
 * VCPComm.SendAPacket and the string methods how many buffer bytes count.
 */
using System;

namespace USB_VCP
{
    /// <summary>
    /// Virtual COM port packet class
    /// </summary>
    public class PACKET_FRAME
    {
        #region CONSTANT VALUE
        /// <summary>
        /// Static header value for using virtualcom commnunication
        /// </summary>
        /// <remarks>
        /// Header(1) + Length(1) + Version(1) + DATA(X)
        /// </remarks>
        public const byte VCPPTC_HEADER = 0xAA;

        /// <summary>
        /// Maximum size of a packet using virtualcom communication
        /// </summary>
        public const byte MAX_FRAME_SIZE = 64;

        /// <summary>
        /// Maximum size of data buffer inside of a packet
        /// MAX_FRAME_SIZE - (Header(1) + Length(1))
        /// </summary>
        public const byte MAX_DATA_SIZE = 62;

        /// <summary>
        /// Offset of Header
        /// </summary>
        public const byte OFFSET_HEADER = 0;
        /// <summary>
        /// Offset of Length
        /// </summary>
        public const byte OFFSET_LENGTH = OFFSET_HEADER + 1;
        /// <summary>
        /// Offset of Version
        /// </summary>
        public const byte OFFSET_VERSION = OFFSET_LENGTH + 1;
        /// <summary>
        /// Offset of FrameData
        /// </summary>
        public const byte OFFSET_FRAMEDATA = OFFSET_VERSION + 1;
        #endregion CONSTANT VALUE

        #region INITIALIZER

        /// <summary>
        /// FrameSize starts at the full 64 bytes, so until a caller lowers it, sending or printing
        /// covers the whole buffer, including unused zero bytes.
        /// </summary>
        public PACKET_FRAME()
        {
            this.buffer[0] = VCPPTC_HEADER;
            this.framesize = MAX_FRAME_SIZE;
        }
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Buffer for cretating frame for sending a packet via virtual com port (MAX_FRAME_SIZE)
        /// </summary>
        protected byte[] buffer = new byte[64];

        /// <summary>
        /// Number of buffer bytes that are sent or printed; nothing ties it to Length, and it must
        /// stay within 64 for the string methods.
        /// </summary>
        byte framesize;

        /// <summary>
        /// Assigned frame size of a packet
        /// </summary>
        public byte FrameSize { get { return this.framesize; } set { this.framesize = value; } }

        /// <summary>
        /// Actual length of a packet
        /// </summary>
        public byte Length { get { return this.buffer[OFFSET_LENGTH]; } set { this.buffer[OFFSET_LENGTH] = value; } }

        /// <summary>
        /// Protocol version of a packet
        /// </summary>
        public byte Version { get { return this.buffer[OFFSET_VERSION]; } set { this.buffer[OFFSET_VERSION] = value; } }


        /// <summary>
        /// Raw buffer of a packet
        /// </summary>
        public byte[] FrameBuffer { get { return this.buffer; } }
        #endregion PROPERTIES

        /// <summary>
        /// To return a packet frame in string format
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Example: with FrameSize 3 and buffer AA 05 01 the result is "AA 05 01"; with
            // FrameSize 0 it is an empty string.
            string bufString = "";

            if (this.FrameSize > 0)
            {
                bufString = string.Format("{0:X2}", this.buffer[0]);

                if (this.FrameSize > 1)
                {
                    for (byte i = 1; i < this.FrameSize; i++)
                        bufString += string.Format(" {0:X2}", this.buffer[i]);
                }
            }

            return bufString;
        }

        /// <summary>
        /// To return only 10 bytes of a packet in string format
        /// </summary>
        /// <returns></returns>
        public String ToShortString()
        {
            string bufString = "";

            if (this.FrameSize > 0)
            {
                bufString = string.Format("{0:X2}", this.buffer[0]);

                if (this.FrameSize > 1)
                {
                    // Prints at most the first 10 bytes whatever FrameSize is, so a 64-byte frame
                    // yields ten hex pairs.
                    for (byte i = 1; i < Math.Min((int)FrameSize, 10); i++)
                        bufString += string.Format(" {0:X2}", this.buffer[i]);
                }
            }
            return bufString;
        }
    }
}
