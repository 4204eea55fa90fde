/*
 * Decodes error and warning history entries. The entry index is at byte 4 and is also written for
 * requests. A code type sits at 5 and a 16-bit code at 6-7. Two 32-bit times follow at 8 and 12,
 * then five 32-bit data words from 16 to 35.
 */
using System;

namespace USB_VCP
{
	public class PACKET_V1_HISTORY : PACKET_V1_BASE
	{
		protected const byte OFFSET_INDEX = 4 ;
		protected const byte OFFSET_CODETYPE = 5 ;
		protected const byte OFFSET_CODE = 6 ;
		protected const byte OFFSET_LIFETIME = 8 ;
		protected const byte OFFSET_CURRTIME = 12 ;
		protected const byte OFFSET_DATA1 = 16 ;
		protected const byte OFFSET_DATA2 = 20 ;
		protected const byte OFFSET_DATA3 = 24 ;
		protected const byte OFFSET_DATA4 = 28 ;
		protected const byte OFFSET_DATA5 = 32 ;

		public const byte CMD_HISTORY_ERROR     = 0x71 ;
		public const byte CMD_HISTORY_WARNING   = 0x72 ;

		public PACKET_V1_HISTORY() : base()
		{
		}
		public PACKET_V1_HISTORY( PACKET_V1_BASE frame ) : base( frame )
		{
		}

		public byte Index
		{
			get { return ReadFrameDataUint8( OFFSET_INDEX ) ; }
			set { WriteFrameDataUint8( OFFSET_INDEX, value ) ; }
		}

		public byte CodeType
		{
			get { return ReadFrameDataUint8( OFFSET_CODETYPE ) ; }
		}

		public ushort Code
		{
			get { return ReadFrameDataUint16( OFFSET_CODE ) ; }
		}

		public TimeSpan Lifetime
		{
			// The stored value counts seconds, so 3661 gives 1 hour, 1 minute and 1 second.
			get { return TimeSpan.FromSeconds( ReadFrameDataUint32( OFFSET_LIFETIME ) ) ; }
		}
		public UInt32 CurrTime
		{
			get { return ReadFrameDataUint32( OFFSET_CURRTIME ) ; }
		}
		public UInt32[] HistoryData
		{
			get
			{
				UInt32[] data = new UInt32[5] ;

				for( int i = 0 ; i < 5 ; i ++ )
				{
					// The offsets 16, 20, 24, 28 and 32 match the DATA1 to DATA5 constants.
					data[i] = ReadFrameDataUint32( OFFSET_DATA1 + i * 4 ) ;
				}

				return data ;
			}
		}

	}
}
