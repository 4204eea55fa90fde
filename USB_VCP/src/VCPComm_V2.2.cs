/*
 * Drives a device over a packet link. Each public command builds a typed request packet, sends it
 * through SendAndWaitPacket and reads fields out of the reply that carries the same command byte.
 * Every exchange holds m_objCommLock, so one request and its reply finish before the next begins.
 * While waiting, _WaitPacket skips frames with the wrong version or size, and it routes
 * log-message frames into a reassembly queue that PopRawLogPacketQueue drains. A failed send, or a
 * disconnect code from the receiver, raises CommDisconnected. Feature queries set the
 * isCMD_Available flags; the EtherCAT register and packet-timing commands send nothing until
 * CheckEtherCATFeatures has set their flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace USB_VCP
{
    /// <summary>
    /// Builds on VCPComm, whose SendAPacket, RecvAPacket, IsConnected, logger and packet counters
    /// it uses. Request methods return false when no matching reply arrives in time. The
    /// fire-and-forget ones (log level, hello, object reset) report only whether the frame went
    /// out.
    /// </summary>
    public class VCPComm_V2 : VCPComm, IVCPComm, IVCPComm_COMM, IVCPComm_LOG, IVCPComm_MEMORY, IVCPComm_OBJECT, IVCPComm_HISTORY, IVCPComm_DRVCMD, IVCPComm_EtherCAT, IVCPComm_DRVCMD_AUTOTUNING
    {
        /// <summary>
        /// Serialises whole send-and-receive exchanges. SendAndWaitPacket, SendPacket and
        /// WaitPackets all hold it, so one caller's wait cannot consume the reply meant for
        /// another. Monitor locks are reentrant, and a CommDisconnected handler runs inside this
        /// lock, so that handler can call these methods again on the same thread.
        /// </summary>
        protected object m_objCommLock = new object();

        #region CONSTANTS
        /// <summary>
        /// Sub-command codes placed in the DrvCmd field of a command-64 packet by
        /// Command_DriveCommand. The reply must echo the same code for the call to count as a
        /// success.
        /// </summary>
        protected const int DRVCMD_WRITE_ADDR = 1;
        protected const int DRVCMD_READ_ADDR = 2;
        protected const int DRVCMD_VERIFY_DRV_PAR = 3;
        protected const int DRVCMD_VERIFY_MTR_PAR = 4;
        protected const int DRVCMD_SAVE_DRV_PAR = 5;
        protected const int DRVCMD_SAVE_MTR_PAR = 6;
        protected const int DRVCMD_LOAD_PARAM = 7;
        protected const int DRVCMD_ENC_RESOLUTION = 8;
        protected const int DRVCMD_VERSION = 9;
        protected const int DRVCMD_DRV_STATUS = 10;
        protected const int DRVCMD_TORQUEMODE = 11;
        protected const int DRVCMD_DRV_STATUS_EX = 12;
        protected const int DRVCMD_TORQUEMODE_EX = 13;
        protected const int DRVCMD_SET_CALIBRATION = 15;
        protected const int DRVCMD_SAVE_MOTOR_INFO = 42;

        public const int CALIB_VALUE_EXIT = 0;
        public const int CALIB_VALUE_ENTER = 1;
        public const int CALIB_VALUE_START = 3;

        /// <summary>
        /// Auto-tuning sub-command codes, sent through Command_PosDriveCommand inside command-65
        /// packets.
        /// </summary>
        private const int DRVCMD_AT_CONTROL = 48;
        private const int DRVCMD_AT_SET_MOTION = 49;
        private const int DRVCMD_AT_SET_CONFIG = 50;
        private const int DRVCMD_AT_IS_FINISHED = 51;
        private const int DRVCMD_AT_ROLLBACK = 52;
        private const int DRVCMD_AT_SAVE = 53;

        private const ushort INDEX_OBJ_DRV_RECV3 = 12295;
        #endregion

        #region PRIVATE VARIABLES
        /// <summary>
        /// Time of the most recent send, printed next to the pending request in receive warnings.
        /// </summary>
        private DateTime m_latestSendTime = DateTime.Now;
        /// <summary>
        /// Request whose reply is awaited. It is set only for the duration of SendAndWaitPacket, so
        /// warnings raised during WaitPackets carry no SEND part.
        /// </summary>
        private PACKET_V2_BASE m_latestSendPacket;
        /// <summary>
        /// Counts waits that expected a specific reply (a non-zero command). Drain passes with
        /// command 0 are not counted.
        /// </summary>
        private uint m_nPacketCountRequested;

        /// <summary>
        /// Last log fragment whose Continue flag was set. It is held until a fragment with the same
        /// No extends it, or one with another No pushes it to the queue.
        /// </summary>
        private LOGMSG_PACKET prev_partial_logpacket;
        /// <summary>
        /// Completed log messages in arrival order. _WaitPacket fills it through
        /// PutInRawLogPacketQueue, and PopRawLogPacketQueue drains it.
        /// </summary>
        private Queue<LOGMSG_PACKET> m_queRawLogPackets = new Queue<LOGMSG_PACKET>();
        /// <summary>
        /// Guards prev_partial_logpacket and the queue. It is separate from m_objCommLock, so
        /// popping log messages does not wait for an exchange in progress.
        /// </summary>
        private object objLogLock = new object();
        #endregion
        
        /// <summary>
        /// Raised with null event args when a send fails or the receiver reports
        /// ERROR_DISCONNECTED. It fires on the calling thread while m_objCommLock is held.
        /// </summary>
        public event EventHandler CommDisconnected;

        #region SEND & WAIT PACKETs
        /// <summary>
        /// Stamps the send time, then hands the frame buffer and frame size to the base-class
        /// transmitter and returns its flag unchanged. Callers already hold m_objCommLock.
        /// </summary>
        private bool _SendPacket(PACKET_V2_BASE packetSend)
        {
            this.m_latestSendTime = DateTime.Now;
            return SendAPacket(packetSend.FrameBuffer, packetSend.FrameSize);
        }
        /// <summary>
        /// Reads frames until one carries resp_cmd, then returns that frame's byte count with the
        /// frame in packetRecv. Frames of another version or size are logged and skipped. Frames
        /// with other commands are collected for a warning, except log messages, which go to the
        /// log queue. The deadline is pushed back by waittime for each of the first 19 unexpected
        /// frames, so bursts of log traffic do not use up the time for the reply. A waittime of 0
        /// makes exactly one receive attempt.
        /// </summary>
        private int _WaitPacket(byte resp_cmd, out PACKET_V2_BASE packetRecv, uint waittime)
        {
            DateTime timelimit = DateTime.Now.AddMilliseconds(waittime);
            int no_expect_cnt = 0;
            int recv;
            string strLog;
            string strNotExpectedMsg = "";

            // Stays null unless a frame with the expected command is found; callers test this
            // rather than the returned code.
            packetRecv = null; //default: receive fail

            // A resp_cmd of 0 marks a drain pass from WaitPackets, so only real requests are
            // counted here.
            if (resp_cmd != 0)
            {
                m_nPacketCountRequested++;
            }

            do
            {
                //패킷 읽기.
                PACKET_V2_BASE packet;
                packet = new PACKET_V2_BASE();

                // A fresh packet is used on each pass, so a skipped frame never ends up as the
                // returned one. The same waittime is handed to the receiver on every attempt, not
                // the time that is left.
                recv = RecvAPacket(packet.FrameBuffer, waittime);
                if (recv > 0) //recv = Number of bytes received. OR error code below
                {
                    packet.FrameSize = (byte)recv; //받은 데이터에 길이 바로 대입.

                    // Only version-2 frames of exactly 64 bytes are decoded. Anything else is
                    // logged with the pending request and skipped, and the continue jumps to the
                    // loop test, so receiving goes on until the deadline.
                    if (packet.Version != 2)
                    {
                        strLog = string.Format("RECV({0}) {1}", this.PacketCountRecved, packet.ToShortString());
                        if (this.m_latestSendPacket != null)
                        {
                            strLog += string.Format(" SEND({0}) [{1}] {2}", this.PacketCountSent, this.m_latestSendTime.ToString("HH:mm:ss.fff"), this.m_latestSendPacket.ToShortString());
                        }
                        strLog += string.Format(" >> Wrong version. (expect {0}, received {1})", 2, packet.Version);
                        m_Logger.Warn(strLog);

                        continue;
                    }
                    else if (packet.FrameSize != 64)
                    {
                        strLog = string.Format("RECV({0}) {1}", this.PacketCountRecved, packet.ToShortString());
                        if (this.m_latestSendPacket != null)
                        {
                            strLog += string.Format(" SEND({0}) [{1}] {2}", this.PacketCountSent, this.m_latestSendTime.ToString("HH:mm:ss.fff"), this.m_latestSendPacket.ToShortString());
                        }
                        strLog += string.Format(" >> wrong size. (expect {0}, received {1})", 64, packet.FrameSize);
                        m_Logger.Warn(strLog);

                        continue; //패킷 무시.
                    }

                    // Replies are matched on the command byte alone. Methods that need more, such
                    // as an index, ID or sub-command, compare those echoes themselves after this
                    // returns.
                    byte cmd = packet.Command;

                    //기대한 Response 패킷인지 확인.
                    if (cmd == resp_cmd)
                    {
                        //버퍼 저장 필요.
                        packetRecv = packet;

                        return recv; //정상.
                    }
                    else
                    {
                        no_expect_cnt++;

                        // Unexpected non-log frames are gathered into one text, which is written
                        // only when the wait ends without the reply. A successful wait or a
                        // disconnect returns early and logs nothing for them.
                        if (cmd != (byte)PACKET_V2_BASE.PACKET_COMMAND.CMD_LOGMSG)
                        {
                            if (strNotExpectedMsg.Length > 0)
                            {
                                strNotExpectedMsg += Environment.NewLine;
                            }
                            strNotExpectedMsg += string.Format("RECV({0}) {1}", this.PacketCountRecved, packet.ToShortString());
                            if (this.m_latestSendPacket != null)
                            {
                                strNotExpectedMsg += string.Format(" SEND({0}) [{1}] {2}", this.PacketCountSent, this.m_latestSendTime.ToString("HH:mm:ss.fff"), this.m_latestSendPacket.ToShortString());
                            }
                            strNotExpectedMsg += string.Format(" >> NOT EXPECTED PACKET (expect {0:X2}, received {1:X2})", resp_cmd, cmd);
                        }
                        else
                        {
                            // Log traffic that arrives while a reply is awaited is passed on to
                            // reassembly.
                            PACKET_V2_LOGMSG logpacket = new PACKET_V2_LOGMSG(packet);
                            PutInRawLogPacketQueue(logpacket);
                        }

                        // Example with waittime 50: each of the first 19 unexpected frames
                        // restarts a 50 ms window. From the 20th on, the window is left alone and
                        // the wait can expire even while frames keep arriving.
                        if (no_expect_cnt < 20)
                        {
                            timelimit = DateTime.Now.AddMilliseconds(waittime);
                        }
                        continue;
                    }
                }
                else if (recv == (int)PACKET_V2_BASE.RECV_ERROR.ERROR_DISCONNECTED) //Disconnected.
                {
                    // A disconnect ends the wait at once, with no logging. SendAndWaitPacket and
                    // WaitPackets turn this code into CommDisconnected.
                    return recv;
                }
                else if (recv < 0) //각종 recv error 발생.
                {
                    // Other negative codes are logged with their meaning, and the loop retries
                    // until the deadline. A code without a case is logged by number only.
                    strLog = string.Format("RECV() >> Recv Error {0}", recv);
                    switch (recv)
                    {
                        case (int)PACKET_V2_BASE.RECV_ERROR.ERROR_GARBAGE:
                            strLog += " - Gabage received";
                            break;
                        case (int)PACKET_V2_BASE.RECV_ERROR.ERROR_LEN_TIMEOUT:
                            strLog += " - Receive Timeout: Length";
                            break;
                        case (int)PACKET_V2_BASE.RECV_ERROR.ERROR_LEN_WRONG:
                            strLog += " - Incorrect or not supported Length";
                            break;
                        case (int)PACKET_V2_BASE.RECV_ERROR.ERROR_FRAME_TIMEOUT:
                            strLog += " - Receive Timeout: Frame Data";
                            break;
                    }
                    if (this.m_latestSendPacket != null)
                    {
                        m_Logger.Warn(" SEND({0}) {1}", this.PacketCountSent, this.m_latestSendPacket.ToShortString());
                    }
                    m_Logger.Warn(strLog);
                }
                else
                {
                    //recv == 0: time-out.
                    if ((resp_cmd != 0) && (recv == 0))
                    {
                        // A plain receive time-out is worth a warning only when a specific reply
                        // was expected; drain passes hit this case whenever the line is idle.
                        strLog = string.Format("RECV() >> Recv Error {0} - Receive Timeout (Cmd {1})", recv, resp_cmd);
                        if (this.m_latestSendPacket != null)
                        {
                            m_Logger.Warn(" SEND({0}) {1}", this.PacketCountSent, this.m_latestSendPacket.ToShortString());
                        }
                        m_Logger.Warn(strLog);
                    }
                }
            } while ((waittime != 0) && (timelimit > DateTime.Now));

            // Reached when the deadline passes without the expected reply. With waittime 0 it is
            // reached after the single attempt.
            if (resp_cmd != 0)
            {
                if (strNotExpectedMsg.Length > 0)
                {
                    m_Logger.Warn(strNotExpectedMsg);
                }
                strLog = string.Format("RECV() >> Recv Time-out");
                if (this.m_latestSendPacket != null)
                {
                    strLog += string.Format(" SEND({0}) [{1}] {2}", this.PacketCountSent, this.m_latestSendTime.ToString("HH:mm:ss.fff"), this.m_latestSendPacket.ToShortString());
                }
                m_Logger.Warn(strLog);
            }

            // Last receive code. It is 0 for a time-out or negative for an error. It can also be
            // positive with packetRecv still null when the last frame read was skipped or
            // unexpected.
            return recv;
        }

        /// <summary>
        /// packetSend 패킷 전송 후 응답 패킷 수신. (반드시 응답 패킷 숨을 기대할 경우)
        /// </summary>
        /// <param name="packetSend">보낼 패킷</param>
        /// <returns>packetRecv 참조.</returns>
        public PACKET_V2_BASE SendAndWaitPacket(PACKET_V2_BASE packetSend, uint waittime = 50/*ms*/)
        {
            // Null comes back when not connected, when the send fails, or when no matching reply
            // arrives; callers treat null as failure.
            PACKET_V2_BASE packetRecv = null;

            int _result = 0;

            lock (m_objCommLock)
            {
                // When not connected, nothing is sent and the event is not raised.
                if (IsConnected)
                {
                    // Recorded so receive warnings can show which request they belong to. It is
                    // cleared again before the lock is released.
                    this.m_latestSendPacket = packetSend;

                    //패킷 전송.
                    if (_SendPacket(packetSend) == true)
                    {
                        // Another wait is started only for a negative code above
                        // ERROR_DISCONNECTED, until waittime has passed. A match or a time-out (0
                        // or more) stops it, and so does a disconnect.
                        DateTime dtDeadline = DateTime.Now.AddMilliseconds(waittime);
                        // Example with waittime 50: a garbage-frame error after 10 ms starts
                        // another _WaitPacket with its own 50 ms, as long as the outer 50 ms
                        // deadline has not passed.
                        do
                        {
                            //Request
                            _result = this._WaitPacket(packetSend.Command, out packetRecv, waittime);

                            //Receive - 응답 대기.
                            if (_result >= 0)
                            {
                                break;
                            }
                        } while (_result > (int)PACKET_V2_BASE.RECV_ERROR.ERROR_DISCONNECTED && dtDeadline > DateTime.Now);
                    }
                    else
                    {
                        // A failed send is treated as a disconnect, so it also raises
                        // CommDisconnected below.
                        _result = (int)PACKET_V2_BASE.RECV_ERROR.ERROR_DISCONNECTED;
                    }
                    this.m_latestSendPacket = null;

                    if (_result == (int)PACKET_V2_BASE.RECV_ERROR.ERROR_DISCONNECTED)
                    {
                        // Raised while m_objCommLock is still held, before packetRecv (null here)
                        // is returned.
                        if (CommDisconnected != null)
                        {
                            CommDisconnected.Invoke(this, null);
                        }
                    }
                }
            }
            
            return packetRecv;
        }

        /// <summary>
        /// packetSend 패킷 송신. (응답 패킷 무시)
        /// </summary>
        /// <param name="packetSend">보낼 패킷</param>
        /// <returns></returns>
        public bool SendPacket(PACKET_V2_BASE packetSend)
        {
            // Fire-and-forget send. Any reply the device returns stays unread until WaitPackets
            // drains it, or until a later wait skips it as unexpected.
            bool bSend = false;

            lock (m_objCommLock)
            {
                if (IsConnected)
                {
                    bSend = _SendPacket(packetSend);
                    // A failed send raises CommDisconnected, the same as in SendAndWaitPacket.
                    if (bSend == false)
                    {
                        if (CommDisconnected != null)
                        {
                            //연결이 끊어지면 이벤트로 알림.
                            CommDisconnected.Invoke(this, null);
                        }
                    }
                }
            }

            return bSend;
        }

        /// <summary>
        /// 대기중인 패킷 수신. (기대하지 않은 응답 패킷 숨)
        /// </summary>
        public void WaitPackets()
        {
            // Drains pending frames so that log messages reach the queue. Each _WaitPacket call
            // with waittime 0 makes one receive attempt.
            int _result = 0;
            lock (this.m_objCommLock)
            {
                if (IsConnected)
                {
                    PACKET_V2_BASE packet = null;
                    int recv;
                    do
                    {
                        // With 0 as the expected command, a frame whose command byte is 0 is taken
                        // as received. The loop goes on while frames keep coming and stops at the
                        // first time-out or error.
                        recv = _WaitPacket(0, out packet, 0);
                        _result = recv;
                    } while (recv > 0);
                    //패킷을 더 이상 수신하지 못할 때까지 대기.

                    if (_result == (int)PACKET_V2_BASE.RECV_ERROR.ERROR_DISCONNECTED)
                    {
                        if (CommDisconnected != null)
                        {
                            CommDisconnected.Invoke(this, null);
                        }
                    }
                }
            }
        }
        #endregion

        #region METHODS FOR COMMUNICATION
        public bool CheckFeatures()
        {
            // Cleared first, so a failed query leaves the flag false instead of keeping an earlier
            // value.
            isCMD_Available_MotorDBROM = false;

            int feature = 55;
            uint result;
            if (Command_IsFeatureAvailable(feature, out result) == false)
            {
                return false;
            }
            isCMD_Available_MotorDBROM = (result != 0);

            return true;
        }

        /// <summary>
        /// Queries nine device-info values and logs each with its call result. A failed query
        /// leaves its value at 0. Only the network, model, hardware and firmware values reach the
        /// returned descriptor; the device name and vendor id are fixed.
        /// </summary>
        public ModelDescCompare GetModelComparator()
        {
            bool bResult;

            uint deviceType;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.DEVICE_TYPE, out deviceType);
            m_Logger.Debug("GetDeviceInfo(DEVICE_TYPE, {0}/0x{0:X8}); return {1}", deviceType, bResult);

            uint networkType;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.NETWORK_TYPE, out networkType);
            m_Logger.Debug("GetDeviceInfo(NETWORK_TYPE, {0}/0x{0:X8}); return {1}", networkType, bResult);

            uint modelType;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.MODEL_TYPE, out modelType);
            m_Logger.Debug("GetDeviceInfo(MODEL_TYPE, {0}/0x{0:X8}); return {1}", modelType, bResult);

            uint configNetwork;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.CONFIG_NETWORK, out configNetwork);
            m_Logger.Debug("GetDeviceInfo(CONFIG_NETWORK, {0}/0x{0:X8}); return {1}", configNetwork, bResult);

            uint dataStruct;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.DATA_STRUCT, out dataStruct);
            m_Logger.Debug("GetDeviceInfo(DATA_STRUCT, {0}/0x{0:X8}); return {1}", dataStruct, bResult);

            uint romType;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.ROM_TYPE, out romType);
            m_Logger.Debug("GetDeviceInfo(ROM_TYPE, {0}/0x{0:X8}); return {1}", romType, bResult);

            uint hwVersion;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.HW_VERSION, out hwVersion);
            m_Logger.Debug("GetDeviceInfo(HW_VERSION, {0}/0x{0:X8}); return {1}", hwVersion, bResult);

            uint fwVersion;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.FW_VERSION, out fwVersion);
            m_Logger.Debug("GetDeviceInfo(FW_VERSION, {0}/0x{0:X8}); return {1}", fwVersion, bResult);

            uint fw2ndVersion;
            bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.FW_2ND_VER, out fw2ndVersion);
            m_Logger.Debug("GetDeviceInfo(FW_2ND_VER, {0}/0x{0:X8}); return {1}", fw2ndVersion, bResult);

            string strNetwork = "";
            // Network codes 1 to 9 map to names. A 0, a failed query or any other code leaves the
            // name empty.
            switch (networkType)
            {
                case 1:
                    strNetwork = "Plus-R";
                    break;
                case 2:
                    strNetwork = "Plus-E";
                    break;
                case 3:
                    strNetwork = "Modbus RTU";
                    break;
                case 4:
                    strNetwork = "Modbus TCP";
                    break;
                case 5:
                    strNetwork = "CC-Link";
                    break;
                case 6:
                    strNetwork = "EtherCAT";
                    break;
                case 7:
                    strNetwork = "PROFINET";
                    break;
                case 8:
                    strNetwork = "Ethernet/IP";
                    break;
                case 9:
                    strNetwork = "CC-Link IE TSN";
                    break;
            }

            // The hardware version becomes a string and the firmware version an array, matching
            // the descriptor's hwver and swver fields.
            string strHwVersion = PACKET_V2_COMM.ConvertVersionInfoToString(hwVersion);
            uint[] swVersion = PACKET_V2_COMM.ConvertVersionInfoToArray(fwVersion);

            return new ModelDescCompare()
            {
                network = strNetwork,
                devicename = "",
                vendorid = 0,
                productcode = modelType,
                hwver = strHwVersion,
                swver = swVersion
            };
        }

        /// <summary>
        /// Needs 10 counted probes within about 2 s. In the first five probes any reply counts, and
        /// at least three must answer. After that, only replies with the correct echo count.
        /// Example: 5 answers up front give 5, so 5 more correct echoes must arrive before the
        /// limit.
        /// </summary>
        public bool Verify_Communication()
        {
            int nCorrect = 0;
            // Set before the first five probes, so their time (up to 50 ms each) comes out of the
            // same 2 s.
            DateTime timelimit = DateTime.Now.AddSeconds(2);
            bool bCorrect;

            for (int i = 0; i < 5; i++)
            {
                if (Command_NokNok(out bCorrect))
                {
                    nCorrect++;
                }
            }

            if (nCorrect < 3)
            {
                return false;
            }

            // Probes back-to-back with no pause; each probe blocks for up to 50 ms.
            while (timelimit > DateTime.Now)
            {
                if (Command_NokNok(out bCorrect) && bCorrect)
                {
                    nCorrect++;
                    if (nCorrect >= 10)
                    {
                        break;
                    }
                }
            }

            return (nCorrect >= 10);
        }

        /// <summary>
        /// Echo probe: command 0 carrying a random value, which the device answers with that value
        /// plus one. It returns true for any reply and sets bCorrect only when the echo matches.
        /// </summary>
        public bool Command_NokNok(out bool bCorrect)
        {
            PACKET_V2_COMM packetSend = new PACKET_V2_COMM();
            bool bResult = false;
            Random random = new Random();

            bCorrect = false;

            packetSend.Command = 0;
            // The value lies between 1 and 2147483546, so adding one in the check below cannot
            // wrap the uint.
            packetSend.Data = (uint)random.Next(1, 2147483547);

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_COMM packetResp = new PACKET_V2_COMM(packetRecv);
                // Example: sending 1000 and getting reply Data 1001 sets bCorrect. A reply of 1000
                // leaves it false but still counts as a reply.
                if (packetSend.Data + 1 == packetResp.Data)
                {
                    bCorrect = true;
                }
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 1 with the info type in Data; the answer comes back in Data2. result is 0 on
        /// failure.
        /// </summary>
        public bool Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE infotype, out uint result)
        {
            PACKET_V2_COMM packetSend = new PACKET_V2_COMM();
            bool bResult = false;

            packetSend.Command = 1;
            packetSend.Data = (uint)infotype;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V2_COMM packetResp = new PACKET_V2_COMM(packetRecv);
                result = packetResp.Data2;
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 2 with the feature number in Data. A non-zero Data2 in the reply is read by both
        /// feature-check methods as available.
        /// </summary>
        public bool Command_IsFeatureAvailable(int feature, out uint result)
        {
            PACKET_V2_COMM packetSend = new PACKET_V2_COMM();
            bool bResult = false;

            packetSend.Command = 2;
            packetSend.Data = (uint)feature;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V2_COMM packetResp = new PACKET_V2_COMM(packetRecv);
                result = packetResp.Data2;
                bResult = true;
            }

            return bResult;
        }
        #endregion

        #region METHODS FOR DRIVE COMMAND
        /// <summary>
        /// Shared path for drive sub-commands: command 64, the sub-command in DrvCmd, two
        /// arguments, and a 500 ms wait. Success needs a reply whose DrvCmd echoes the sent one;
        /// otherwise both outputs stay 0.
        /// </summary>
        protected bool Command_DriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2)
        {
            PACKET_V2_DRVCMD packetSend = new PACKET_V2_DRVCMD();
            packetSend.Command = 64;
            packetSend.DrvCmd = cmd;
            packetSend.Data1 = data1;
            packetSend.Data2 = data2;

            bool bResult = false;
            recv1 = 0;
            recv2 = 0;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 500);
            if (packetRecv != null)
            {
                PACKET_V2_DRVCMD packetResp = new PACKET_V2_DRVCMD(packetRecv);
                if (packetResp.DrvCmd == packetSend.DrvCmd)
                {
                    recv1 = packetResp.Data1;
                    recv2 = packetResp.Data2;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Same as Command_DriveCommand but on command 65. The reply adds a third value, Data3,
        /// which stays 0 on failure.
        /// </summary>
        protected bool Command_PosDriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
        {
            PACKET_V2_DRVCMD packetSend = new PACKET_V2_DRVCMD();
            packetSend.Command = 65;
            packetSend.DrvCmd = cmd;
            packetSend.Data1 = data1;
            packetSend.Data2 = data2;

            bool bResult = false;
            recv1 = 0;
            recv2 = 0;
            recv3 = 0;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 500);
            if (packetRecv != null)
            {
                PACKET_V2_DRVCMD packetResp = new PACKET_V2_DRVCMD(packetRecv);
                if (packetResp.DrvCmd == packetSend.DrvCmd)
                {
                    recv1 = packetResp.Data1;
                    recv2 = packetResp.Data2;
                    recv3 = packetResp.Data3;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Reads one motor-database parameter. The reply must echo the offset in Data1, or the read
        /// is rejected and value stays 0.
        /// </summary>
        public bool CmdEx_MotorDBReadParam(ushort offset, out int value)
        {
            value = 0;

            ushort recv1;
            uint recv2;
            if (Command_DriveCommand(DRVCMD_READ_ADDR, offset, 0, out recv1, out recv2) == false)
            {
                return false;
            }
            if (recv1 != offset)
            {
                return false;
            }

            // The uint is reinterpreted as signed, so 0xFFFFFFFF reads back as -1.
            value = (int)recv2;
            return true;
        }

        /// <summary>
        /// Writes one parameter, with -1 going out as 0xFFFFFFFF. Success needs the offset echoed
        /// in the reply; the returned value itself is not compared.
        /// </summary>
        public bool CmdEx_MotorDBWriteParam(ushort offset, int value)
        {
            ushort recv1;
            uint recv2;
            if (Command_DriveCommand(DRVCMD_WRITE_ADDR, offset, (uint)value, out recv1, out recv2) == false)
            {
                return false;
            }
            if (recv1 != offset)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The save and verify calls take no arguments and report only whether the drive echoed the
        /// sub-command.
        /// </summary>
        public bool CmdEx_MotorDBSaveDriveParam()
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_SAVE_DRV_PAR, 0, 0, out recv1, out recv2);
        }

        public bool CmdEx_MotorDBSaveMotorParam()
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_SAVE_MTR_PAR, 0, 0, out recv1, out recv2);
        }

        public bool CmdEx_MotorDBVerifyDriveParam()
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_VERIFY_DRV_PAR, 0, 0, out recv1, out recv2);
        }

        public bool CmdEx_MotorDBVerifyMotorParam()
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_VERIFY_MTR_PAR, 0, 0, out recv1, out recv2);
        }

        /// <summary>
        /// Unpacks Data1 and Data2 of the reply into a DRV_VER. version stays empty when the
        /// command fails.
        /// </summary>
        public bool CmdEx_MotorDBGetVersion(out string version)
        {
            version = "";

            ushort recv1;
            uint recv2;
            if (Command_DriveCommand(DRVCMD_VERSION, 0, 0, out recv1, out recv2) == false)
            {
                return false;
            }

            DRV_VER drvVersion = new DRV_VER(recv1, recv2);
            version = drvVersion.ToString();
            return true;
        }

        /// <summary>
        /// Sends the resolution in Data2 with Data1 at 0, and discards the values in the reply.
        /// </summary>
        public bool CmdEx_MotorDBEncoderResolution(uint resolution)
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_ENC_RESOLUTION, 0, resolution, out recv1, out recv2);
        }

        public bool CmdEx_MotorDBSetCalibration(uint mode)
        {
            ushort recv1;
            uint recv2;
            return Command_DriveCommand(DRVCMD_SET_CALIBRATION, 0, mode, out recv1, out recv2);
        }

        public bool CmdEx_MotorDBSaveMotorInfo()
        {
            ushort recv1;
            uint recv2;
            // Sends 1 as the argument of this sub-command.
            return Command_DriveCommand(DRVCMD_SAVE_MOTOR_INFO, 0, 1, out recv1, out recv2);
        }
        #endregion

        #region METHODS FOR AUTOTUNING
        /// <summary>
        /// Raw pass-through: the caller picks the sub-command and receives all three reply values.
        /// </summary>
        public bool Command_Autotuning(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
        {
            return Command_PosDriveCommand(cmd, data1, data2, out recv1, out recv2, out recv3);
        }

        /// <summary>
        /// Only control.Data2 is sent; Data1 goes out as 0. On success, Data1 and Data2 are
        /// overwritten from the reply, with Data2 reinterpreted as signed, and the third reply
        /// value is dropped. On failure, control is left untouched.
        /// </summary>
        public bool Command_AT_Control(ref AT_CONTROL_DATA control)
        {
            ushort recv1;
            uint recv2, recv3;
            if (Command_PosDriveCommand(DRVCMD_AT_CONTROL, 0, (uint)control.Data2, out recv1, out recv2, out recv3))
            {
                control.Data1 = recv1;
                control.Data2 = (int)recv2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends both Data1 and Data2 and replaces them with the reply on success. SetConfig below
        /// follows the same pattern.
        /// </summary>
        public bool Command_AT_SetMotion(ref AT_MOTION_DATA MotionData)
        {
            ushort recv1;
            uint recv2, recv3;
            if (Command_PosDriveCommand(DRVCMD_AT_SET_MOTION, MotionData.Data1, (uint)MotionData.Data2, out recv1, out recv2, out recv3))
            {
                MotionData.Data1 = recv1;
                MotionData.Data2 = (int)recv2;
                return true;
            }
            return false;
        }

        public bool Command_AT_SetConfig(ref AT_CONFIG_DATA Config)
        {
            ushort recv1;
            uint recv2, recv3;
            if (Command_PosDriveCommand(DRVCMD_AT_SET_CONFIG, Config.Data1, (uint)Config.Data2, out recv1, out recv2, out recv3))
            {
                Config.Data1 = recv1;
                Config.Data2 = (int)recv2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The requested type goes in Data1 with Data2 at 0. The reply fills data, which is left
        /// unchanged on failure.
        /// </summary>
        public bool Command_AT_IsFinished(AT_FINISH_DATA.DATATYPE type, ref AT_FINISH_DATA data)
        {
            ushort data1 = (ushort)type;
            ushort recv1;
            uint recv2, recv3;
            if (Command_PosDriveCommand(DRVCMD_AT_IS_FINISHED, data1, 0, out recv1, out recv2, out recv3))
            {
                data.Data1 = recv1;
                data.Data2 = (int)recv2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rollback and Save take no arguments and report only whether the drive echoed the
        /// sub-command.
        /// </summary>
        public bool Command_AT_Rollback()
        {
            ushort recv1;
            uint recv2, recv3;
            return Command_PosDriveCommand(DRVCMD_AT_ROLLBACK, 0, 0, out recv1, out recv2, out recv3);
        }

        public bool Command_AT_Save()
        {
            ushort recv1;
            uint recv2, recv3;
            return Command_PosDriveCommand(DRVCMD_AT_SAVE, 0, 0, out recv1, out recv2, out recv3);
        }
        #endregion

        #region METHODS FOR EtherCAT
        /// <summary>
        /// Both flags start false and only CheckEtherCATFeatures sets them. The register and
        /// packet-timing commands send nothing until their flag is true.
        /// </summary>
        public bool isCMD_Available_EtherCATRegister { get; private set; }
        public bool isCMD_Available_PacketTiming { get; private set; }

        /// <summary>
        /// Queries two features in order. If the first query fails, neither flag changes; if the
        /// second fails, only the first flag is updated. Unlike CheckFeatures, the flags are not
        /// cleared before querying.
        /// </summary>
        public bool CheckEtherCATFeatures()
        {
            int feature = 182;
            uint result;
            if (Command_IsFeatureAvailable(feature, out result) == false)
            {
                return false;
            }
            isCMD_Available_EtherCATRegister = (result != 0);

            feature = 186;
            if (Command_IsFeatureAvailable(feature, out result) == false)
            {
                return false;
            }
            isCMD_Available_PacketTiming = (result != 0);

            return true;
        }

        /// <summary>
        /// Command 177 with the given index. The reply's object info is returned without any echo
        /// check, and objinfo is default when no reply comes.
        /// </summary>
        public bool Command_ECAT_ReadObjectInfo(ushort prevobjindex, out ECATOBJ_INFO objinfo)
        {
            PACKET_V2_ETHERCAT_OBJDESC packetSend = new PACKET_V2_ETHERCAT_OBJDESC();
            packetSend.Command = 177;
            packetSend.Index = prevobjindex;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_ETHERCAT_OBJDESC packetResp = new PACKET_V2_ETHERCAT_OBJDESC(packetRecv);
                objinfo = packetResp.ObjectInfo;
                bResult = true;
            }
            else
            {
                objinfo = default(ECATOBJ_INFO);
            }

            return bResult;
        }

        /// <summary>
        /// Command 178 for one index and subindex. As with the info read, the reply is taken
        /// without checking its index.
        /// </summary>
        public bool Command_ECAT_ReadObjectDescription(ushort objindex, byte subindex, out ECATOBJ_DESC objdesc)
        {
            PACKET_V2_ETHERCAT_OBJDESC packetSend = new PACKET_V2_ETHERCAT_OBJDESC();
            packetSend.Command = 178;
            packetSend.Index = objindex;
            packetSend.Subindex = subindex;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_ETHERCAT_OBJDESC packetResp = new PACKET_V2_ETHERCAT_OBJDESC(packetRecv);
                objdesc = packetResp.ObjectDesc;
                bResult = true;
            }
            else
            {
                objdesc = default(ECATOBJ_DESC);
            }

            return bResult;
        }

        /// <summary>
        /// Command 179. Success needs the reply to echo the index and subindex and to carry at
        /// least one value byte; otherwise buffer stays empty.
        /// </summary>
        public bool Command_ECAT_ReadObjectBuffer(ushort index, byte subindex, out byte[] buffer, out ushort result)
        {
            PACKET_V2_ETHERCAT_OBJVALUE packetSend = new PACKET_V2_ETHERCAT_OBJVALUE();
            packetSend.Command = 179;
            packetSend.Index = index;
            packetSend.Subindex = subindex;

            buffer = new byte[0];
            result = 0;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_ETHERCAT_OBJVALUE packetResp = new PACKET_V2_ETHERCAT_OBJVALUE(packetRecv);
                if ((index == packetResp.Index) && (subindex == packetResp.Subindex))
                {
                    result = packetResp.AccessResult;
                    // result keeps the access result even when no value comes back, so a caller
                    // can see why a read returned false with an empty buffer.
                    if (packetResp.ValueLength > 0)
                    {
                        buffer = packetResp.Value;
                        bResult = true;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Command 180. waittime defaults to 50 ms like the other requests, but the caller may
        /// raise it. Success needs the echoed index and subindex; the device's verdict is in
        /// result, not in the return value.
        /// </summary>
        public bool Command_ECAT_WriteObjectBuffer(ushort index, byte subindex, byte[] buffer, ushort length, out ushort result, uint waittime = 50)
        {
            PACKET_V2_ETHERCAT_OBJVALUE packetSend = new PACKET_V2_ETHERCAT_OBJVALUE();
            packetSend.Command = 180;
            packetSend.Index = index;
            packetSend.Subindex = subindex;
            packetSend.Value = buffer;
            // Sends no more bytes than the buffer holds. Example: a 4-byte buffer with length 8
            // sends 4; with length 2 it sends 2.
            packetSend.ValueLength = (buffer.Length >= length) ? length : (ushort)buffer.Length;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, waittime);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V2_ETHERCAT_OBJVALUE packetResp = new PACKET_V2_ETHERCAT_OBJVALUE(packetRecv);
                if ((index == packetResp.Index) && (subindex == packetResp.Subindex))
                {
                    result = packetResp.AccessResult;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Command 181. With status null, the request goes out without object indexes and any reply
        /// still yields true, but nothing is copied.
        /// </summary>
        public bool Command_ECAT_WatchObjects(ref ECATMonitorPack status)
        {
            PACKET_V2_ETHERCAT_WATCH packetSend = new PACKET_V2_ETHERCAT_WATCH();
            packetSend.Command = 181;
            if (status != null)
            {
                packetSend.SetObjectsIndex(status.ObjectsIndex);
            }

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_ETHERCAT_WATCH packetResp = new PACKET_V2_ETHERCAT_WATCH(packetRecv);
                if (status != null)
                {
                    status.AlStatus = packetResp.AlStatus;
                    status.ControlWord = packetResp.ControlWord;
                    status.StatusWord = packetResp.StatusWord;
                    status.ModeofOp = packetResp.ModeOfOp;
                    status.ModeofDp = packetResp.ModeOfDisp;
                    status.ErrorCode = packetResp.ErrorCode;
                    status.DigitalInput = packetResp.Input;
                    status.DigitalOutput = packetResp.Output;

                    // Watched values are assigned by position: Objects[i] takes the reply's i-th
                    // data value.
                    if (status.Objects.Length != 0)
                    {
                        for (uint i = 0; i < status.Objects.Length; i++)
                        {
                            status.Objects[i].Value = packetResp.GetData(i);
                        }
                    }
                }
                bResult = true;
            }

            return bResult;
        }

        public bool Command_ECAT_ReadECATRegister(ushort offset, byte length, out byte[] buffer)
        {
            // Without the feature flag, the call returns false with an empty buffer and sends
            // nothing.
            if (isCMD_Available_EtherCATRegister)
            {
                PACKET_V2_ETHERCAT_REGISTER packetSend = new PACKET_V2_ETHERCAT_REGISTER();
                packetSend.Command = 182;
                packetSend.Offset = offset;
                packetSend.Length = length;

                buffer = new byte[0];
                bool bResult = false;

                PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
                if (packetRecv != null)
                {
                    PACKET_V2_ETHERCAT_REGISTER packetResp = new PACKET_V2_ETHERCAT_REGISTER(packetRecv);
                    // A reply for another offset or length is rejected, and the buffer stays
                    // empty.
                    if ((offset == packetResp.Offset) && (length == packetResp.Length))
                    {
                        buffer = packetResp.Data;
                        bResult = true;
                    }
                }

                return bResult;
            }

            buffer = new byte[0];
            return false;
        }

        /// <summary>
        /// Command 183. Length is taken from the buffer, and success needs the reply to echo the
        /// offset and that length.
        /// </summary>
        public bool Command_ECAT_WriteECATRegister(ushort offset, byte[] buffer)
        {
            if (isCMD_Available_EtherCATRegister)
            {
                PACKET_V2_ETHERCAT_REGISTER packetSend = new PACKET_V2_ETHERCAT_REGISTER();
                packetSend.Command = 183;
                packetSend.Offset = offset;
                packetSend.Length = (byte)buffer.Length;
                packetSend.Data = buffer;

                bool bResult = false;

                PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
                if (packetRecv != null)
                {
                    PACKET_V2_ETHERCAT_REGISTER packetResp = new PACKET_V2_ETHERCAT_REGISTER(packetRecv);
                    if ((offset == packetResp.Offset) && (buffer.Length == packetResp.Length))
                    {
                        bResult = true;
                    }
                }

                return bResult;
            }

            return false;
        }

        /// <summary>
        /// Clears data first, so it is empty after any failure or when the feature flag is off. On
        /// a reply, 15 timing values are passed to data.SetData in index order 0 to 14.
        /// </summary>
        public bool Command_ECAT_GetPacketTiming(ref ECATPacketTimingData data)
        {
            data.Clear();

            if (isCMD_Available_PacketTiming)
            {
                PACKET_V2_ETHERCAT_PACKET_TIMING packetSend = new PACKET_V2_ETHERCAT_PACKET_TIMING();
                packetSend.Command = 186;

                bool bResult = false;

                PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
                if (packetRecv != null)
                {
                    PACKET_V2_ETHERCAT_PACKET_TIMING packetResp = new PACKET_V2_ETHERCAT_PACKET_TIMING(packetRecv);
                    for (uint i = 0; i < 15; i++)
                    {
                        data.SetData(packetResp.GetData(i));
                    }
                    bResult = true;
                }

                return bResult;
            }

            return false;
        }
        #endregion

        #region METHODS FOR HISTORY
        /// <summary>
        /// Command 33 for one entry of one category. Success needs the reply to echo the index;
        /// only then is item filled, using the reply's own category and index.
        /// </summary>
        public bool Command_GetErrorCodeHistory(byte category, byte index, ref HISTORY_ITEM item)
        {
            PACKET_V2_HISTORY packetSend = new PACKET_V2_HISTORY();
            packetSend.Command = 33;
            packetSend.Category = category;
            packetSend.Index = index;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_HISTORY packetResp = new PACKET_V2_HISTORY(packetRecv);
                if (packetResp.Index == packetSend.Index)
                {
                    item.Category = packetResp.Category;
                    item.Index = packetResp.Index;
                    item.Code = packetResp.Code;
                    item.CodeType = packetResp.CodeType;
                    item.Time1 = packetResp.CurrTime;
                    item.Time2 = packetResp.Lifetime;
                    item.Data = packetResp.HistoryData;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Command 34, carrying only the category.
        /// </summary>
        public bool Command_ClearErrorCodeHistory(byte category)
        {
            PACKET_V2_HISTORY packetSend = new PACKET_V2_HISTORY();
            packetSend.Command = 34;
            packetSend.Category = category;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_HISTORY packetResp = new PACKET_V2_HISTORY(packetRecv);
                if (packetResp.Index == packetSend.Index)
                {
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion

        #region METHODS FOR LOG
        /// <summary>
        /// Snapshot of whether completed log messages are waiting. PopRawLogPacketQueue still
        /// returns null if the queue is empty by the time it runs.
        /// </summary>
        public bool LogPacketsAvailable
        {
            get
            {
                return (m_queRawLogPackets.Count > 0);
            }
        }

        /// <summary>
        /// Reassembles log messages split over several frames. Fragments sharing a No are joined in
        /// arrival order while Continue is set, and the fragment with Continue false completes and
        /// queues the whole text. Example: No 7 "ab" (continue), No 7 "cd" (continue), No 7 "ef"
        /// (end) give one message, "abcdef".
        /// </summary>
        public void PutInRawLogPacketQueue(PACKET_V2_LOGMSG packet)
        {
            // Null packets and packets whose Exist is false are ignored, and the pending fragment
            // is left as it is.
            if ((packet != null) && packet.Exist)
            {
                lock (objLogLock)
                {
                    if (prev_partial_logpacket != null)
                    {
                        // The pending text is put in front of the new fragment. The merged packet
                        // then becomes either the new pending fragment or the completed message
                        // below.
                        if (prev_partial_logpacket.No == packet.No)
                        {
                            //이어지는 메시지 합치기.
                            packet.Message = prev_partial_logpacket.Message + packet.Message;
                        }
                        else
                        {
                            // A fragment with another No means the pending message will not be
                            // continued, so it is queued as it stands. Example: No 7 "ab"
                            // (continue) then No 8 "x" (end) queue "ab" and then "x".
                            m_queRawLogPackets.Enqueue(prev_partial_logpacket);
                            prev_partial_logpacket = null;
                        }
                    }

                    if (packet.Continue == false)
                    {
                        m_queRawLogPackets.Enqueue(packet);
                        prev_partial_logpacket = null;
                        return;
                    }

                    // Still continuing, so it is kept with all text so far until the next fragment
                    // arrives.
                    prev_partial_logpacket = packet;
                }
            }
        }

        /// <summary>
        /// Returns the oldest completed message, or null when none is queued.
        /// </summary>
        public LOGMSG_PACKET PopRawLogPacketQueue()
        {
            LOGMSG_PACKET packet = null;

            lock (objLogLock)
            {
                if (m_queRawLogPackets.Count > 0)
                {
                    packet = m_queRawLogPackets.Dequeue();
                }
            }

            return packet;
        }

        /// <summary>
        /// Drains the link so that pending log frames reach the queue. Replies left by
        /// fire-and-forget commands are consumed here as well.
        /// </summary>
        public void ReadAllPackets()
        {
            WaitPackets();
        }

        /// <summary>
        /// Command 17 with the level in Data, sent without waiting for a reply.
        /// </summary>
        public bool Command_SetLogLevel(LOGLEVEL level)
        {
            PACKET_V2_LOG packetSend = new PACKET_V2_LOG();
            packetSend.Command = 17;
            packetSend.Data = (ushort)level;

            return SendPacket(packetSend);
        }

        /// <summary>
        /// Command 18. The reply's Data is read as milliseconds and Data2 as seconds, and both are
        /// zero when no reply arrives. Example: Data 1500 and Data2 3 give 1.5 s and 3 s.
        /// </summary>
        public bool Command_RequestCurrentTime(out TimeSpan timeOffset_ms, out TimeSpan timeOffset_s)
        {
            PACKET_V2_LOG packetSend = new PACKET_V2_LOG();
            bool bResult = false;

            packetSend.Command = 18;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_LOG packetResp = new PACKET_V2_LOG(packetRecv);
                timeOffset_ms = TimeSpan.FromMilliseconds(packetResp.Data);
                timeOffset_s = TimeSpan.FromSeconds(packetResp.Data2);
                bResult = true;
            }
            else
            {
                timeOffset_ms = TimeSpan.Zero;
                timeOffset_s = TimeSpan.Zero;
            }

            return bResult;
        }

        /// <summary>
        /// Command 19 with no payload, sent without waiting.
        /// </summary>
        public bool Command_SayHello()
        {
            PACKET_V2_LOG packetSend = new PACKET_V2_LOG();
            packetSend.Command = 19;

            return SendPacket(packetSend);
        }
        #endregion

        #region METHODS FOR MEMORY
        /// <summary>
        /// Fixed at 32 bytes, whatever the device.
        /// </summary>
        public byte MemoryBlockSize
        {
            get
            {
                return 32;
            }
        }

        /// <summary>
        /// Set by CheckFeatures; false until that has run successfully.
        /// </summary>
        public bool isCMD_Available_MotorDBROM { get; private set; }

        /// <summary>
        /// Command 49, with the map index carried in the Location field; it waits up to 1000 ms. On
        /// success, all five ref values are replaced from the reply; on failure, they keep the
        /// caller's values.
        /// </summary>
        public bool Command_Get_Memory_Info(byte index, ref byte location, ref uint address, ref uint length, ref byte maptype, ref string name)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 49;
            packetSend.Location = index;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 1000);
            if (packetRecv != null)
            {
                PACKET_V2_MEMORY packetResp = new PACKET_V2_MEMORY(packetRecv);
                location = packetResp.Location;
                address = packetResp.Address;
                length = packetResp.DataLength;
                maptype = packetResp.MapType;
                name = packetResp.MapName;
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 50; it waits up to 1000 ms. block takes its address, length and data from the
        /// reply rather than the request, so the caller sees what the device actually returned.
        /// </summary>
        public bool Command_Memory_Read(byte location, uint address, uint len, ref MEMORY_DATA_BLOCK block)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 50;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 1000);
            if (packetRecv != null)
            {
                PACKET_V2_MEMORY packetResp = new PACKET_V2_MEMORY(packetRecv);
                block.Address = packetResp.Address;
                block.Length = packetResp.DataLength;
                block.data = packetResp.GetBuffer();
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 51. bEnable is packed by BitConverter as one byte, 1 or 0. The wait may last up
        /// to 100000 ms (100 s) with m_objCommLock held throughout, so every other exchange waits
        /// as well. Any reply counts as success.
        /// </summary>
        public bool Command_Memory_WriteEnable(byte location, uint address, uint len, bool bEnable)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 51;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(BitConverter.GetBytes(bEnable));

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 100000);
            if (packetRecv != null)
            {
                new PACKET_V2_MEMORY(packetRecv);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 52 starts an erase, and any reply counts as success. Completion is then polled
        /// with Command_Memory_Erase_Wait.
        /// </summary>
        public bool Command_Memory_Erase_Start(byte location, uint address, uint len)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 52;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                new PACKET_V2_MEMORY(packetRecv);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Command 53 with zero address and length. The reply's Address field is the done flag,
        /// where 1 means done. bDone is also false when no reply arrives, so check the return value
        /// before treating false as still erasing.
        /// </summary>
        public bool Command_Memory_Erase_Wait(byte location, out bool bDone)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 53;
            packetSend.Location = location;
            packetSend.Address = 0;
            packetSend.DataLength = 0;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MEMORY packetResp = new PACKET_V2_MEMORY(packetRecv);
                bDone = (packetResp.Address == 1);
                bResult = true;
            }
            else
            {
                bDone = false;
            }

            return bResult;
        }

        /// <summary>
        /// Command 54. len is sent as given next to block.data, which PutBuffer places in the
        /// packet. Any reply counts as success.
        /// </summary>
        public bool Command_Memory_Write(byte location, uint address, uint len, MEMORY_DATA_BLOCK block)
        {
            PACKET_V2_MEMORY packetSend = new PACKET_V2_MEMORY();
            packetSend.Command = 54;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(block.data);

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                new PACKET_V2_MEMORY(packetRecv);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// All motor-database ROM calls use command 55 and differ by SubCmd: 1 init, 2 ready check,
        /// 3 write item, 4 write done, 5 read item. Each needs the reply to echo its SubCmd, and
        /// result stays ERROR otherwise.
        /// </summary>
        public bool Command_MotorDBROM_Init(out MOTORDBROM_ACCESS result)
        {
            PACKET_V2_MOTORDBROM packetSend = new PACKET_V2_MOTORDBROM();
            packetSend.Command = 55;
            packetSend.SubCmd = 1;

            result = MOTORDBROM_ACCESS.ERROR;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MOTORDBROM packetResp = new PACKET_V2_MOTORDBROM(packetRecv);
                if (packetResp.SubCmd == packetSend.SubCmd)
                {
                    // The reply's result byte is cast straight to the enum, so codes without a
                    // named member pass through as numbers.
                    result = (MOTORDBROM_ACCESS)packetResp.Result;
                    bResult = true;
                }
            }

            return bResult;
        }

        public bool Command_MotorDBROM_Is_Ready(out MOTORDBROM_ACCESS result)
        {
            PACKET_V2_MOTORDBROM packetSend = new PACKET_V2_MOTORDBROM();
            packetSend.Command = 55;
            packetSend.SubCmd = 2;

            result = MOTORDBROM_ACCESS.ERROR;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MOTORDBROM packetResp = new PACKET_V2_MOTORDBROM(packetRecv);
                if (packetResp.SubCmd == packetSend.SubCmd)
                {
                    result = (MOTORDBROM_ACCESS)packetResp.Result;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// The item index travels in the packet's Address field.
        /// </summary>
        public bool Command_MotorDBROM_WriteItem(ushort index, out MOTORDBROM_ACCESS result)
        {
            PACKET_V2_MOTORDBROM packetSend = new PACKET_V2_MOTORDBROM();
            packetSend.Command = 55;
            packetSend.SubCmd = 3;
            packetSend.Address = index;

            result = MOTORDBROM_ACCESS.ERROR;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MOTORDBROM packetResp = new PACKET_V2_MOTORDBROM(packetRecv);
                if (packetResp.SubCmd == packetSend.SubCmd)
                {
                    result = (MOTORDBROM_ACCESS)packetResp.Result;
                    bResult = true;
                }
            }

            return bResult;
        }

        public bool Command_MotorDBROM_WriteDone(out MOTORDBROM_ACCESS result)
        {
            PACKET_V2_MOTORDBROM packetSend = new PACKET_V2_MOTORDBROM();
            packetSend.Command = 55;
            packetSend.SubCmd = 4;

            result = MOTORDBROM_ACCESS.ERROR;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MOTORDBROM packetResp = new PACKET_V2_MOTORDBROM(packetRecv);
                if (packetResp.SubCmd == packetSend.SubCmd)
                {
                    result = (MOTORDBROM_ACCESS)packetResp.Result;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Along with the result, returns the reply's Address and Value. On failure, all outputs
        /// stay at 0 or ERROR.
        /// </summary>
        public bool Command_MotorDBROM_ReadItem(ushort index, out MOTORDBROM_ACCESS result, out ushort address, out uint value)
        {
            PACKET_V2_MOTORDBROM packetSend = new PACKET_V2_MOTORDBROM();
            packetSend.Command = 55;
            packetSend.SubCmd = 5;
            packetSend.Address = index;

            result = MOTORDBROM_ACCESS.ERROR;
            address = 0;
            value = 0;
            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_MOTORDBROM packetResp = new PACKET_V2_MOTORDBROM(packetRecv);
                if (packetResp.SubCmd == packetSend.SubCmd)
                {
                    result = (MOTORDBROM_ACCESS)packetResp.Result;
                    address = packetResp.Address;
                    value = packetResp.Value;
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion

        #region METHODS FOR OBJECT CONTROL
        /// <summary>
        /// Command 80. The reply must echo the object ID; objinfo is default when the reply is
        /// missing or mismatched.
        /// </summary>
        public bool Command_ReadMotionObject_Info(ushort objID, out MOBJINFO objinfo)
        {
            PACKET_V2_OBJINFO packetSend = new PACKET_V2_OBJINFO();
            packetSend.Command = 80;
            packetSend.ID = objID;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_OBJINFO packetResp = new PACKET_V2_OBJINFO(packetRecv);
                if (objID == packetResp.ID)
                {
                    objinfo = packetResp.ObjectInfo;
                    bResult = true;
                }
                else
                {
                    objinfo = default(MOBJINFO);
                }
            }
            else
            {
                objinfo = default(MOBJINFO);
            }

            return bResult;
        }

        /// <summary>
        /// Command 81. value is replaced only when the reply echoes objID; otherwise it keeps the
        /// caller's value.
        /// </summary>
        public bool Command_ReadObject(ushort objID, ref int value)
        {
            PACKET_V2_OBJECT packetSend = new PACKET_V2_OBJECT();
            packetSend.Command = 81;
            packetSend.ID = objID;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V2_OBJECT packetResp = new PACKET_V2_OBJECT(packetRecv);
                if (objID == packetResp.ID)
                {
                    value = packetResp.Value;
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Command 82. The device's result code comes back in result, and success means code 0;
        /// GetObjectWriteErrorMessage turns a non-zero code into text. result is also 0 when no
        /// reply arrives, so check the return value first.
        /// </summary>
        public bool Command_WriteObject(ushort objID, int value, out byte result)
        {
            PACKET_V2_OBJECT packetSend = new PACKET_V2_OBJECT();
            packetSend.Command = 82;
            packetSend.ID = objID;
            packetSend.Value = value;

            bool bResult = false;

            PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V2_OBJECT packetResp = new PACKET_V2_OBJECT(packetRecv);
                if (objID == packetResp.ID)
                {
                    result = packetResp.Result;
                    bResult = (result == 0);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Command 83, sent without waiting for a reply.
        /// </summary>
        public bool Command_ResetObject(ushort objID)
        {
            PACKET_V2_OBJECT packetSend = new PACKET_V2_OBJECT();
            packetSend.Command = 83;
            packetSend.ID = objID;

            return SendPacket(packetSend);
        }

        /// <summary>
        /// Maps a write result code to a resource string. Code 0, and any code without a case, give
        /// an empty string.
        /// </summary>
        public string GetObjectWriteErrorMessage(byte result)
        {
            string strMessage = "";

            switch ((OBJWRITE_RESULT)result)
            {
                case OBJWRITE_RESULT.RESULT_OBJ_NOT_EXIST:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_OBJ_NOT_EXIST;
                    break;
                case OBJWRITE_RESULT.RESULT_OBJ_NOT_EDITABLE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_OBJ_NOT_EDITABLE;
                    break;
                case OBJWRITE_RESULT.RESULT_OBJVALUE_OUT_OF_RANGE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_OBJVALUE_OUT_OF_RANGE;
                    break;
                case OBJWRITE_RESULT.RESULT_UNKNOWN_CMDVALUE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_UNKNOWN_CMDVALUE;
                    break;
                case OBJWRITE_RESULT.RESULT_INCORRECT_OPMODE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_INCORRECT_OPMODE;
                    break;
                case OBJWRITE_RESULT.RESULT_ERR_CHANGE_OPMODE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_ERR_CHANGE_OPMODE;
                    break;
                case OBJWRITE_RESULT.RESULT_ALARM_ON:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_ALARM_ON;
                    break;
                case OBJWRITE_RESULT.RESULT_TORQUE_DISABLE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_TORQUE_DISABLE;
                    break;
                case OBJWRITE_RESULT.RESULT_OVERRIDE_FAIL:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_OVERRIDE_FAIL;
                    break;
                case OBJWRITE_RESULT.RESULT_RUN_FAIL:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_RUN_FAIL;
                    break;
                case OBJWRITE_RESULT.RESULT_WRONG_POSITIONVALUE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_WRONG_POSITIONVALUE;
                    break;
                case OBJWRITE_RESULT.RESULT_WRONG_SPEEDVALUE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_WRONG_SPEEDVALUE;
                    break;
                case OBJWRITE_RESULT.RESULT_WRONG_PARAMS:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_WRONG_PARAMS;
                    break;
                case OBJWRITE_RESULT.RESULT_ALREADY_EXECUTED:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_ALREADY_EXECUTED;
                    break;
                case OBJWRITE_RESULT.RESULT_MOTION_QUEUE:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_MOTION_QUEUE;
                    break;
                case OBJWRITE_RESULT.RESULT_DRVCOMM_FAILED:
                    strMessage = Properties.Resources.MESSAGE_OBJWRITE_DRVCOMM_FAILED;
                    break;
            }

            return strMessage;
        }

        /// <summary>
        /// Command 95 carrying the pack's ID buffer; the reply's values go back to the pack in one
        /// call. A null pack returns false without sending.
        /// </summary>
        public bool Command_WatchObjects(ref WatchObjectPack watchobjs)
        {
            bool bResult = false;

            if (watchobjs != null)
            {
                PACKET_V2_WATCH packetSend = new PACKET_V2_WATCH();
                packetSend.Command = 95;
                packetSend.WriteObjectIDBuffer(watchobjs.BufferID);

                PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
                if (packetRecv != null)
                {
                    PACKET_V2_WATCH packetResp = new PACKET_V2_WATCH(packetRecv);
                    watchobjs.UpdateBufferValue(packetResp.GetValues());
                    bResult = true;
                }
            }

            return bResult;
        }
        #endregion

        #region NESTED TYPES
        /// <summary>
        /// Unpacks a version reply. data1 holds three fields in bits 15-9, 8-5 and 4-0; data2 holds
        /// five fields in bits 31-26, 25-18, 17-13, 12-5 and 4-0, which together cover all 32 bits.
        /// </summary>
        public struct DRV_VER
        {
            private ushort data1;
            private uint data2;

            public DRV_VER(ushort val1, uint val2)
            {
                data1 = val1;
                data2 = val2;
            }

            /// <summary>
            /// Setters only; the fields are read back through the decoded properties below.
            /// </summary>
            public ushort Data1
            {
                set { data1 = value; }
            }

            public uint Data2
            {
                set { data2 = value; }
            }

            /// <summary>
            /// Example: data1 0x1234 (4660) gives 4660 &gt;&gt; 9 = 9 here, 145 &amp; 0x0F = 1 for
            /// Month, and 4660 &amp; 0x1F = 20 for Day.
            /// </summary>
            public byte Year
            {
                get { return (byte)((data1 >> 9) & 0x7F); }
            }

            public byte Month
            {
                get { return (byte)((data1 >> 5) & 0x0F); }
            }

            public byte Day
            {
                get { return (byte)(data1 & 0x1F); }
            }

            /// <summary>
            /// Example: data2 built as (1&lt;&lt;26)|(2&lt;&lt;18)|(3&lt;&lt;13)|(4&lt;&lt;5)|5
            /// decodes to EquipType 1, ScriptVer 2, ProtocolVer 3, FWVer 4, HWVer 5.
            /// </summary>
            public byte EquipType
            {
                get { return (byte)((data2 >> 26) & 0x3F); }
            }

            public byte ScriptVer
            {
                get { return (byte)((data2 >> 18) & 0xFF); }
            }

            public byte ProtocolVer
            {
                get { return (byte)((data2 >> 13) & 0x1F); }
            }

            public byte FWVer
            {
                get { return (byte)((data2 >> 5) & 0xFF); }
            }

            public byte HWVer
            {
                get { return (byte)(data2 & 0x1F); }
            }

            public override string ToString()
            {
                return "";
            }
        }

        /// <summary>
        /// Codes carried in the result byte of Command_WriteObject; GetObjectWriteErrorMessage
        /// casts that byte to this type.
        /// </summary>
        private enum OBJWRITE_RESULT : int
        {
            RESULT_OK = 0,
            RESULT_OBJ_NOT_EXIST = 1,
            RESULT_OBJ_NOT_EDITABLE = 2,
            RESULT_OBJVALUE_OUT_OF_RANGE = 3,
            RESULT_UNKNOWN_CMDVALUE = 4,
            RESULT_INCORRECT_OPMODE = 5,
            RESULT_ERR_CHANGE_OPMODE = 6,
            RESULT_ALARM_ON = 7,
            RESULT_TORQUE_DISABLE = 8,
            RESULT_OVERRIDE_FAIL = 9,
            RESULT_RUN_FAIL = 10,
            RESULT_WRONG_POSITIONVALUE = 11,
            RESULT_WRONG_SPEEDVALUE = 12,
            RESULT_WRONG_PARAMS = 13,
            RESULT_ALREADY_EXECUTED = 14,
            RESULT_MOTION_QUEUE = 15,
            RESULT_DRVCOMM_FAILED = 16,
        }
        #endregion
    }
}
