/*
 * Wraps one fixed-size frame and gives typed, offset-based access to its bytes, which every packet
 * layout in this namespace inherits. Subclasses only define byte offsets and command codes, then
 * expose properties that call the Read/Write helpers here with absolute indices into FrameBuffer,
 * where the command byte sits at index 3 and payload fields start at index 4. A received frame is
 * reinterpreted by passing it to a subclass constructor, which hands its PACKET_FRAME to the new
 * object. Multi-byte fields go through BitConverter, so they use host byte order, which is
 * little-endian on the usual x86 and x64 Windows hosts.
 */
using System;
using System.Text;

namespace USB_VCP
{
    public class PACKET_V1_BASE
    {
        public const byte PROTOCOL_VER = 1;

        protected const byte OFFSET_COMMAND = 3;        /* uint8 */
        protected const byte OFFSET_DATA = 4;

        public const byte PACKET_FRAME_LENGTH = 64;
        /// <summary>
        /// Frame size minus two; ReadFrameDataString stops decoding at this index, so strings never
        /// reach the last two frame bytes.
        /// </summary>
        public const byte PACKET_DATA_LENGTH = PACKET_FRAME_LENGTH - 2;

        private PACKET_FRAME m_packet;

        /// <summary>
        /// Only this constructor sets Length and Version; objects built through the copy
        /// constructor keep whatever the source frame holds.
        /// </summary>
        public PACKET_V1_BASE()
        {
            m_packet = new PACKET_FRAME();
            m_packet.Length = PACKET_DATA_LENGTH;
            m_packet.Version = PROTOCOL_VER;
            return;
        }
        public PACKET_V1_BASE(PACKET_V1_BASE packet)
        {
            m_packet = packet.m_packet;   // reference
        }

        /* Description */
        public override string ToString() => m_packet.ToString();
        public string ToShortString() => m_packet.ToShortString();

        /* Frame Buffer */
        public byte[] FrameBuffer => m_packet.FrameBuffer;      /* Payload Data buffer */
        public byte FrameSize
        {
            get => m_packet.FrameSize;
            set { m_packet.FrameSize = value;  }
        }

        public byte Version => m_packet.Version;
        public byte Command
        {
            get => m_packet.FrameBuffer[OFFSET_COMMAND];
            set { m_packet.FrameBuffer[OFFSET_COMMAND] = value;  }
        }

        public byte ReadFrameDataUint8(int offset)
            => m_packet.FrameBuffer[offset];
        public UInt16 ReadFrameDataUint16(int offset)
            => BitConverter.ToUInt16(this.m_packet.FrameBuffer, offset);
        public UInt32 ReadFrameDataUint32(int offset)
            => BitConverter.ToUInt32(this.m_packet.FrameBuffer, offset);
        public void ReadFrameDataBuffer(int srcoffset, byte[] dest, int destoffset, int length)
            => Buffer.BlockCopy(this.m_packet.FrameBuffer, srcoffset, dest, destoffset, length);

        public string ReadFrameDataString(int offset)
        {
            // Decodes with the system ANSI code page from offset up to index 62 and cuts at the
            // first NUL; e.g. offset 13 decodes 49 bytes, and if there is no NUL all of them are
            // returned.
            var s = Encoding.Default.GetString(this.m_packet.FrameBuffer, offset, PACKET_DATA_LENGTH - offset);
            int i = s.IndexOf('\0');
            if (i >= 0)
                s = s.Remove(s.IndexOf('\0'));
            return s;
        }

        public void WriteFrameDataInt8(int offset, char data)
            => this.m_packet.FrameBuffer[offset] = (byte)data;
        public void WriteFrameDataUint8(int offset, byte data)
            => this.m_packet.FrameBuffer[offset] = data;
        public void WriteFrameDataInt16(int offset, Int16 data)
        {
            byte[] buf = BitConverter.GetBytes(data);
            Buffer.BlockCopy(buf, 0, this.m_packet.FrameBuffer, offset, 2);
        }
        public void WriteFrameDataUint16(int offset, UInt16 data)
        {
            byte[] buf = BitConverter.GetBytes(data);
            Buffer.BlockCopy(buf, 0, this.m_packet.FrameBuffer, offset, 2);
        }
        public void WriteFrameDataInt32(int offset, Int32 data)
        {
            byte[] buf = BitConverter.GetBytes(data);
            Buffer.BlockCopy(buf, 0, this.m_packet.FrameBuffer, offset, 4);
        }
        public void WriteFrameDataUint32(int offset, UInt32 data)
        {
            byte[] buf = BitConverter.GetBytes(data);
            Buffer.BlockCopy(buf, 0, this.m_packet.FrameBuffer, offset, 4);
        }
        public void WriteFrameDataBuffer(byte[] src, int srcoffset, int destoffset, int length)
            => Buffer.BlockCopy(src, srcoffset, this.m_packet.FrameBuffer, destoffset, length);
    }
}
