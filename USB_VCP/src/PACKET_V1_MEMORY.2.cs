/*
 * Covers memory packets: a location byte at 4, a 32-bit address at 5-8 and a 32-bit length at
 * 9-12. From byte 13 come either data bytes or, in info replies, a map type byte followed by a
 * NUL-terminated map name from 14. The map fields overlap the data area.
 */
namespace USB_VCP
{
	public class PACKET_V1_MEMORY : PACKET_V1_BASE
	{
		protected const byte OFFSET_LOCATION = 4 ;
		protected const byte OFFSET_ADDR = 5 ;
		protected const byte OFFSET_LENGTH = 9 ;
		protected const byte OFFSET_BUFFER = 13 ;
		protected const byte OFFSET_MAPTYPE = 13 ;
		protected const byte OFFSET_NAME = 14 ;
		
		public const byte CMD_READ_INFO = 0x61 ;
		public const byte CMD_READ = 0x62 ;
		public const byte CMD_WRITE_EN = 0x63 ;
		public const byte CMD_ERASE = 0x64 ;
		public const byte CMD_WRITE = 0x66 ;

		public const byte MEMORY_BLOCK_SIZE = 32 ;

		public PACKET_V1_MEMORY() : base()
		{
		}
		public PACKET_V1_MEMORY( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public byte Location
		{
			get { return ReadFrameDataUint8( OFFSET_LOCATION ) ; }
			set { WriteFrameDataUint8( OFFSET_LOCATION, value ) ; }
		}
		public uint Address
		{
			get { return ReadFrameDataUint32( OFFSET_ADDR ) ; }
			set { WriteFrameDataUint32( OFFSET_ADDR, value ) ; }
		}

		public uint DataLength
		{
			get { return ReadFrameDataUint32( OFFSET_LENGTH ) ; }
			set { WriteFrameDataUint32( OFFSET_LENGTH, value ) ; }
		}

		public byte MapType
		{
			get { return ReadFrameDataUint8( OFFSET_MAPTYPE ) ; }
		}

		public string MapName
		{
			get { return ReadFrameDataString( OFFSET_NAME ) ; }
		}

		public byte[] GetBuffer()
		{
			// Allocates and copies DataLength bytes as read from the frame, so a length beyond the
			// frame buffer makes the copy throw.
			byte[] arBuffer = new byte[DataLength] ;
			ReadFrameDataBuffer( OFFSET_BUFFER, arBuffer, 0, (int) DataLength ) ;

			return arBuffer ;
		}

		public byte PutBuffer( byte[] data ) 
		{
			// At most 32 bytes are copied, ending at byte 44; a 40-byte array writes 32 bytes and
			// returns 32. DataLength is not set here.
			int length = data.GetLength( 0 ) ;
			if( length > MEMORY_BLOCK_SIZE )
			{
				length = MEMORY_BLOCK_SIZE ;
			}
			WriteFrameDataBuffer( data, 0, OFFSET_BUFFER, length ) ;

			return ( (byte) length ) ;
		}

	}
}
