/*
 * Decodes object description replies: the index is at bytes 4-5 and the subindex at 6. Type,
 * length and access are 16-bit values at 7, 9 and 11, followed by a NUL-terminated name from 13.
 * ObjectInfo and ObjectDesc read the same bytes on every access and build a new result each time.
 * They differ only in whether byte 6 is stored as the maximum subindex or as the subindex. Index
 * and Subindex are also writable, for building the request.
 */
namespace USB_VCP
{
	public class PACKET_V1_ETHERCAT_OBJDESC : PACKET_V1_BASE
	{
		protected const byte OFFSET_OBJ_INDEX = 4 ;
		protected const byte OFFSET_OBJ_SUBINDEX = 6 ;
		protected const byte OFFSET_DESC_TYPE = 7 ;
		protected const byte OFFSET_DESC_LENGTH = 9 ;
		protected const byte OFFSET_DESC_ACCESS = 11 ;
		protected const byte OFFSET_DESC_NAME = 13 ;

		public const byte CMD_GET_NEXT_OBJINFO = 0x91 ;
		public const byte CMD_GET_OBJ_DESC = 0x92 ;

		public PACKET_V1_ETHERCAT_OBJDESC() : base()
		{
		}

		public PACKET_V1_ETHERCAT_OBJDESC( PACKET_V1_BASE frame ) : base( frame )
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

		public ECATOBJ_INFO ObjectInfo
		{
			get
			{
				ECATOBJ_INFO info = new ECATOBJ_INFO() ;
				info.Index = ReadFrameDataUint16( OFFSET_OBJ_INDEX ) ;
				info.MaxSubindex = ReadFrameDataUint8( OFFSET_OBJ_SUBINDEX ) ;
				info.ObjType = ReadFrameDataUint16( OFFSET_DESC_TYPE ) ;
				info.Length = ReadFrameDataUint16( OFFSET_DESC_LENGTH ) ;
				info.Access = ReadFrameDataUint16( OFFSET_DESC_ACCESS ) ;
				// The name can use at most 49 bytes, from byte 13 up to the 62-byte string limit.
				info.Name = ReadFrameDataString( OFFSET_DESC_NAME ) ;

				return info ;
			}
		}
		public ECATOBJ_DESC ObjectDesc
		{
			get
			{
				ECATOBJ_DESC info = new ECATOBJ_DESC() ;
				info.Index = ReadFrameDataUint16( OFFSET_OBJ_INDEX ) ;
				info.Subindex = ReadFrameDataUint8( OFFSET_OBJ_SUBINDEX ) ;
				info.ObjType = ReadFrameDataUint16( OFFSET_DESC_TYPE ) ;
				info.Length = ReadFrameDataUint16( OFFSET_DESC_LENGTH ) ;
				info.Access = ReadFrameDataUint16( OFFSET_DESC_ACCESS ) ;
				info.Name = ReadFrameDataString( OFFSET_DESC_NAME ) ;

				return info ;
			}
		}
	}
}
