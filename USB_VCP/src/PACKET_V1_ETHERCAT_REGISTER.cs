/*
 * Describes register access packets: a 16-bit register offset at bytes 4-5, a one-byte length at
 * 6, and the register bytes from 7.
 */
namespace USB_VCP
{
	public class PACKET_V1_ETHERCAT_REGISTER : PACKET_V1_BASE
	{
		protected const byte OFFSET_OFFSET = 4 ;
		protected const byte OFFSET_LENGTH = 6 ;
		protected const byte OFFSET_REGDATA = 7 ;

		public const byte CMD_READ_ESC_REG = 0x97 ;
		public const byte CMD_WRITE_ESC_REG = 0x98 ;

		public const byte MAX_DATA_LENGTH = 56 ;

		public PACKET_V1_ETHERCAT_REGISTER() : base()
		{
		}

		public PACKET_V1_ETHERCAT_REGISTER( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public ushort Offset
		{
			get { return ReadFrameDataUint16( OFFSET_OFFSET ) ; }
			set { WriteFrameDataUint16( OFFSET_OFFSET, value ) ; }
		}

		public byte Length
		{
			get { return ReadFrameDataUint8( OFFSET_LENGTH ) ; }
			set
			{
				// Lengths over 56 are stored as 56; for example, 60 becomes 56, so the data from
				// byte 7 ends no later than byte 62.
				if( value > MAX_DATA_LENGTH )
				{
					WriteFrameDataUint8( OFFSET_LENGTH, MAX_DATA_LENGTH ) ;
				}
				else
				{
					WriteFrameDataUint8( OFFSET_LENGTH, value ) ;
				}
			}
		}

		public byte[] Data
		{
			get
			{
				byte[] data = new byte[Length] ;
				ReadFrameDataBuffer( OFFSET_REGDATA, data, 0, Length ) ;
				return data ;
			}
			set
			{
				// Copies value.Length bytes without clamping and without touching Length, so set
				// Length to match.
				WriteFrameDataBuffer( value, 0, OFFSET_REGDATA, value.Length ) ;
			}
		}
	}
}
