using System;

namespace USB_VCP
{
    /// <summary>
    /// Memory frame: location 4, address 5-8, length 9-12, data from 13. Map info replies put the
    /// map type at 13 and a name from 14 in that same area, so MapType/MapName and GetBuffer read
    /// overlapping bytes.
    /// </summary>
    public class PACKET_V2_MEMORY : PACKET_V2_BASE
    {
        /// <summary>
        /// Location Offset
        /// </summary>
        protected const byte OFFSET_LOCATION = OFFSET_DATA;

        /// <summary>
        /// Address Offset
        /// </summary>
        protected const byte OFFSET_ADDR = OFFSET_DATA + 1;

        /// <summary>
        /// Length Offset
        /// </summary>
        protected const byte OFFSET_LENGTH = OFFSET_DATA + 5;

        /// <summary>
        /// Buffer Offset
        /// </summary>
        protected const byte OFFSET_BUFFER = OFFSET_DATA + 9;

        /// <summary>
        /// Mapting Type Offset
        /// </summary>
        protected const byte OFFSET_MAPTYPE = OFFSET_DATA + 9;

        /// <summary>
        /// Mapping Name Offset
        /// </summary>
        protected const byte OFFSET_NAME = OFFSET_DATA + 10;
        
        /// <summary>
        /// Read Memory/Memory Map Information
        /// </summary>
        public const byte CMD_READ_INFO = 0x31; //49

        /// <summary>
        /// Read Memory Command
        /// </summary>
        public const byte CMD_READ = 0x32; //50

        /// <summary>
        /// Write Memory Enable
        /// </summary>
        public const byte CMD_WRITE_EN = 0x33; //51

        /// <summary>
        /// Start Erase Memory Safe
        /// </summary>
        public const byte CMD_ERASE_START = 0x34; //52

        /// <summary>
        /// Wait for Erase-Done
        /// </summary>
        public const byte CMD_ERASE_WAIT = 0x35; //53

        /// <summary>
        /// Write Memory Command
        /// </summary>
        public const byte CMD_WRITE = 0x36; //54

        /// <summary>
        /// Maximum length of Memory data
        /// </summary>
        public const byte MEMORY_BLOCK_SIZE = 32; //32

        public PACKET_V2_MEMORY()
            : base()
        {
        }

        public PACKET_V2_MEMORY(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public byte Location
        {
            get { return ReadFrameDataUint8(OFFSET_LOCATION); }
            set { WriteFrameDataUint8(OFFSET_LOCATION, value); }
        }

        public UInt32 Address
        {
            get { return ReadFrameDataUint32(OFFSET_ADDR); }
            set { WriteFrameDataUint32(OFFSET_ADDR, value); }
        }

        public UInt32 DataLength
        {
            get { return ReadFrameDataUint32(OFFSET_LENGTH); }
            set { WriteFrameDataUint32(OFFSET_LENGTH, value); }
        }

        public byte MapType
        {
            get { return ReadFrameDataUint8(OFFSET_MAPTYPE); }
        }

        public String MapName
        {
            get { return ReadFrameDataString(OFFSET_NAME); }
        }

        public byte[] GetBuffer()
        {
            // DataLength comes unchecked from the frame; a value reaching past the frame buffer
            // makes the copy throw.
            byte[] buff = new byte[DataLength];
            ReadFrameDataBuffer(OFFSET_BUFFER, buff, 0, (int)DataLength);
            return buff;
        }

        /// <summary>
        /// Writes at most MEMORY_BLOCK_SIZE bytes and returns the count written, so 40 bytes in
        /// gives 32. DataLength is not set here.
        /// </summary>
        public byte PutBuffer(byte[] data)
        {
            int putlen = data.GetLength(0);
            if (putlen > MEMORY_BLOCK_SIZE) putlen = MEMORY_BLOCK_SIZE;
            WriteFrameDataBuffer(data, 0, OFFSET_BUFFER, putlen);
            return (byte)putlen;
        }
    }
}
