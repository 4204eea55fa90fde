/*
 * Serves both directions of the object watch exchange over the same frame bytes. The request
 * carries a 30-byte block of object identifiers from byte 4. The reply reuses byte 4 onward for a
 * status byte, control and status words, two signed mode bytes, an error code, and 32-bit input
 * and output words. After these come up to 10 32-bit data values from byte 21. Read the reply
 * properties only on a received frame, since they overlap the request layout.
 */
namespace USB_VCP
{
	public class PACKET_V1_ETHERCAT_WATCH : PACKET_V1_BASE
	{
		protected const byte OFFSET_WATCH_INDEX = 4 ;
		protected const byte OFFSET_WATCH_SUBINDEX = 6 ;

		protected const byte OFFSET_WATCH_ALSTATUS = 4 ;
		protected const byte OFFSET_WATCH_CONTROLWORD = 5 ;
		protected const byte OFFSET_WATCH_STATUSWORD = 7 ;
		protected const byte OFFSET_WATCH_MODE_OP = 9 ;
		protected const byte OFFSET_WATCH_MODE_DP = 10 ;
		protected const byte OFFSET_WATCH_ERRORCODE = 11 ;
		protected const byte OFFSET_WATCH_INPUT = 13 ;
		protected const byte OFFSET_WATCH_OUTPUT = 17 ;
		protected const byte OFFSET_WATCH_DATA = 21 ;

		public const byte CMD_WATCH_OBJECTS = 0x96 ;
		public const byte MAX_WATCH_OBJECTS_CNT = 10 ;
		public PACKET_V1_ETHERCAT_WATCH() : base()
		{
		}

		public PACKET_V1_ETHERCAT_WATCH( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public void SetObjectsIndex( byte[] buffID )
		{
			// buffID must hold at least 30 bytes, or the copy throws.
			WriteFrameDataBuffer( buffID, 0, OFFSET_WATCH_INDEX, 6 * 5 ) ;
		}

		public byte AlStatus
		{
			get { return ReadFrameDataUint8( OFFSET_WATCH_ALSTATUS ) ; }
		}
		public ushort ControlWord
		{
			get { return ReadFrameDataUint16( OFFSET_WATCH_CONTROLWORD ) ; }
		}
		public ushort StatusWord
		{
			get { return ReadFrameDataUint16( OFFSET_WATCH_STATUSWORD ) ; }
		}
		public sbyte ModeOfOp
		{
			get { return (sbyte)ReadFrameDataUint8( OFFSET_WATCH_MODE_OP ) ; }
		}
		public sbyte ModeOfDisp
		{
			get { return (sbyte)ReadFrameDataUint8( OFFSET_WATCH_MODE_DP ) ; }
		}
		public ushort ErrorCode
		{
			get { return ReadFrameDataUint16( OFFSET_WATCH_ERRORCODE ) ; }
		}
		public uint Input
		{
			get { return ReadFrameDataUint32( OFFSET_WATCH_INPUT ) ; }
		}
		public uint Output
		{
			get { return ReadFrameDataUint32( OFFSET_WATCH_OUTPUT ) ; }
		}

		public int GetData( uint index )
		{
			if( index >= MAX_WATCH_OBJECTS_CNT )
			{
				return 0 ;
			}
			else
			{
				// Index 9 reads bytes 57-60. The unsigned value is cast, so 0xFFFFFFFF becomes -1.
				return ( int ) ReadFrameDataUint32( OFFSET_WATCH_DATA + 4 * (int)index ) ;
			}
		}
	}
}
