/*
 * Builds and reads object value transfers: the index is at bytes 4-5 and the subindex at 6. A
 * read-only result byte sits at 7, a 16-bit length at 8-9, and the value bytes start at 10.
 */
namespace USB_VCP
{
	public class PACKET_V1_ETHERCAT_OBJVALUE : PACKET_V1_BASE
	{
		protected const byte OFFSET_OBJ_INDEX = 4 ;
		protected const byte OFFSET_OBJ_SUBINDEX = 6 ;
		protected const byte OFFSET_ACCESS_RESULT = 7 ;
		protected const byte OFFSET_RW_LENGTH = 8 ;
		protected const byte OFFSET_RW_BUFFER = 10 ;

		public const byte CMD_READ_OBJ_VALUE = 0x94 ;
		public const byte CMD_WRITE_OBJ_VALUE = 0x95 ;

		public PACKET_V1_ETHERCAT_OBJVALUE() : base()
		{
		}

		public PACKET_V1_ETHERCAT_OBJVALUE( PACKET_V1_BASE frame ) : base( frame )
		{
		}
		public ushort Index
		{
			get { return ReadFrameDataUint16( OFFSET_OBJ_INDEX ) ; }
			set { WriteFrameDataUint16( OFFSET_OBJ_INDEX, value ) ; }
		}
		public byte Subindex
		{
			get { return ReadFrameDataUint8( OFFSET_OBJ_SUBINDEX ) ; }
			set { WriteFrameDataUint8( OFFSET_OBJ_SUBINDEX, value ) ; }
		}

		public byte AccessResult
		{
			get { return ReadFrameDataUint8( OFFSET_ACCESS_RESULT ) ; }
		}

		public ushort ValueLength
		{
			get { return ReadFrameDataUint16( OFFSET_RW_LENGTH ) ; }
			set { WriteFrameDataUint16( OFFSET_RW_LENGTH, value ) ; }
		}
		public byte[] Value
		{
			get
			{
				// Copies exactly ValueLength bytes, so a length reaching past the frame buffer
				// makes the copy throw; a length of zero gives an empty array.
				byte[] data = new byte[ValueLength] ;
				ReadFrameDataBuffer( OFFSET_RW_BUFFER, data, 0, ValueLength ) ;
				return data ;
			}
			set
			{
				// Copies all value.Length bytes but leaves ValueLength unchanged, so set that
				// field as well.
				WriteFrameDataBuffer( value, 0, OFFSET_RW_BUFFER, value.Length ) ;
			}
		}

	}
}
