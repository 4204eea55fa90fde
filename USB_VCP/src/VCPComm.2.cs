/*
 * Talks to a device over a USB virtual COM port using frames that begin with a 0xAA header byte
 * followed by a length byte. VCPComm opens the port, writes prepared frame buffers, and reads one
 * frame at a time: it hunts for the header, reads the length, then reads that many bytes under
 * short polling deadlines, counting frames sent and received per connection. GetComPortNames finds
 * present ports whose registry entries match a USB VID/PID. PACKET_FRAME holds the 64-byte buffer
 * layout, and the AT_* classes pack named bit fields into a 16-bit and a 32-bit word.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO.Ports;
using Microsoft.Win32;
using NLog;


namespace USB_VCP
{
    /// <summary>
    /// Wraps one SerialPort for its whole lifetime. Connect can be called again to reopen the port
    /// under another name.
    /// </summary>
    public class VCPComm
    {
        protected readonly Logger m_Logger;

        /// <summary>
        /// Shared window for the length byte and the frame body once the header is found. It is not
        /// restarted between those two stages.
        /// </summary>
        private const int PACKET_TIMEOUT = 50;	// ms. read packet timeout

        public const int VCPRECV_OK = 0;
        /// <summary>
        /// Same value as VCPRECV_OK. RecvAPacket returns it when no header arrives before the
        /// caller's timeout, whereas a successful read returns the frame length, which is at least
        /// 5.
        /// </summary>
        public const int VCPRECV_EMPTY = 0;
        /// <summary>
        /// Returned when 100 bytes were read without seeing a header byte.
        /// </summary>
        public const int VCPRECV_GARBAGE = -1;
        /// <summary>
        /// No length byte arrived within PACKET_TIMEOUT after the header.
        /// </summary>
        public const int VCPRECV_TO_LENGTH = -2;
        /// <summary>
        /// Length byte outside the range 3 to MAX_DATA_SIZE.
        /// </summary>
        public const int VCPRECV_LENGTH_ERR = -3;
        /// <summary>
        /// Frame body was still incomplete when PACKET_TIMEOUT expired.
        /// </summary>
        public const int VCPRECV_TO_DATA = -4;
        /// <summary>
        /// Port found closed, or any exception thrown during a receive.
        /// </summary>
        public const int VCPRECV_DISCONNECT = -5;

        /// <summary>
        /// Set only by Connect after a successful open and cleared by Close. It is not updated if
        /// the port drops on its own, so send and receive check SerialPort.IsOpen themselves.
        /// </summary>
        public bool IsConnected { private set; get; }
        private SerialPort m_SerialPort;

        #region 통계, 진단 정보
        /// <summary>
        /// Empty while the port is closed, even if a name has been assigned.
        /// </summary>
        public string PortName  {  get { return (m_SerialPort.IsOpen) ? m_SerialPort.PortName : "";  } }

        /// <summary>
        /// Reset to 0 by each Connect. Only writes that did not throw are counted.
        /// </summary>
        public UInt32 PacketCountSent { get; private set; }

        public UInt32 PacketCountRecved { get; private set; }
        #endregion
        #region 생성자, 소멸자

		/// <summary>
		/// The SerialPort is created once here and reused by every Connect.
		/// </summary>
		public VCPComm() : base()
        {
            m_Logger = LogManager.GetLogger("VCPComm");
            m_SerialPort = new SerialPort();
        }
        #endregion
        #region 접속, Serial Port/Socket 관련 메소드
        /// <summary>
        ///	지정한 포트이름으로 연결한다.
        /// </summary>
        /// <param name="sPortName"></param>
        public bool Connect(string sPortName)
        {
			// Any open port is closed first, so reconnecting to the same name works and the
			// counters restart.
			if(IsConnected || m_SerialPort.IsOpen)
			{
                Close();
			}

            PacketCountSent = 0;
            PacketCountRecved = 0;
            m_SerialPort.PortName = sPortName;
            // Fixed 921600 baud with 10 ms read and write timeouts. DTR is raised when the port
            // opens.
            m_SerialPort.BaudRate = 921600;
            m_SerialPort.ReadTimeout = 10;
            m_SerialPort.WriteTimeout = 10;
            m_SerialPort.DtrEnable = true;
            try
            {
                m_SerialPort.Open();
            }
            catch (System.IO.IOException)
            {
                IsConnected = false;
            }
            catch (Exception exc)
            {
                IsConnected = false;
                m_Logger.Fatal("Failed to open {0}. {1}", sPortName, exc.Message.Trim());
            }
            if(m_SerialPort.IsOpen)
            {
                // Bytes left over from before the open are dropped, so the first RecvAPacket
                // starts on fresh data.
                m_SerialPort.DiscardInBuffer();
                m_SerialPort.DiscardOutBuffer();
                IsConnected = true;
                m_Logger.Fatal("{0} opened.", sPortName);
            }
            return IsConnected;
        }
        /// <summary>
        /// Clears IsConnected before closing. Exceptions from SerialPort.Close are swallowed, so
        /// Close can be called in any state.
        /// </summary>
        public void Close()
        {
            IsConnected = false;
            if(m_SerialPort.IsOpen)
            {
                try
                {
                    m_Logger.Fatal("{0} closed.", m_SerialPort.PortName);
                    m_SerialPort.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 지정한 VCP에 Frame을 Send한다.
        /// </summary>
        /// <param name="framedata"></param>
        /// <param name="framesize"></param>
        public bool SendAPacket(byte[] framedata, byte framesize)
        {
            // Writes exactly framesize bytes from the start of framedata, so the caller must pass
            // the real frame length. Returns false and logs when the port is closed or the write
            // throws, which includes a write taking longer than the 10 ms timeout.
            if (m_SerialPort.IsOpen)
            {
                try
                {
                    m_SerialPort.Write(framedata, 0, (int)framesize);
                }
                catch (Exception exc)
                {
                    m_Logger.Fatal(">> Disconnected. (exception {0})", exc.Message.Trim());
                    return false;
                }
                PacketCountSent++;
                return true;
            }
            m_Logger.Fatal(">> Disconnected.");
            return false;
        }
        /// <summary>
        /// 지정한 VCP에서 수신포트에 Frame이 있는지 확인하여 Frame을 받는다.
        /// </summary>
        /// <param name="framedata"></param>
        public int RecvAPacket(byte[] framedata, uint timeout)
        {
            {
                // Byte counters are enough because a frame is at most 64 bytes: 1 header byte, 1
                // length byte and up to 62 more.
                byte br = 0, gets, count = 0;

                // Any exception during a receive, including a 10 ms read timeout, is reported as
                // VCPRECV_DISCONNECT without closing the port.
                try
                {
                    count = 0;
                    var trytimeout = DateTime.Now.AddMilliseconds(timeout);
                    // Hunts for the header one byte at a time and discards other bytes. It gives
                    // up with GARBAGE after 100 bytes, or with EMPTY when the caller's timeout
                    // passes first. Thread.Sleep(0) yields the thread between polls.
                    do
                    {
                        if (false == m_SerialPort.IsOpen)
                        {
                            m_Logger.Fatal(">> Disconnected.");
                            return (int)VCPRECV_DISCONNECT;
                        }
                        if (m_SerialPort.BytesToRead > 0)
                        {
                            br = (byte)m_SerialPort.ReadByte();
                            count++;
                            if (br == PACKET_FRAME.VCPPTC_HEADER)
                            {
                                framedata[(byte)0] = (byte)br;
                                break;
                            }
                        }
                        else Thread.Sleep(0);
                        if (trytimeout < DateTime.Now) return (int)VCPRECV_EMPTY;
                    } while (count < 100);
                    if (br != PACKET_FRAME.VCPPTC_HEADER)
                    {
                        m_Logger.Debug("- RecvPacket({0}) : Failed to find header", PacketCountRecved);
                        return (int)VCPRECV_GARBAGE;
                    }

                    // From here, the length byte and the body together must arrive within 50 ms of
                    // the header.
                    trytimeout = DateTime.Now.AddMilliseconds(PACKET_TIMEOUT);
                    while (m_SerialPort.BytesToRead <= 0)
                    {
                        if (trytimeout < DateTime.Now)
                        {
                            if (m_SerialPort.IsOpen)
                            {
                                m_Logger.Debug("- RecvPacket({0}) : No length data", PacketCountRecved);
                                return (int)VCPRECV_TO_LENGTH;
                            }
                            m_Logger.Fatal(">> Disconnected.");
                            return (int)VCPRECV_DISCONNECT;
                        }
                        Thread.Sleep(0);
                    }
                    br = (byte)m_SerialPort.ReadByte();
                    // Length must be 3 to 62. It counts the bytes after the length byte, so the
                    // whole frame is length+2 bytes; length 62 gives 64, the full buffer.
                    // framedata must hold at least that many bytes.
                    if (((byte)(br)) > (PACKET_FRAME.MAX_DATA_SIZE) || ((byte)(br)) <= 2)
                    {
                        m_Logger.Debug("- RecvPacket({0}) : No enough buffer size", PacketCountRecved);
                        return (int)VCPRECV_LENGTH_ERR;
                    }

                    framedata[(int)1] = (byte)br;
                    count = 2;

                    if (((byte)(br)) > 0)
                    {
                        gets = (byte)(br);
                        while (gets > 0)
                        {
                            if (false == m_SerialPort.IsOpen)
                            {
                                m_Logger.Fatal(">> Disconnected.");
                                return (int)VCPRECV_DISCONNECT;
                            }
                            if (m_SerialPort.BytesToRead > 0)
                            {
                                // Read may return fewer bytes than asked, so gets and count track
                                // the remainder. Example with length 10: count starts at 2, reads
                                // of 6 and then 4 bytes leave count at 12, which is returned.
                                var recved = m_SerialPort.Read(framedata, count, (int)gets);
                                gets = (byte)(gets - recved);
                                count = (byte)(count + recved);
                            }
                            else
                            {
                                // The deadline is checked only while no bytes are waiting, so data
                                // that keeps arriving is read even past the window.
                                if (trytimeout < DateTime.Now)
                                {
                                    m_Logger.Debug("- RecvPacket({0}) : No enough frame data (DATA)", PacketCountRecved);
                                    return (int)VCPRECV_TO_DATA;
                                }
                                Thread.Sleep(0);
                            }
                        }
                    }
                    else
                    {
                        m_Logger.Debug("- RecvPacket({0}) : Length is Zero", PacketCountRecved);
                    }
                }
                catch (Exception exc)
                {
                    m_Logger.Fatal(">> Disconnected. (exception {0})", exc.Message.Trim());
                    return (int)VCPRECV_DISCONNECT;
                }
                // Only complete frames are counted. The returned count is the full frame length,
                // including the header and length bytes.
                PacketCountRecved++;
                return (int)count;
            }
        }
		#endregion

		#region 유틸리티
        /// <summary>
        /// Searches HKLM\SYSTEM\CurrentControlSet\Enum for device keys matching the VID/PID, then
        /// reads each instance's Device Parameters\PortName. With the defaults the pattern is
        /// ^VID_0483.PID_5740, where the dot accepts any separator and case is ignored. Returns an
        /// empty list when nothing matches. Registry access errors propagate.
        /// </summary>
        public static List<string> GetComPortNames(ushort VID = 0x0483, ushort PID = 0x5740)
        {
            var device_id = new Regex(string.Format(@"^VID_{0:X4}.PID_{1:X4}", VID, PID), RegexOptions.IgnoreCase);

            var portnames = SerialPort.GetPortNames();
            List<string> ports = new List<string>();
            using (var list_key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum"))
            if (list_key != null)
            {
                foreach (var key_name in list_key.GetSubKeyNames())
                using (var device_key = list_key.OpenSubKey(key_name))
                {
                    if (device_key == null) continue;
                    foreach (var disp_name in device_key.GetSubKeyNames())
                    {
                        if (disp_name != null && disp_name.Length > 0 && device_id.Match(disp_name).Success)
                        {
                            using (var device = device_key.OpenSubKey(disp_name))
                            if (device != null)
                            {
                                foreach (var devicekey in device.GetSubKeyNames())
                                {
                                    if (devicekey != null && devicekey.Length > 0)
                                    {
                                        using (var port_key = device.OpenSubKey(devicekey))
                                        if (port_key != null)
                                        {
                                            using (var port_name = port_key.OpenSubKey("Device Parameters"))
                                            if (port_name != null)
                                            {
                                                var port = port_name.GetValue("PortName");
                                                if (port != null && port is string && ((string)port).Length > 0)
                                                {
                                                    // Keeps only port names that SerialPort.GetPortNames
                                                    // currently lists, which drops registry entries for
                                                    // ports not present now.
                                                    if (Array.IndexOf(portnames, port) >= 0)
                                                    {
                                                        ports.Add((string)port);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ports;
        }
		#endregion
    }

    #region VCPComm 구조체
    /// <summary>
    /// Frame buffer with the header at offset 0, the length at 1, the version at 2 and the payload
    /// from 3. The header byte is set on construction and is not changed by this class.
    /// </summary>
    public class PACKET_FRAME
    {
        public const byte VCPPTC_HEADER = 0xAA;
        public const byte MAX_FRAME_SIZE = 64;
        public const byte MAX_DATA_SIZE = 62;
        public const byte OFFSET_HEADER = 0;
        public const byte OFFSET_LENGTH = 1;
        public const byte OFFSET_VERSION = 2;
        public const byte OFFSET_FRAMEDATA = 3;

        private byte framesize;
        /// <summary>
        /// Always 64 bytes. FrameSize limits only how many bytes ToString and ToShortString show.
        /// </summary>
        protected byte[] buffer = new byte[MAX_FRAME_SIZE];

        public PACKET_FRAME()
        {
            // Header
            buffer[OFFSET_HEADER] = VCPPTC_HEADER;
            // Defaults to the full buffer, so ToString prints all 64 bytes until FrameSize is set.
            framesize = MAX_FRAME_SIZE;
        }

        public byte FrameSize
        {
            get { return this.framesize; }
            set { this.framesize = value; }
        }

        public byte Length
        {
            get { return this.buffer[OFFSET_LENGTH]; }
            set { this.buffer[OFFSET_LENGTH] = value; }
        }

        public byte Version
        {
            get { return this.buffer[OFFSET_VERSION]; }
            set { this.buffer[OFFSET_VERSION] = value; }
        }

        /// <summary>
        /// Returns the internal array itself, so writes through it change the frame.
        /// </summary>
        public byte[] FrameBuffer
        {
            get { return this.buffer; }
        }

        /// <summary>
        /// Hex dump of the first FrameSize bytes separated by spaces. Example: header 0xAA, length
        /// 5 and version 1 print as "AA 05 01 ...".
        /// </summary>
        public override string ToString()
        {
            string str = "";

            if (FrameSize > 0)
            {
                str = string.Format("{0:X2}", this.buffer[0]);
                if (FrameSize > 1)
                {
                    for (byte i = 1; i < FrameSize; i++)
                    {
                        str += string.Format(" {0:X2}", this.buffer[i]);
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// Same format, capped at the first 10 bytes.
        /// </summary>
        public string ToShortString()
        {
            string str = "";

            if (FrameSize > 0)
            {
                str = string.Format("{0:X2}", this.buffer[0]);
                if (FrameSize > 1)
                {
	                for(byte i = 1; i < Math.Min(FrameSize, (byte)10); i++)
	                {
                        str += string.Format(" {0:X2}", this.buffer[i]);
	                }
                }
            }

            return str;
        }
    }

    #region AT-COMMAND
    /// <summary>
    /// data1 holds ReadWrite in bit 15, TestMotion in bit 14, SamplingPeriod in bits 8–11 and
    /// Position in bits 0–7. data2 holds Speed in its upper 16 bits and AccDec in its lower 16
    /// bits.
    /// </summary>
    public class AT_MOTION_DATA
    {
        private const ushort USE_RW = 0x8000;
        private const ushort USE_TM = 0x4000;
        private const ushort USE_SP = 0x0F00;
        private const ushort USE_PS = 0x00FF;
        private const uint USE_SD = 0xFFFF0000;
        private const uint USE_AD = 0x0000FFFF;

        private ushort data1;
        private uint data2;

        public AT_MOTION_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        public UInt16 Data1
        {
            get { return data1; }
            set { data1 = value; }
        }

        /// <summary>
        /// Reinterprets the bits as signed, so a Speed of 0x8000 makes Data2 negative.
        /// </summary>
        public Int32 Data2
        {
            get { return (Int32)data2; }
            set { data2 = (UInt32)value; }
        }

        public bool ReadWrite
        {
            get { return ((data1 & USE_RW) != 0); }
            set { data1 = (ushort)(value ? (data1 | USE_RW) : (data1 & ~USE_RW)); }
        }

        public bool TestMotion
        {
            get { return ((data1 & USE_TM) != 0); }
            set { data1 = (ushort)(value ? (data1 | USE_TM) : (data1 & ~USE_TM)); }
        }

        public byte SamplingPeriod
        {
            get { return (byte)((data1 & USE_SP) >> 8); }
            // Only the low 4 bits are kept: setting 0x12 stores 0x2, which gives data1 bits
            // 0x0200.
            set { data1 = (ushort)((data1 & ~USE_SP) | ((value & 0x0F) << 8)); }
        }

        public char Position
        {
            get { return (char)(data1 & USE_PS); }
            // Only the low 8 bits of the character are stored.
            set { data1 = (ushort)((data1 & ~USE_PS) | (value & USE_PS)); }
        }

        public UInt16 Speed
        {
            get { return (ushort)((data2 & USE_SD) >> 16); }
            // Leaves the AccDec bits untouched. Example: Speed 0x0010 with AccDec 0x0020 gives
            // data2 0x00100020.
            set { data2 = (data2 & USE_AD) | ((value & 0xFFFFu) << 16); }
        }

        public UInt16 AccDec
        {
            get { return (ushort)(data2 & USE_AD); }
            set { data2 = (data2 & ~USE_AD) | (value & USE_AD); }
        }
    }

    /// <summary>
    /// data1 holds ReadWrite in bit 15, ConfigType in bit 14 and ConfigData1 in bits 0–13. data2
    /// holds ConfigData2 as a whole word.
    /// </summary>
    public class AT_CONFIG_DATA
    {
        public enum CONFIGTYPE : int
        {
            VEL_WN = 0,
            POS_KP,
        }

        private const ushort USE_RW = 0x8000;
        private const ushort USE_CT = 0x4000;
        private const ushort USE_C1 = 0x3FFF;
        private UInt16 data1;
        private UInt32 data2;

        public AT_CONFIG_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        public UInt16 Data1
        {
            get { return data1; }
            set { data1 = value; }
        }

        public Int32 Data2
        {
            get { return (Int32)data2; }
            set { data2 = (UInt32)value; }
        }

        public bool ReadWrite
        {
            get { return ((data1 & USE_RW) != 0); }
            set { data1 = (ushort)((value) ? (data1 | USE_RW) : (data1 & ~USE_RW)); }
        }

        public CONFIGTYPE ConfigType
        {
            get { return ((data1 & USE_CT) != 0) ? CONFIGTYPE.POS_KP : CONFIGTYPE.VEL_WN; }
            // Any value other than VEL_WN sets the bit, and reading it back then gives POS_KP.
            set { data1 = (ushort)((value != 0) ? (data1 | USE_CT) : (data1 & ~USE_CT)); }
        }

        public UInt16 ConfigData1
        {
            get { return (ushort)(data1 & USE_C1); }
            // Values above 0x3FFF are truncated: 0x4001 stores 1 and leaves the ReadWrite and
            // ConfigType bits unchanged.
            set { data1 = (ushort)((data1 & ~USE_C1) | (value & USE_C1)); }
        }

        public UInt32 ConfigData2
        {
            get { return data2; }
            set { data2 = value; }
        }
    }

    /// <summary>
    /// data1 is written whole and read only through ATReady (bit 0) and ATStatus (bits 1–2). data2
    /// holds AE, JS, AS and TS in bits 0–3, AH in bits 4–5 and AR in bit 6. The M-prefixed fields
    /// use the same layout 16 bits higher.
    /// </summary>
    public class AT_CONTROL_DATA
    {
        public enum ATSTATUS : int
        {
            IDLE = 0,
            BUSY,
            HOLD,
            ERROR,
        }

        private const ushort USE_AT = 0x0001;
        private const ushort USE_AS = 0x0006;
        private const uint ATCONTROL_AE = 0x00000001;
        private const uint ATCONTROL_JS = 0x00000002;
        private const uint ATCONTROL_AS = 0x00000004;
        private const uint ATCONTROL_TS = 0x00000008;
        private const uint ATCONTROL_AH = 0x00000030;
        private const uint ATCONTROL_AR = 0x00000040;
        private const uint ATCONTROL_MAE = 0x00010000;
        private const uint ATCONTROL_MJS = 0x00020000;
        private const uint ATCONTROL_MAS = 0x00040000;
        private const uint ATCONTROL_MTS = 0x00080000;
        private const uint ATCONTROL_MAH = 0x00300000;
        private const uint ATCONTROL_MAR = 0x00400000;

        private ushort data1;
        private uint data2;

        public AT_CONTROL_DATA()
        {
            data1 = 0;
            data2 = 0;
        }

        /// <summary>
        /// Write-only. The value is read back only through ATReady and ATStatus.
        /// </summary>
        public UInt16 Data1
        {
            set { data1 = value; }
        }

        public Int32 Data2
        {
            get { return (Int32)data2; }
            set { data2 = (uint)value; }
        }

        public bool ATReady
        {
            get { return ((data1 & USE_AT) != 0); }
        }

        public ATSTATUS ATStatus
        {
            // Example: data1 0x0005 gives ATReady true and status (0x4 >> 1) = 2, which is HOLD.
            get { return (ATSTATUS)((data1 & USE_AS) >> 1); }
        }

        public bool AE
        {
            get { return ((data2 & ATCONTROL_AE) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_AE) : (data2 & ~ATCONTROL_AE)); }
        }

        public bool JS
        {
            get { return ((data2 & ATCONTROL_JS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_JS) : (data2 & ~ATCONTROL_JS)); }
        }

        public bool AS
        {
            get { return ((data2 & ATCONTROL_AS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_AS) : (data2 & ~ATCONTROL_AS)); }
        }

        public bool TS
        {
            get { return ((data2 & ATCONTROL_TS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_TS) : (data2 & ~ATCONTROL_TS)); }
        }

        public byte AH
        {
            get { return (byte)((data2 & ATCONTROL_AH) >> 4); }
            // Two bits: AH 3 sets 0x30, while AH 5 is masked to 1 and sets 0x10.
            set { data2 = (data2 & ~ATCONTROL_AH) | ((value & 0x03u) << 4); }
        }

        public bool AR
        {
            get { return ((data2 & ATCONTROL_AR) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_AR) : (data2 & ~ATCONTROL_AR)); }
        }

        public bool MAE
        {
            get { return ((data2 & ATCONTROL_MAE) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_MAE) : (data2 & ~ATCONTROL_MAE)); }
        }

        public bool MJS
        {
            get { return ((data2 & ATCONTROL_MJS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_MJS) : (data2 & ~ATCONTROL_MJS)); }
        }

        public bool MAS
        {
            get { return ((data2 & ATCONTROL_MAS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_MAS) : (data2 & ~ATCONTROL_MAS)); }
        }

        public bool MTS
        {
            get { return ((data2 & ATCONTROL_MTS) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_MTS) : (data2 & ~ATCONTROL_MTS)); }
        }

        public byte MAH
        {
            get { return (byte)((data2 & ATCONTROL_MAH) >> 20); }
            // Same two-bit rule at bits 20–21: MAH 2 sets 0x00200000.
            set { data2 = (data2 & ~ATCONTROL_MAH) | ((value & 0x03u) << 20); }
        }

        public bool MAR
        {
            get { return ((data2 & ATCONTROL_MAR) != 0); }
            set { data2 = (value ? (data2 | ATCONTROL_MAR) : (data2 & ~ATCONTROL_MAR)); }
        }
    }
    #endregion

    #endregion
}
