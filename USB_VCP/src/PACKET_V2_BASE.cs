/*
 * Wraps one PACKET_FRAME and gives typed, offset-based read and write access to its byte buffer;
 * every PACKET_V2_* class derives from it and maps its own field offsets onto these helpers. The
 * default constructor prepares a new frame with payload length 62 and protocol version 2, and the
 * payload is then filled through the write helpers and Command. An existing frame is reinterpreted
 * as a specific packet type by passing it to that subclass's PACKET_V2_BASE constructor.
 * Multi-byte values go through BitConverter, so they use host byte order. No helper checks
 * offsets; an out-of-range access throws from the array indexer, BitConverter or Buffer.BlockCopy.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace USB_VCP
{
    public class PACKET_V2_BASE
    {
        /// <summary>
        /// Protocol version 2
        /// </summary>
        public const byte PROTOCOL_VER = (byte)2;

        /// <summary>
        /// Command Offset
        /// </summary>
        protected const byte OFFSET_COMMAND = 3;

        /// <summary>
        /// Start Offset of Payload Data
        /// </summary>
        protected const byte OFFSET_DATA = 4;

        /// <summary>
        /// 64 bytes packet frame length
        /// </summary>
        public const byte PACKET_FRAME_LENGTH = 64;

        /// <summary>
        /// 62 bytes payload data length
        /// </summary>
        public const byte PACKET_DATA_LENGTH = 62;

        /// <summary>
        /// Every accessor below reads or writes through this frame's FrameBuffer.
        /// </summary>
        private PACKET_FRAME m_packet;

        /// <summary>
        /// Subclass default constructors chain here, so Length and Version are set before any
        /// payload field is written.
        /// </summary>
        public PACKET_V2_BASE()
        {
            this.m_packet = new PACKET_FRAME();
            this.m_packet.Length = PACKET_V2_BASE.PACKET_DATA_LENGTH;
            this.m_packet.Version = PACKET_V2_BASE.PROTOCOL_VER;
        }

        public PACKET_V2_BASE(PACKET_V2_BASE packet)
        {
            this.m_packet = packet.m_packet;
        }

        public override string ToString()
        {
            return this.m_packet.ToString();
        }

        public string ToShortString()
        {
            return this.m_packet.ToShortString();
        }

        public byte[] FrameBuffer { get { return this.m_packet.FrameBuffer; } }

        public byte FrameSize { get { return this.m_packet.FrameSize; } set { this.m_packet.FrameSize = value; } }

        public byte Version { get { return this.m_packet.Version; } }

        public byte Command {
            // Command is byte 3 of FrameBuffer, and subclass payload fields start at OFFSET_DATA,
            // byte 4.
            get { return this.m_packet.FrameBuffer[OFFSET_COMMAND]; }
            set { this.m_packet.FrameBuffer[OFFSET_COMMAND] = value; }
        }

        public byte ReadFrameDataUint8(int offset)
        {
            return this.m_packet.FrameBuffer[offset];
        }

        /// <summary>
        /// Reads bytes offset and offset+1 in host order; on a little-endian host, bytes 0x34, 0x12
        /// give 0x1234.
        /// </summary>
        public UInt16 ReadFrameDataUint16(int offset)
        {
            return BitConverter.ToUInt16(this.m_packet.FrameBuffer, offset);
        }

        public UInt32 ReadFrameDataUint32(int offset)
        {
            return BitConverter.ToUInt32(this.m_packet.FrameBuffer, offset);
        }

        public void ReadFrameDataBuffer(int srcoffset, byte[] dest, int destoffset, int length)
        {
            Buffer.BlockCopy(this.m_packet.FrameBuffer, srcoffset, dest, destoffset, length);
        }

        /// <summary>
        /// Decodes PACKET_DATA_LENGTH - offset bytes, which is up to byte 61, with Encoding.Default
        /// and cuts at the first NUL; with no NUL the whole span is returned. Example: offset 13
        /// decodes 49 bytes. An offset above 62 makes the count negative and GetString throws.
        /// </summary>
        public string ReadFrameDataString(int offset)
        {
            String str = Encoding.Default.GetString(this.m_packet.FrameBuffer, offset, PACKET_DATA_LENGTH - offset);
            int index = str.IndexOf('\0');
            if (index >= 0) str = str.Remove(index);
            return str;
        }

        /// <summary>
        /// Stores only the low 8 bits of the UTF-16 char, so 'A' becomes 0x41 and a char above 0xFF
        /// loses its high byte.
        /// </summary>
        public void WriteFrameDataInt8(int offset, char data)
        {
            this.m_packet.FrameBuffer[offset] = (byte)data;
        }

        public void WriteFrameDataUint8(int offset, byte data)
        {
            this.m_packet.FrameBuffer[offset] = data;
        }

        /// <summary>
        /// The 16-bit writers copy 2 bytes and the 32-bit writers copy 4 bytes of BitConverter
        /// output, so writes use the same byte order as the read helpers.
        /// </summary>
        public void WriteFrameDataInt16(int offset, Int16 data)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, this.m_packet.FrameBuffer, offset, 2);
        }

        public void WriteFrameDataUint16(int offset, UInt16 data)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, this.m_packet.FrameBuffer, offset, 2);
        }

        public void WriteFrameDataInt32(int offset, Int32 data)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, this.m_packet.FrameBuffer, offset, 4);
        }

        public void WriteFrameDataUint32(int offset, UInt32 data)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, this.m_packet.FrameBuffer, offset, 4);
        }

        /// <summary>
        /// Copies length bytes from src; destoffset + length must stay within FrameBuffer.
        /// </summary>
        public void WriteFrameDataBuffer(byte[] src, int srcoffset, int destoffset, int length)
        {
            Buffer.BlockCopy(src, srcoffset, this.m_packet.FrameBuffer, destoffset, length);
        }
    }
}
