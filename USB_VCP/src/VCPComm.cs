/*
 * Opens a serial port at a fixed rate, exchanges length-framed packets with a USB virtual COM
 * device, and finds that device's ports by scanning the Windows registry. Connect must succeed
 * before SendAPacket or RecvAPacket can do any useful work. Both methods use the one SerialPort
 * instance and bump packet counters that Connect resets. RecvAPacket polls instead of blocking: it
 * hunts for the header byte, reads the length byte, then fills the caller's buffer until the frame
 * is complete or a deadline passes. GetComPortNames is static and needs no open port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;
using NLog;
using System.Threading;

namespace USB_VCP
{
    /// <summary>
    /// Virtual COM Port communication class
    /// </summary>
    public class VCPComm
    {
        #region INITIALIZATION
        /// <summary>
        /// Logger named "VCPComm", used by every method of the instance to report open, close and
        /// disconnect events.
        /// </summary>
        protected readonly Logger m_Logger;

        public VCPComm()
        {
            m_Logger = LogManager.GetLogger("VCPComm");
        }
        #endregion INITIALIZATION

        #region PROPERTIES

        /// <summary>
        /// One port object reused across Connect calls; its settings are rewritten on each Connect,
        /// so an instance talks to one port at a time.
        /// </summary>
        private SerialPort m_SerialPort = new SerialPort();

        /// <summary>
        /// Deadline in milliseconds that starts once the header is found; the length byte and all
        /// data bytes must arrive within this one budget.
        /// </summary>
        private const int PACKET_TIMEOUT = 50;   // ms

        // RecvPacket() return values
        public const int VCPRECV_OK = 0;
        /// <summary>
        /// Shares the value 0 with VCPRECV_OK, and a complete frame is always at least 5 bytes, so
        /// a return of 0 from RecvAPacket always means no frame arrived in time.
        /// </summary>
        public const int VCPRECV_EMPTY = VCPRECV_OK;
        public const int VCPRECV_GARBAGE = -1;
        public const int VCPRECV_TO_LENGTH = -2;
        public const int VCPRECV_LENGTH_ERR = -3;
        public const int VCPRECV_TO_DATA = -4;
        public const int VCPRECV_DISCONNECT = -5;

        /// <summary>
        /// Empty string while the port is closed, so callers can display it without checking
        /// IsConnected first.
        /// </summary>
        public string PortName { get { return (m_SerialPort.IsOpen) ? m_SerialPort.PortName : ""; } }
        public bool IsConnected { get; private set; } = false;
        public uint PacketCountSent { get; private set; } = 0;
        public uint PacketCountRecved { get; private set; } = 0;
        #endregion PROPERTIES

        /// <summary>
        /// Initiate virtualCOM connection
        /// </summary>
        /// <param name="sPortName"></param>
        /// <returns></returns>
        public bool Connect(string sPortName)
        {
            // Closing first is needed because SerialPort rejects a PortName change while the port
            // is open.
            if (IsConnected || m_SerialPort.IsOpen)
                Close();

            // The counters describe only the current connection.
            PacketCountSent = 0;
            PacketCountRecved = 0;

            m_SerialPort.PortName = sPortName;
            // RecvAPacket reads only after BytesToRead shows data, so it relies on its own
            // deadlines rather than on these 10 ms read and write timeouts.
            m_SerialPort.BaudRate = 921600;
            m_SerialPort.ReadTimeout = 10;
            m_SerialPort.WriteTimeout = 10;
            m_SerialPort.DtrEnable = true;

            // Any failure to open is logged and leaves IsConnected false, so the method returns
            // false instead of throwing.
            try
            {
                m_SerialPort.Open();
            }
            catch (IOException ex)
            {
                IsConnected = false;
                m_Logger.Fatal("Failed to open {0}. {1}", sPortName, ex.Message.Trim());
            }
            catch (Exception ex)
            {
                IsConnected = false;
                m_Logger.Fatal("Failed to open {0}. {1}", sPortName, ex.Message.Trim());
            }

            if (m_SerialPort.IsOpen)
            {
                // Drops bytes queued before the open, so the first RecvAPacket call does not parse
                // stale data as a frame.
                m_SerialPort.DiscardInBuffer();
                m_SerialPort.DiscardOutBuffer();
                IsConnected = true;
                m_Logger.Fatal("{0} opened.", sPortName);
            }

            return IsConnected;
        }

        /// <summary>
        ///  Close serial port if it is opened
        /// </summary>
        public void Close()
        {
            Debug.WriteLine("VCPCommLib Close() called");
            // Cleared before the port is closed, so IsConnected reads false even when the port's
            // Close throws; that exception is swallowed.
            IsConnected = false;
            if (m_SerialPort.IsOpen)
            {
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
        }

        /// <summary>
        ///  Send a packet via serial port
        /// </summary>
        /// <param name="framedata"></param>
        /// <param name="framesize"></param>
        /// <returns></returns>
        public bool SendAPacket(byte[] framedata, byte framesize)
        {
            // Writes only the first framesize bytes, so a 64-byte PACKET_FRAME buffer can be sent
            // with a shorter FrameSize; framesize must not exceed framedata.Length.
            if (m_SerialPort.IsOpen)
            {
                {
                    try
                    {
                        m_SerialPort.Write(framedata, 0, (int)framesize);
                    }
                    catch (Exception ex)
                    {
                        // A write exception is reported as a disconnect, but IsConnected is left
                        // unchanged; PacketCountSent counts successful writes only.
                        m_Logger.Fatal(">> Disconnected. (exception {0})", ex.Message.Trim());
                        return false;
                    }
                    ++PacketCountSent;
                    return true;
                }
            }
            else
            {
                m_Logger.Fatal(">> Disconnected.");
            }

            return false;
        }

        /// <summary>
        /// RecvAPacket not blocking operation
        /// </summary>
        /// <param name="framedata"></param>
        /// <returns>
        /// Number of bytes received on success
        /// !! Negative value has the meaning of the VCPRECV_ constants
        /// = 0 : No data within timeout
        /// = -1 : Header not found
        /// = -2 : No length data
        /// = -3 : Invalid length
        /// = -4 : Not enough frame data
        /// = -5 : Disconnected!
        /// </returns>
        public int RecvAPacket(byte[] framedata, uint timeout)
        {
            // nByteRecv first holds the last byte read during the header hunt, then the write
            // offset into framedata; a byte is enough because a frame is at most 64 bytes.
            byte nByteRecv = 0;
            byte nLengthExp;
            try
            {
                int retry = 0;
                // The header hunt uses the caller's timeout; once the header is found, a fresh
                // PACKET_TIMEOUT deadline governs the rest of the frame.
                var dtNow = DateTime.Now.AddMilliseconds(timeout);
                do
                {
                    if (!m_SerialPort.IsOpen)
                    {
                        m_Logger.Fatal(">> Disconnected.");
                        return VCPComm.VCPRECV_DISCONNECT;
                    }

                    // retry counts bytes consumed, not loop passes, so idle polling spins until
                    // the deadline, while 100 discarded non-header bytes end the hunt with
                    // VCPRECV_GARBAGE.
                    if (m_SerialPort.BytesToRead > 0)
                    {
                        nByteRecv = (byte)m_SerialPort.ReadByte();
                        ++retry;
                        if (nByteRecv == PACKET_FRAME.VCPPTC_HEADER)
                        {
                            framedata[0] = nByteRecv;
                            break;
                        }
                    }
                    else
                    {
                        // Sleep(0) gives up the rest of the time slice without a fixed delay,
                        // which keeps the poll responsive.
                        Thread.Sleep(0);
                    }

                    // Checked on every pass, including after a discarded byte, so garbage that
                    // outlasts the timeout returns VCPRECV_EMPTY rather than VCPRECV_GARBAGE.
                    if (dtNow < DateTime.Now)
                    {
                        return VCPRECV_EMPTY;
                    }

                } while (retry < 100);

                // Reached only when 100 bytes were read without finding the header.
                if (nByteRecv != PACKET_FRAME.VCPPTC_HEADER)
                {
                    m_Logger.Debug("- RecvPacket({0}) : Failed to find header", PacketCountRecved);
                    return VCPComm.VCPRECV_GARBAGE;
                }

                // This 50 ms budget is not renewed before the data phase, so the length byte and
                // the whole payload must arrive within it together.
                dtNow = DateTime.Now.AddMilliseconds(PACKET_TIMEOUT);
                while (m_SerialPort.BytesToRead <= 0)
                {
                    if (dtNow < DateTime.Now)
                    {
                        // If the port closed while waiting, that is reported as a disconnect
                        // rather than a timeout.
                        if (m_SerialPort.IsOpen)
                        {
                            m_Logger.Debug("- RecvPacket({0}) : No length data", PacketCountRecved);
                            return VCPComm.VCPRECV_TO_LENGTH;
                        }
                        else
                        {
                            m_Logger.Fatal(">> Disconnected.");
                            return VCPComm.VCPRECV_DISCONNECT;
                        }
                    }

                    Thread.Sleep(0);
                }
                nLengthExp = (byte)m_SerialPort.ReadByte();

                // Length counts the bytes after the header and length byte and must be 3 to 62, so
                // the whole frame fits in MAX_FRAME_SIZE. Example: AA 05 followed by five bytes
                // returns 7.
                if (nLengthExp > PACKET_FRAME.MAX_DATA_SIZE || nLengthExp <= 2)
                {
                    m_Logger.Debug("- RecvPacket({0}) : No enough buffer size", PacketCountRecved);
                    return VCPComm.VCPRECV_LENGTH_ERR;
                }

                framedata[1] = nLengthExp;

                // From here nByteRecv is where the next data bytes go, so framedata needs room for
                // nLengthExp + 2 bytes, up to 64.
                nByteRecv = 2;   // Header(1) + Length(1)
                if (nLengthExp > 0)
                {
                    byte uLength = nLengthExp;
                    while (uLength > 0)
                    {
                        if (!m_SerialPort.IsOpen)
                        {
                            m_Logger.Fatal(">> Disconnected.");
                            return VCPComm.VCPRECV_DISCONNECT;
                        }
                        if (m_SerialPort.BytesToRead > 0)
                        {
                            // Read may return fewer bytes than asked for; the loop subtracts what
                            // arrived and carries on at the new offset until uLength reaches 0.
                            int nreaded = m_SerialPort.Read(framedata, nByteRecv, uLength);
                            uLength -= (byte)nreaded;
                            nByteRecv += (byte)nreaded;
                        }
                        else
                        {
                            // Uses the deadline set before the length byte, so a slow payload
                            // times out within the same 50 ms.
                            if (dtNow < DateTime.Now)
                            {
                                m_Logger.Debug("- RecvPacket({0}) : No enough frame data (DATA)", PacketCountRecved);
                                return VCPComm.VCPRECV_TO_DATA;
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
            catch (Exception ex)
            {
                // Any exception from the port, such as one raised when the device is removed, is
                // reported as a disconnect.
                m_Logger.Fatal(">> Disconnected. (exception {0})", ex.Message.Trim());
                return VCPComm.VCPRECV_DISCONNECT;
            }

            // Counted only for complete frames; error returns leave the counter unchanged.
            ++PacketCountRecved;
            return nByteRecv;
        }

        /// <summary>
        /// Get available COM port numbers
        /// </summary>
        /// <param name="VID">VID of USBVCP</param>
        /// <param name="PID">PID of USBVCP</param>
        /// <returns></returns>
        public static List<string> GetComPortNames(ushort VID = 0x0483, ushort PID = 0x5740)
        {
            // The '.' matches any single character, such as the separator between the VID and PID
            // parts of a key name. The match ignores case and is anchored only at the start, so
            // key names with further suffixes still match.
            string pattern = string.Format("^VID_{0:X4}.PID_{1:X4}", VID, PID);
            Regex _rx = new Regex(pattern, RegexOptions.IgnoreCase);
            // Ports that exist right now; used below to drop registry entries left by devices that
            // are not attached.
            string[] ports = SerialPort.GetPortNames();
            var comports = new List<string>();
            object regvalue;

            RegistryKey rk1 = Registry.LocalMachine;
            // Keys are nested as Enum, then bus, then the VID/PID key, then the device instance,
            // then Device Parameters, which holds the PortName value.
            RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
            if (rk2 == null)
            {
            }
            else
            {
                foreach (string s1 in rk2.GetSubKeyNames())
                {
                    RegistryKey rk3 = rk2.OpenSubKey(s1);
                    if (rk3 == null) continue;
                    foreach (string s2 in rk3.GetSubKeyNames())
                    {
                        if (string.IsNullOrEmpty(s2)) continue;

                        if (_rx.Match(s2).Success)
                        {
                            RegistryKey rk4 = rk3.OpenSubKey(s2);
                            if (rk4 == null) continue;
                            foreach (string s3 in rk4.GetSubKeyNames())
                            {
                                if (string.IsNullOrEmpty(s3)) continue;
                                RegistryKey rk5 = rk4.OpenSubKey(s3);
                                if (rk5 == null) continue;
                                RegistryKey rk6 = rk5.OpenSubKey("Device Parameters");
                                rk5.Close();
                                if (rk6 == null) continue;
                                // A port is listed only if this value is a non-empty string that
                                // also appears in the current port names.
                                regvalue = (string)rk6.GetValue("PortName");
                                rk6.Close();
                                if (regvalue != null && regvalue is string && ((string)regvalue).Length > 0)
                                {
                                    if (Array.IndexOf(ports, regvalue) >= 0)
                                        comports.Add((string)regvalue);
                                }
                            }
                            rk4.Close();
                        }
                    }
                    rk3.Close();
                }
                rk2.Close();
            }

            // The list is empty when the Enum key cannot be opened or when no attached matching
            // device is found.
            return comports;
        }
    }
}
