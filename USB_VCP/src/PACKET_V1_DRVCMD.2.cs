/*
 * Lays out driver command packets as a one-byte sub-command at byte 4, a 16-bit value at bytes 5-6
 * and a 32-bit value at bytes 7-10, packed with no alignment padding.
 */
namespace USB_VCP
{
	public class PACKET_V1_DRVCMD : PACKET_V1_BASE
	{
		protected const byte OFFSET_DRVCMD = 4 ;
		protected const byte OFFSET_DATA1 = 5 ;
		protected const byte OFFSET_DATA2 = 7 ;

		public const byte CMD_DRVCMD = 0x50 ;	// Command for Driver Primitive Commands

		public PACKET_V1_DRVCMD() : base()
		{

		}
		public PACKET_V1_DRVCMD( PACKET_V1_BASE frame ) : base( frame )
		{

		}

		public byte DrvCmd
		{
			get { return ReadFrameDataUint8( OFFSET_DRVCMD ) ; }
			set { WriteFrameDataUint8( OFFSET_DRVCMD, value ) ; }
		}

		public ushort Data1
		{
			get { return ReadFrameDataUint16( OFFSET_DATA1 ) ; }
			set { WriteFrameDataUint16( OFFSET_DATA1, value ) ; }
		}

		public uint Data2
		{
			get { return ReadFrameDataUint32( OFFSET_DATA2 ) ; }
			set { WriteFrameDataUint32( OFFSET_DATA2, value ) ; }
		}



	}
}
