/*
 * Wraps a 64-byte USB frame and gives typed access to it. The constructor sets the length and
 * version, Command sits at byte 3, and the Read/Write helpers take absolute indexes into
 * FrameBuffer. Derived packet classes lay out their payloads from byte 4 by passing their own
 * offset constants to these helpers. The copying constructor lets a received generic packet be
 * read again through a derived class's layout. Multi-byte values go through BitConverter, so they
 * use the host byte order, which is little-endian on common x86 hosts.
 */
using System;

namespace USB_VCP
{
	public class PACKET_V1_BASE
	{

		private PACKET_FRAME m_packet ;

		public const byte PROTOCOL_VER = 0x01 ;

		protected const byte OFFSET_COMMAND = 0x03 ;
		protected const byte OFFSET_DATA = 0x04 ;

		public const byte PACKET_FRAME_LENGTH = 64;	// data frame
		public const byte PACKET_DATA_LENGTH = 62 ;

		/// <summary>
		/// New frames start with Length set to 62 and Version set to 1; the caller then sets
		/// Command and the payload.
		/// </summary>
		public PACKET_V1_BASE()
		{
			m_packet = new PACKET_FRAME() ;
			m_packet.Length = PACKET_DATA_LENGTH ;
			m_packet.Version = PROTOCOL_VER ;
		}

		/// <summary>
		/// Uses the other packet's frame rather than building a new one, which is how a received
		/// frame is read through a derived packet class.
		/// </summary>
		public PACKET_V1_BASE( PACKET_V1_BASE packet )
		{
			m_packet = packet.m_packet ;
		}

		public override string ToString()
		{
			return m_packet.ToString() ;
		}
		public string ToShortString()
		{
			return m_packet.ToShortString() ;
		}
		public byte[] FrameBuffer
		{
			get { return m_packet.FrameBuffer ; }
		}

		public byte FrameSize
		{
			get { return m_packet.FrameSize ; }
			set { m_packet.FrameSize = value ; }
		}

		public byte Version
		{
			get { return m_packet.Version ; }
		}

		public byte Command
		{
			get { return m_packet.FrameBuffer[OFFSET_COMMAND] ; }
			set { m_packet.FrameBuffer[OFFSET_COMMAND] = value ; }
		}

		/// <summary>
		/// Offsets here and in the helpers below index FrameBuffer directly, not the data area; an
		/// index or span past the end of the buffer throws.
		/// </summary>
		public byte ReadFrameDataUint8( int offset )
		{
			return m_packet.FrameBuffer[offset] ;
		}
		public ushort ReadFrameDataUint16( int offset )
		{
			return BitConverter.ToUInt16( m_packet.FrameBuffer, offset ) ;
		}
		public UInt32 ReadFrameDataUint32( int offset )
		{
			return BitConverter.ToUInt32( m_packet.FrameBuffer, offset ) ;
		}
		public void ReadFrameDataBuffer( int srcoffset, byte[] dest, int destoffset, int length )
		{
			Buffer.BlockCopy( m_packet.FrameBuffer, srcoffset, dest, destoffset, length ) ;
		}
		/// <summary>
		/// Decodes with Encoding.Default from offset up to byte 62 and cuts at the first NUL. If
		/// there is no NUL, the whole range is kept; for example, offset 10 decodes 52 bytes.
		/// </summary>
		public string ReadFrameDataString( int offset )
		{
			// String must be terminated with '\0'
			string str = System.Text.Encoding.Default.GetString( m_packet.FrameBuffer, offset, PACKET_DATA_LENGTH - offset ) ;
			int length = str.IndexOf( '\0' ) ;
			if( length >= 0 ) str = str.Remove( length ) ;

			return str ;
		}
		/// <summary>
		/// Only the low 8 bits of the char are stored.
		/// </summary>
		public void WriteFrameDataInt8( int offset, char data )
		{
			m_packet.FrameBuffer[offset] = ( byte ) data ;
		}
		public void WriteFrameDataUint8( int offset, byte data )
		{
			m_packet.FrameBuffer[offset] = data ;
		}
		public void WriteFrameDataInt16( int offset, Int16 data )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( data ), 0, m_packet.FrameBuffer, offset, 2 ) ;
		}
		public void WriteFrameDataUint16( int offset, UInt16 data )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( data ), 0, m_packet.FrameBuffer, offset, 2 ) ;
		}
		public void WriteFrameDataInt32( int offset, Int32 data )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( data ), 0, m_packet.FrameBuffer, offset, 4 ) ;
		}
		public void WriteFrameDataUint32( int offset, UInt32 data )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( data ), 0, m_packet.FrameBuffer, offset, 4 ) ;
		}
		public void WriteFrameDataBuffer( byte[] src, int srcoffset, int destoffset, int length )
		{
			Buffer.BlockCopy( src, srcoffset, m_packet.FrameBuffer, destoffset, length ) ;
		}
	}
}
