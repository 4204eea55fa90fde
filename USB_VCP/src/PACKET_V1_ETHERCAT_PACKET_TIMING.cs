/*
 * Reads a timing reply that holds up to 15 32-bit values starting at byte 4.
 */
namespace USB_VCP
{
	public class PACKET_V1_ETHERCAT_PACKET_TIMING : PACKET_V1_BASE
	{ 
		protected const byte OFFSET_TIMINGDATA = 4;

		public const byte CMD_PACKET_TIMING = 153;

		public const byte MAX_DATA_COUNT = 15;

		public PACKET_V1_ETHERCAT_PACKET_TIMING() : base()
		{

		}

		public PACKET_V1_ETHERCAT_PACKET_TIMING( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public uint GetData( uint index )
		{
			// Out-of-range indexes give 0. Index 2 reads bytes 12-15, and the last index, 14,
			// reads bytes 60-63.
			if( index >= MAX_DATA_COUNT )
				return 0 ;
			else
				return ReadFrameDataUint32( OFFSET_TIMINGDATA + 4 * (int) index ) ;
		}
	}
}
