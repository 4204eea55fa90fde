/*
 * Reads and writes single object values: a 16-bit ID at bytes 4-5, a signed 32-bit value at 6-9,
 * and a read-only result byte at 10.
 */
namespace USB_VCP
{
	public class PACKET_V1_OBJECT : PACKET_V1_BASE
	{
		protected const byte OFFSET_ID = 4 ;
		protected const byte OFFSET_VALUE = 6 ;
		protected const byte OFFSET_RESULT = 10 ;

		public const byte CMD_READ = 0x11 ;
		public const byte CMD_WRITE = 0x12 ;
		public const byte CMD_RESET = 0x13 ;
		public const byte CMD_WRITE2 = 0x14 ;

		public PACKET_V1_OBJECT() : base()
		{
		}

		public PACKET_V1_OBJECT( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public ushort ID
		{
			get { return ReadFrameDataUint16( OFFSET_ID ) ; }
			set { WriteFrameDataUint16( OFFSET_ID, value ) ; }
		}
		public int Value
		{
			// The value is written as Int32 and read back as UInt32 cast to int, so on a
			// little-endian host -5 round-trips through bytes FB FF FF FF.
			get { return (int) ReadFrameDataUint32( OFFSET_VALUE ) ; }
			set { WriteFrameDataInt32( OFFSET_VALUE, value ) ; }
		}
		public byte Result
		{
			get { return ReadFrameDataUint8( OFFSET_RESULT ) ; }
		}

	}
}
