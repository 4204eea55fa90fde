/*
 * Decodes motion object info replies. ID, index and attribute are 16-bit values at bytes 4, 6 and
 * 8. Minimum, maximum, current and default values follow as 32-bit words at 10, 14, 18 and 22.
 * ObjectInfo reads all of them afresh on each access into a new MOBJINFO; only ID is writable, for
 * the request.
 */
namespace USB_VCP
{
	public class PACKET_V1_OBJINFO : PACKET_V1_BASE
	{
		protected const byte OFFSET_ID = 4 ;
		protected const byte OFFSET_INDEX = 6 ;
		protected const byte OFFSET_ATTR = 8 ;
		protected const byte OFFSET_MIN = 10 ;
		protected const byte OFFSET_MAX = 14 ;
		protected const byte OFFSET_VALUE = 18 ;
		protected const byte OFFSET_DEFAULT = 22 ;

		public const byte CMD_OBJINFO_MOTION = 0x21 ;

		public PACKET_V1_OBJINFO() : base()
		{
		}

		public PACKET_V1_OBJINFO( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public ushort ID
		{
			get { return ReadFrameDataUint16( OFFSET_ID ) ; }
			set { WriteFrameDataUint16( OFFSET_ID, value ) ; }
		}
		public MOBJINFO ObjectInfo
		{
			get
			{
				MOBJINFO objectInfo = new MOBJINFO() ;

				objectInfo.ObjectID = ReadFrameDataUint16( OFFSET_ID ) ;
				objectInfo.Index = ReadFrameDataUint16( OFFSET_INDEX ) ;
				objectInfo.Attribute = ReadFrameDataUint16( OFFSET_ATTR ) ;
				// The words are unsigned in the frame and cast, so 0xFFFFFFFF becomes -1.
				objectInfo.RangeMin = ( int ) ReadFrameDataUint32( OFFSET_MIN ) ;
				objectInfo.RangeMax = ( int ) ReadFrameDataUint32( OFFSET_MAX ) ;
				objectInfo.Value = ( int ) ReadFrameDataUint32( OFFSET_VALUE ) ;
				objectInfo.DefaultValue = ( int ) ReadFrameDataUint32( OFFSET_DEFAULT ) ;

				return objectInfo ;
			}
		}
	}
}
