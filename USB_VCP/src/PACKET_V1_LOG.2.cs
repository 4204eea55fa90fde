/*
 * Turns a received log frame into a log record. The constructor decodes the info byte, the
 * millisecond time offset and the message once and keeps them, while Level is read from the frame
 * on each call. The info byte packs an exist flag in bit 7, a partial flag in bit 6 and a log
 * number in the low four bits. Once CalcuratedTime adds the offset to a reference time,
 * TranslatedTime shows a clock time; before that, it shows the relative offset.
 */
using System ;

namespace USB_VCP
{
	public class PACKET_V1_LOG : PACKET_V1_BASE, LOGMSG_PACKET
	{
		protected const byte OFFSET_INFO = 4 ;
		protected const byte OFFSET_LEVEL = 5 ;
		protected const byte OFFSET_TIME = 6 ;
		protected const byte OFFSET_MSG = 10 ;

		public const byte CMD_LOG = 0x40 ;

		public const byte LOG_INFO_LOG_EXIST = 0x80 ;		// 1 : Log exist.
		public const byte LOG_INFO_LOG_PARTIAL = 0x40 ;		// 1 : Log is partial.
		public const byte LOG_INFO_LOG_NO_MASK = 0x0F ;		// Log No.

		public const byte MAX_INCORRECT_RESPONSE = 20 ;

		private byte msginfo ;
		private TimeSpan timeOffset ;
		private string message ;

		private DateTime _TranslatedTime ;

		private string sTranslatedMessage ;

		public bool bFinalized ;

		public PACKET_V1_LOG( PACKET_V1_BASE frame ) : base( frame )
		{
			msginfo = ReadFrameDataUint8( OFFSET_INFO ) ;
			timeOffset = TimeSpan.FromMilliseconds( ReadFrameDataUint32( OFFSET_TIME ) ) ;
			message = ReadFrameDataString( OFFSET_MSG ) ;

			_TranslatedTime = DateTime.MinValue ;

			sTranslatedMessage = "" ;
		}

		public bool Exist
		{
			get { return ( msginfo & LOG_INFO_LOG_EXIST ) != 0 ; }
		}

		public bool Continue
		{
			get { return ( msginfo & LOG_INFO_LOG_PARTIAL ) != 0 ; }
		}

		public byte No
		{
			// For an info byte of 0xC3, this gives 3, and both Exist and Continue are true.
			get { return (byte) ( msginfo & LOG_INFO_LOG_NO_MASK ) ; }
		}

		public LOGLEVEL Level
		{
			get { return ( LOGLEVEL ) ReadFrameDataUint8( OFFSET_LEVEL ) ; }
		}

		public TimeSpan TimeOffset
		{
			get { return timeOffset ; }
		}

		public string Message
		{
			get { return message ; }
			// Replaces only the cached string; the frame bytes stay as received.
			set { message = value ; }
		}

		public string TranslatedMessage
		{
			get { return ( sTranslatedMessage ) ; }
		}

		public string TranslatedTime
		{
			get
			{
				// DateTime.MinValue marks a time that has not been calculated yet.
				if( _TranslatedTime != DateTime.MinValue )
				{
					return ( string.Format( "{0:HH:mm:ss.fff}", _TranslatedTime ) ) ;
				}
				else
				{
					// The hh specifier drops whole days, so 3723004 ms shows as +01:02:03.004.
					return ( string.Format( "+{0:hh\\:mm\\:ss\\.fff}", TimeOffset ) ) ;
				}
			}
		}

		public void TranslateMessage( string message )
		{
			sTranslatedMessage = message ;
		}

		public void CalcuratedTime( DateTime timeRef )
		{
			_TranslatedTime = timeRef.Add( timeOffset ) ;
		}
	}
}
