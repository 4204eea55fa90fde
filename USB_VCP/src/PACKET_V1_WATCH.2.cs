/*
 * Handles watch packets in which the request writes 60 bytes of object IDs from byte 4, and the
 * reply reuses those same bytes as 15 32-bit values read back as ints.
 */
namespace USB_VCP
{
	public class PACKET_V1_WATCH : PACKET_V1_BASE
	{

		protected const byte OFFSET_PACK = 4 ;
		protected const byte OFFSET_INDEX = 6 ;
		protected const byte OFFSET_VALUE = 4 ;

		public const byte CMD_WATCH_OBJECT = 0x30 ;
		public const byte MAX_WATCH_COUNT = 15 ;

		public PACKET_V1_WATCH() : base()
		{
		}

		public PACKET_V1_WATCH( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public int GetValue( byte index )
		{

			// Out-of-range indexes give 0; index 14 reads bytes 60-63.
			if( index >= MAX_WATCH_COUNT )
				return 0 ;
			else
				return (int) ReadFrameDataUint32( OFFSET_VALUE + 4 * index ) ;
		}

		public int[] GetValues()
		{
			int[] ret = new int[MAX_WATCH_COUNT] ;

			for( int i = 0 ; i < MAX_WATCH_COUNT ; i++ )
			{
				ret[i] = (int) ReadFrameDataUint32( OFFSET_VALUE + 4 * i ) ;
			}

			return ( ret ) ;
		}

		public void WriteObjectIDBuffer( byte[] src )
		{
			// src must hold at least 60 bytes, or the copy throws.
			WriteFrameDataBuffer( src, 0, OFFSET_PACK, MAX_WATCH_COUNT * 4 ) ;
		}

	}
}
