/*
 * Reads and writes general exchange packets whose payload is either a 32-bit value at byte 4 (with
 * a second, read-only value at byte 8) or text starting at byte 4.
 */
namespace USB_VCP
{
	public class PACKET_V1_COMM : PACKET_V1_BASE
	{
		protected const byte OFFSET_DATA1 = 4 ;
		protected const byte OFFSET_DATA2 = 8 ;

		public const byte CMD_NOK = 0x01 ;
		public const byte CMD_HELLO = 0x02 ;	// Bi-Directional
		public const byte CMD_READ_TIME = 0x03 ;	// Bi-Directional
		public const byte CMD_LOG_LEVEL = 0x04 ;
		public const byte CMD_NETWORK_TYPE = 0x05 ;
		public const byte CMD_FEATURE_AVAIL = 0x06 ;

		public PACKET_V1_COMM() : base()
		{
		}

		public PACKET_V1_COMM( PACKET_V1_BASE frame ) : base( frame )
		{
		}


		public uint Data
		{
			get { return ReadFrameDataUint32( OFFSET_DATA1 ) ; }
			set { WriteFrameDataUint32( OFFSET_DATA1, value ) ; }
		}

		public uint Data2
		{
			get { return ReadFrameDataUint32( OFFSET_DATA2 ) ; }
		}

		/// <summary>
		/// Overlaps Data: the same bytes from offset 4 are read as a NUL-terminated string.
		/// </summary>
		public string Text
		{
			get { return ReadFrameDataString( OFFSET_DATA1 ) ; }
		}

	}
}
