/*
 * Implements the version-1 packet protocol to a servo drive over a serial link. Each request is
 * built as a typed packet, sent, and matched to a reply carrying the same command byte within a
 * timeout. SendAndWaitPacket, SendPacket and WaitPackets hold one lock for the whole exchange. All
 * receiving funnels through _WaitPacket, which drops malformed frames, routes drive log packets
 * into a reassembly queue and parks other unexpected packets in a bounded queue. The command
 * methods copy their arguments into packet fields and copy reply fields back, usually only when
 * the reply echoes the requested index, offset or ID. The write-object, EtherCAT register and
 * packet-timing commands stay on their older or disabled paths until CheckFeatures and
 * CheckEtherCATFeatures set their flags.
 */
using NLog;
using USB_VCP.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace USB_VCP
{
    /// <summary>
    /// Each interface is served by the methods in its region. Every packet exchange goes through
    /// the shared m_objCommLock, so calls from several threads are serialized rather than
    /// interleaved on the wire.
    /// </summary>
    public class VCPComm_V1 : VCPComm,
        IVCPComm,
        IVCPComm_COMM,
        IVCPComm_LOG,
        IVCPComm_MEMORY,
        IVCPComm_OBJECT,
        IVCPComm_HISTORY,
        IVCPComm_DRVCMD,
        IVCPComm_EtherCAT,
        IVCPComm_DRVCMD_AUTOTUNING
    {
        /// <summary>
        /// Sub-command codes placed in the DrvCmd field of a DRIVE_COMMAND packet; the drive echoes
        /// the code, and Command_DriveCommand treats a different echo as failure.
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
        /// <summary>
        /// Derived from TORQUEMODE, so this is 12 and the next constant is 13; changing TORQUEMODE
        /// shifts both.
        /// </summary>
        protected const int DRVCMD_DRV_STATUS_EX = DRVCMD_TORQUEMODE + 1;
        protected const int DRVCMD_TORQUEMODE_EX = DRVCMD_DRV_STATUS_EX + 1;

        protected const int DRVCMD_SET_CALIBRATION = 15;
        protected const int DRVCMD_SAVE_MOTOR_INFO = 42;

        /// <summary>
        /// Values passed as mode to CmdEx_MotorDBSetCalibration, where they travel in the Data2
        /// field of the drive command.
        /// </summary>
        public const int CALIB_VALUE_EXIT = 0;
        public const int CALIB_VALUE_ENTER = 1;
        public const int CALIB_VALUE_START = 3;

        #region AUTOTUNING
        /// <summary>
        /// Autotuning sub-commands go through the same DRIVE_COMMAND path as the motor-DB codes
        /// above, so each one waits up to 500 ms for its echo.
        /// </summary>
        private const int DRVCMD_AT_CONTROL = 48;
        private const int DRVCMD_AT_SET_MOTION = 49;
        private const int DRVCMD_AT_SET_CONFIG = 50;
        private const int DRVCMD_AT_IS_FINISHED = 51;
        private const int DRVCMD_AT_ROLLBACK = 52;
        private const int DRVCMD_AT_SAVE = 53;
        #endregion

        /// <summary>
        /// Holds unexpected non-log packets seen while waiting for a reply; PutInUnknownQueue stops
        /// adding at 100 entries, while UnknownPacketCount keeps counting every one.
        /// </summary>
        public Queue<PACKET_V1_BASE> UnknownQueue { get; } = new Queue<PACKET_V1_BASE>();

        public uint UnknownPacketCount { get; private set; } = 0;
        #region IVCPComm_COMM
        /// <summary>
        /// Held across a whole send and wait so that a reply cannot be consumed by another caller's
        /// wait; every public exchange method takes it.
        /// </summary>
        protected object m_objCommLock = new object();

        /// <summary>
        /// Raised with null event args when a send fails or the receiver reports DISCONNECTED. It
        /// is invoked while m_objCommLock is still held, so handlers run inside the lock on the
        /// calling thread.
        /// </summary>
        public event EventHandler CommDisconnected = null;

        /// <summary>
        /// The request currently awaiting a reply, kept only to add send context to warning logs;
        /// SendAndWaitPacket sets and clears it, so fire-and-forget sends never appear here.
        /// </summary>
        private PACKET_V1_BASE m_latestSendPacket = null;

        /// <summary>
        /// Stamped by _SendPacket just before each send and printed in warnings as HH:mm:ss.fff to
        /// relate a failed reply to its request.
        /// </summary>
        private DateTime m_latestSendTime = DateTime.Now;
        /// <summary>
        /// Counts waits that expected a specific command (resp_cmd not 0); compared with the sent
        /// and received totals in PrintCommHistory and the unknown-packet debug line.
        /// </summary>
        private uint m_nPacketCountRequested = 0;

        /// <summary>
        /// Both start false and are set only by CheckEtherCATFeatures; while false, the register
        /// and packet-timing commands return false without sending.
        /// </summary>
        public bool isCMD_Available_EtherCATRegister { get; private set; } = false;
        public bool isCMD_Available_PacketTiming { get; private set; } = false;
        #endregion

        #region IVCPComm_LOG
        /// <summary>
        /// Completed log messages waiting for PopRawLogPacketQueue; guarded by objLogLock together
        /// with prev_partial_logpacket.
        /// </summary>
        private Queue<LOGMSG_PACKET> m_queRawLogPackets = new Queue<LOGMSG_PACKET>();
        /// <summary>
        /// A log packet whose Continue flag was set, held until the next packet shows whether it is
        /// continued (same No) or abandoned.
        /// </summary>
        private LOGMSG_PACKET prev_partial_logpacket = null;
        private object objLogLock = new object();
        #endregion
        #region IVCPComm_OBJECT
        /// <summary>
        /// isCMD_Available_WriteObject2 is set by CheckFeatures and chooses between the
        /// unacknowledged OBJECT_WRITE and the acknowledged OBJECT_WRITE2 in Command_WriteObject.
        /// </summary>
        public bool isCMD_Available_MotorDBROM { get; private set; } = false;
        public bool isCMD_Available_WriteObject2 { get; private set; } = false;
        #endregion

        public VCPComm_V1()
        {
        }

        private bool _SendPacket(PACKET_V1_BASE packetSend)
        {
            // The timestamp is taken before the send so the logged send time precedes any reply. A
            // false result is treated as connection loss by both SendAndWaitPacket and SendPacket.
            m_latestSendTime = DateTime.Now;
            return SendAPacket(packetSend.FrameBuffer, packetSend.FrameSize);
        }
        /// <summary>
        /// Receives until a frame whose command byte equals resp_cmd arrives or the deadline
        /// passes. On a match it returns that frame's byte count with packetRecv set. Otherwise it
        /// returns the last receive status (0, a negative error, or the size of the last unexpected
        /// frame) with packetRecv null. A resp_cmd of 0 turns it into a drain: nothing is counted
        /// as requested and no timeout is logged. A waittime of 0 runs the loop body exactly once.
        /// </summary>
        private int _WaitPacket(byte resp_cmd, out PACKET_V1_BASE packetRecv, uint waittime)
        {
            // Deadline for the whole wait; it is checked only at the bottom of the loop, after
            // each receive attempt.
            DateTime dtExpected = DateTime.Now.AddMilliseconds(waittime);
            int unknown_count = 0;
            int nRecv;

            string log = "";
            string msg = "";
            packetRecv = null;

            // Only real requests are counted, so the drains done by WaitPackets do not inflate the
            // requested total.
            if (resp_cmd != 0)
                m_nPacketCountRequested++;

            do
            {
                // A fresh packet object per frame, because matched and unexpected frames are
                // handed out or queued and must not share a buffer.
                PACKET_V1_BASE packetRecvd = new PACKET_V1_BASE();

                nRecv = RecvAPacket(packetRecvd.FrameBuffer, waittime);
                if (nRecv > 0)
                {
                    // The received length is stored so the size check and later parsing see the
                    // actual frame length.
                    packetRecvd.FrameSize = (byte)nRecv;

                    // Wrong version
                    if (packetRecvd.Version != 1)
                    {
                        // Frames of another protocol version are logged with the last request for
                        // context and skipped. Inside a do-while, continue jumps to the loop
                        // condition, so the deadline still applies.
                        log = string.Format("RECV({0}) {1}", PacketCountRecved, packetRecvd.ToShortString());
                        if (m_latestSendPacket != null)
                            log += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
                        log += string.Format(" >> Wrong version. (expect {0}, received {1})", (byte)1, packetRecvd.Version);
                        m_Logger.Warn(log);
                        continue;
                    }

                    // Wrong Length
                    if (packetRecvd.FrameSize != 64)
                    {
                        // Only full 64-byte frames are accepted; shorter or longer ones are logged
                        // and skipped the same way.
                        log = string.Format("RECV({0}) {1}", PacketCountRecved, packetRecvd.ToShortString());
                        if (m_latestSendPacket != null)
                            log += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
                        log += string.Format(" >> wrong size. (expect {0}, received {1})", (byte)64, packetRecvd.FrameSize);
                        m_Logger.Warn(log);
                        continue;
                    }

                    byte cmd = packetRecvd.Command;
                    // Matching is by command byte alone, so any well-formed frame carrying the
                    // awaited command ends the wait.
                    if (cmd == resp_cmd)
                    {
                        packetRecv = packetRecvd;
                        return nRecv;
                    }
                    else
                    {
                        // Counted so that only the first 19 unexpected frames can extend the
                        // deadline.
                        unknown_count++;
                        // Drive log output that arrives mid-wait is passed to log reassembly
                        // instead of being discarded.
                        if (cmd == (byte)CMD.LOG)
                        {
                            PACKET_V1_LOG log_packet = new PACKET_V1_LOG(packetRecvd);
                            PutInRawLogPacketQueue(log_packet);
                        }
                        else
                        {
                            // Other frames are parked in UnknownQueue and summarised in msg; the
                            // summary is logged only if the wait finally times out.
                            PutInUnknownQueue(packetRecvd);

                            if (msg.Length > 0) msg += Environment.NewLine;
                            msg += string.Format("RECV({0}) {1}", PacketCountRecved, packetRecvd.ToShortString());
                            if (m_latestSendPacket != null)
                                msg += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
                            msg += string.Format(" >> NOT EXPECTED PACKET (expect {0:X2}, received {1:X2})", resp_cmd, cmd);
                        }

                        // Each of the first 19 unexpected frames restarts the full wait, so a
                        // burst of log traffic does not eat the reply's time. From the 20th on the
                        // deadline stays fixed, which bounds the wait at roughly 20 waittime
                        // periods. Example: with waittime 50 and steady log packets, the wait can
                        // end about 50 ms after the 19th one.
                        if (unknown_count < 20)
                        {
                            dtExpected = DateTime.Now.AddMilliseconds(waittime); // reset waittime
                        }
                    }
                }
                else
                {
                    // A lost connection ends the wait at once so the caller can raise
                    // CommDisconnected.
                    if (nRecv == (int)E_VCP_RECV_ERROR.DISCONNECTED)
                    {
                        return nRecv;
                    }
                    else if (nRecv < 0)
                    {
                        // Other negative results are framing or timeout errors; they are logged
                        // with the last request and the loop keeps trying until the deadline.
                        log = string.Format("RECV() >> Recv Error {0}", nRecv);
                        switch (nRecv)
                        {
                            case (int)E_VCP_RECV_ERROR.HEADER: log += " - Gabage received"; break;
                            case (int)E_VCP_RECV_ERROR.LENGTH_TIMEOUT: log += " - Receive Timeout: Length"; break;
                            case (int)E_VCP_RECV_ERROR.LENGTH_INVALID: log += " - Incorrect or not supported Length"; break;
                            case (int)E_VCP_RECV_ERROR.FRAME_TIMEOUT: log += " - Receive Timeout: Frame Data"; break;
                        }
                        if (m_latestSendPacket != null)
                            m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
                        m_Logger.Warn(log);
                    }
                    else if (resp_cmd != 0 && nRecv == 0)
                    {
                        // A zero count is a receive timeout; it is logged only when a reply was
                        // expected, so drains stay quiet.
                        log = string.Format("RECV() >> Recv Error {0} - Receive Timeout (Cmd {1})", nRecv, resp_cmd);
                        if (m_latestSendPacket != null)
                            m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
                        m_Logger.Warn(log);
                    }
                }
            }
            while (waittime != 0 && dtExpected > DateTime.Now);

            // Reaching here means no matching frame arrived in time; the unexpected-frame summary
            // and the timeout warning are written only for real requests.
            if (resp_cmd != 0)
            {
                if (msg.Length > 0) m_Logger.Warn(msg);

                log = "RECV() >> Recv Time-out";
                if (m_latestSendPacket != null) log += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());

                m_Logger.Warn(log);
            }

            // This can be positive while packetRecv is null if the last frame before the deadline
            // was unexpected; SendAndWaitPacket therefore tests packetRecv, not this count.
            return nRecv;
        }
        /// <summary>
        /// 전송한 후 기대하는 패킷이 도착할 때까지 기다립니다.
        /// </summary>
        /// <param name="packetSend">전송할 패킷.</param>
        /// <param name="waittime">기대하는 패킷을 기다리는 시간. 단위는 밀리초 입니다.</param>
        /// <returns>기대하는 종류의 패킷이 오면 해당 패킷이 반환되고,
        /// 패킷이 시간 내에 안 들어오는 경우에는 null 이 반환됩니다.</returns>
        public PACKET_V1_BASE SendAndWaitPacket(PACKET_V1_BASE packetSend, uint waittime = 50)
        {
            // Returns null when not connected, on timeout, or on disconnect; of these, only the
            // disconnect case raises CommDisconnected.
            PACKET_V1_BASE retval = null;
            int iRecvStatus = 0;
            lock (m_objCommLock)
            {
                if (IsConnected)
                {
                    // Recorded only for the duration of this exchange so warnings logged inside
                    // _WaitPacket can show the request.
                    m_latestSendPacket = packetSend;
                    if (_SendPacket(packetSend))
                    {
                        DateTime deadline = DateTime.Now.AddMilliseconds(waittime);
                        do
                        {
                            // Retries the wait, not the send, while the status is a negative error
                            // that compares above DISCONNECTED, until waittime has passed. A
                            // timeout (0), a positive count or DISCONNECTED itself stops it, so the
                            // request goes out once however many framing errors arrive.
                            iRecvStatus = _WaitPacket(packetSend.Command, out retval, waittime);
                        }
                        while (iRecvStatus < 0 && iRecvStatus > (int)E_VCP_RECV_ERROR.DISCONNECTED && deadline > DateTime.Now);
                    }
                    else
                    {
                        // A failed send is treated like a lost connection so the event below
                        // fires.
                        iRecvStatus = (int)E_VCP_RECV_ERROR.DISCONNECTED;
                    }
                    m_latestSendPacket = null;

                    if (iRecvStatus == (int)E_VCP_RECV_ERROR.DISCONNECTED)
                    {
                        CommDisconnected?.Invoke(this, null);
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// 전송 후 아무런 응답도 기다리지 않습니다.
        /// </summary>
        /// <param name="packetSend"></param>
        /// <returns>전송에 성공했으면 true 실패하면 false를 반환합니다.</returns>
        public bool SendPacket(PACKET_V1_BASE packetSend)
        {
            // No reply is read. Any frame the drive sends in answer is left for a later wait,
            // which queues it as unexpected unless its command matches that wait's request.
            bool retval = false;
            lock (m_objCommLock)
            {
                if (IsConnected)
                {
                    retval = _SendPacket(packetSend);
                    if (!retval)
                    {
                        CommDisconnected?.Invoke(this, null);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Drains pending frames without expecting a reply. Each _WaitPacket call with resp_cmd 0
        /// and waittime 0 reads once, so the loop runs while frames keep arriving; log frames go to
        /// reassembly and others to UnknownQueue. It stops at the first timeout or error and raises
        /// CommDisconnected only on DISCONNECTED.
        /// </summary>
        public void WaitPackets()
        {
            int status = 0;
            lock (m_objCommLock)
            {
                if (IsConnected)
                {
                    PACKET_V1_BASE packetrecv = null;
                    while ((status = _WaitPacket(0, out packetrecv, 0)) > 0)
                    {
                    }
                    if (status == (int)E_VCP_RECV_ERROR.DISCONNECTED)
                    {
                        CommDisconnected?.Invoke(this, null);
                    }
                }
            }
        }

        protected void PutInUnknownQueue(PACKET_V1_BASE packet)
        {
            // The cap of 100 bounds memory; later packets are not queued but are still counted.
            if (UnknownQueue.Count < 100) UnknownQueue.Enqueue(packet);
            UnknownPacketCount++;
            Debug.WriteLine("Unknown packet (S{0}, RQ{1}, RC{2}):", PacketCountSent, m_nPacketCountRequested, PacketCountRecved);
            Debug.WriteLine("{0:X2} {1:X2} {2}", 0xAA, packet.FrameSize, packet.ToShortString());
        }

        public void PrintCommHistory()
        {
            // Writes the send, requested and received totals at Fatal, the highest NLog level, so
            // they pass any level filter.
            m_Logger.Fatal("VCP HISTORY [{0}] >> Send {1} Request {2} Recv {3}", DateTime.Now.ToString("HH:mm:ss.fff"), PacketCountSent, m_nPacketCountRequested, PacketCountRecved);
        }

        public bool CheckFeatures()
        {
            // Cleared first, so a failed query leaves Command_WriteObject on the unacknowledged
            // path.
            isCMD_Available_WriteObject2 = false;

            int feature = (int)E_CMD_AVAILABLE_INDEX.CMD_WRITE_OBJECT2;
            // Returns false only when the query itself got no reply, and true whether or not the
            // feature is present.
            if (!Command_IsFeatureAvailable(feature, out uint result))
                return false;

            isCMD_Available_WriteObject2 = (result != 0);

            return true;
        }
        public ModelDescCompare GetModelComparator()
        {
            return null;
        }
        /// <summary>
        /// Two phases share one 2-second deadline set before the first. Phase one makes five NokNok
        /// exchanges where any reply counts, and at least three must succeed. Phase two uses fresh
        /// random keys until ten total successes, but a reply counts only if the drive returned key
        /// + 1. Example: with five first-phase replies, five correct echoes are needed before the
        /// deadline. random.Next(int.MaxValue) yields at most int.MaxValue - 1, so key + 1 cannot
        /// overflow the uint.
        /// </summary>
        public bool Verify_Communication()
        {
            int nSuccess = 0;
            Random random = new Random();

            uint k, kr;
            DateTime dtExpired = DateTime.Now.AddSeconds(2);
            // 처음에 5번 테스트 해본다.
            kr = (uint)random.Next(int.MaxValue);
            k = 0;
            // The first phase reuses one key and does not check the returned value.
            for (int i = 0; i < 5; i++)
            {
                if (Command_NokNok(kr, ref k))
                {
                    nSuccess++;
                }
            }
            if (nSuccess < 3)
                return false;
            else
            {
                // Keeps trying until the deadline even after failures; missing or wrong replies
                // simply do not count.
                while (dtExpired > DateTime.Now)
                {
                    kr = (uint)random.Next(int.MaxValue);
                    k = 0;
                    if (Command_NokNok(kr, ref k))
                    {
                        // ++nSuccess runs only for a correct echo, because && short-circuits.
                        if (kr + 1 == k && ++nSuccess >= 10)
                        {
                            break;
                        }
                    }
                }

                return nSuccess >= 10;
            }
        }
        #region CMD_TEST
        #region NOK NOK
        /// <summary>
        /// Sends key in Data and returns the reply's Data through recv, leaving recv unchanged on
        /// timeout; whether the echo is right is judged by the caller.
        /// </summary>
        public bool Command_NokNok(uint key, ref uint recv)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();
            bool retval = false;

            packetSend.Command = (byte)CMD.NOK;
            packetSend.Data = key;

            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 50);
            if (packetRecv != null)
            {
                PACKET_V1_COMM recvNokNok = new PACKET_V1_COMM(packetRecv);
                recv = recvNokNok.Data;
                retval = true;
            }
            else
            {
                retval = false;
            }

            return retval;
        }
        #endregion
        #region HELLO
        /// <summary>
        /// The drive does not answer HELLO, so success only means the frame was written.
        /// </summary>
        public bool Command_SayHello()
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();
            packetSend.Command = (byte)CMD.HELLO;
            bool retval = SendPacket(packetSend); // 응답이 없음
            return retval;
        }
        #endregion
        #region CURRENT_TIME
        /// <summary>
        /// Both outputs come from one reply: Data is read as milliseconds and Data2 as seconds.
        /// Both are zero on timeout.
        /// </summary>
        public bool Command_RequestCurrentTime(out TimeSpan timeOffset, out TimeSpan timeOffset_s)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();
            bool retval = false;
            packetSend.Command = (byte)CMD.CURRENT_TIME;

            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_COMM packetTime = new PACKET_V1_COMM(packetRecv);
                timeOffset = TimeSpan.FromMilliseconds(packetTime.Data);
                timeOffset_s = TimeSpan.FromSeconds(packetTime.Data2);
                retval = true;
            }
            else
            {
                timeOffset = TimeSpan.Zero;
                timeOffset_s = TimeSpan.Zero;
                retval = false;
            }

            return retval;
        }
        #endregion
        #endregion

        #region IVCPComm_LOG
        public bool Command_SetLogLevel(LOGLEVEL level)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();
            packetSend.Command = (byte)CMD.LOG_LEVEL;
            // The level enum is narrowed to ushort before being stored; the drive sends nothing
            // back, so only the write is checked.
            packetSend.Data = (ushort)level;
            // 응답 없음
            return SendPacket(packetSend);
        }
        #endregion

        #region CMD_AVAILABLE
        /// <summary>
        /// The reply's Text field is returned as is. network is set to an empty string on timeout,
        /// so the return value, not the string, tells whether the drive answered.
        /// </summary>
        public bool Command_GetNetworkType(out string network)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();

            bool retval = false;

            packetSend.Command = (byte)CMD.NETWORK_TYPE;

            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_COMM packet = new PACKET_V1_COMM(packetRecv);
                network = packet.Text;
                retval = true;
            }
            else
            {
                network = "";
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// The feature index goes in Data and the drive's answer comes back in Data2. result is 0
        /// on timeout, so callers must check the return before trusting a 0.
        /// </summary>
        public bool Command_IsFeatureAvailable(int feature, out uint result)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();

            bool retval = false;

            packetSend.Command = (byte)CMD.CMD_AVAILABLE;
            packetSend.Data = (uint)feature;

            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V1_COMM packet = new PACKET_V1_COMM(packetRecv);
                result = packet.Data2;
                retval = true;
            }
            else
            {
                retval = false;
            }

            return retval;
        }
        #endregion

        #region CMD_DRIVE_COMMAND
        /// <summary>
        /// Common path for all drive sub-commands: cmd goes in DrvCmd, and the arguments go in
        /// Data1 (16-bit) and Data2 (32-bit). It succeeds only when the reply echoes the same
        /// DrvCmd; otherwise both outputs stay 0.
        /// </summary>
        protected bool Command_DriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2)
        {
            PACKET_V1_DRVCMD packetSend = new PACKET_V1_DRVCMD();

            bool retval = false;

            packetSend.Command = (byte)CMD.DRIVE_COMMAND;
            packetSend.DrvCmd = cmd;
            packetSend.Data1 = data1;
            packetSend.Data2 = data2;
            recv1 = 0;
            recv2 = 0;

            // 응답은 500 밀리세컨드동안 기다린다.
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 500);
            if (packetRecv != null)
            {
                PACKET_V1_DRVCMD packet = new PACKET_V1_DRVCMD(packetRecv);
                // A DRIVE_COMMAND reply for a different sub-command is rejected, since the outer
                // command byte alone cannot tell sub-commands apart.
                if (packet.DrvCmd == packetSend.DrvCmd)
                {
                    recv1 = packet.Data1;
                    recv2 = packet.Data2;
                    retval = true;
                }
            }

            return retval;
        }
        #region Motor DB
        /// <summary>
        /// Reads the value at offset; the reply must echo the same offset in Data1. The uint in
        /// Data2 is cast to int, so in the default unchecked context 0xFFFFFFFF comes back as -1.
        /// </summary>
        public bool CmdEx_MotorDBReadParam(ushort offset, out int value)
        {
            value = 0;
            if (!Command_DriveCommand(DRVCMD_READ_ADDR,
                offset, 0,
                out ushort recv_offset, out uint recv_value))
                return false;
            if (recv_offset != offset) return false;

            value = (int)recv_value;

            return true;
        }
        /// <summary>
        /// The value is sent as its uint bit pattern, so -1 becomes 0xFFFFFFFF. Success needs only
        /// the offset echo; the returned value is not compared.
        /// </summary>
        public bool CmdEx_MotorDBWriteParam(ushort offset, int value)
        {
            if (!Command_DriveCommand(DRVCMD_WRITE_ADDR,
                offset, (uint)value,
                out ushort recv_offset, out uint recv_value))
                return false;
            if (recv_offset != offset)
            {
                Debug.WriteLine("CmdEx_MotorDBWriteParam {0} recv1 != offset", offset);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The save and verify commands carry no arguments; success means only that the drive
        /// echoed the sub-command.
        /// </summary>
        public bool CmdEx_MotorDBSaveDriveParam()
        {
            return Command_DriveCommand(DRVCMD_SAVE_DRV_PAR, (ushort)(0), (uint)(0), out _, out _);
        }
        public bool CmdEx_MotorDBSaveMotorParam()
        {
            return Command_DriveCommand(DRVCMD_SAVE_MTR_PAR, (ushort)(0), (uint)(0), out _, out _);
        }
        public bool CmdEx_MotorDBVerifyDriveParam()
        {
            return Command_DriveCommand(DRVCMD_VERIFY_DRV_PAR, (ushort)(0), (uint)(0), out _, out _);
        }
        public bool CmdEx_MotorDBVerifyMotorParam()
        {
            return Command_DriveCommand(DRVCMD_VERIFY_MTR_PAR, (ushort)(0), (uint)(0), out _, out _);
        }
        /// <summary>
        /// Unpacks the two reply words of DRVCMD_VERSION into bit fields. Data1 holds Day, Month
        /// and Year as 5, 4 and 7 bits from bit 0 up. Data2 holds HWVer, FWVer, ProtocolVer,
        /// ScriptVer and EquipType as 5, 8, 5, 8 and 6 bits from bit 0 up.
        /// </summary>
        public struct DRV_VER
        {
            ushort data1; // [1] Day(5) Month(4) Year(7) [5]
            uint data2; // [4] EquipType(6) ScriptVersion(8) ProtocolVer(5) FWVersion(8) HWVersion(5) [5]

            public DRV_VER(ushort val1, uint val2)
            {
                data1 = val1;
                data2 = val2;
            }
            /// <summary>
            /// Write-only setters allow the struct to be refilled; the raw words have no getters.
            /// </summary>
            public ushort Data1 { set { data1 = value; } }
            public uint Data2 { set { data2 = value; } }
            public byte Year
            {
                get
                {
                    // Shifts past the 9 bits of Day and Month, then keeps 7 bits, giving 0 to 127.
                    return (byte)((data1 >> 9) & 0x007F);
                }
            }
            public byte Month
            {
                get
                {
                    return (byte)((data1 >> 5) & 0x000F);
                }
            }
            public byte Day
            {
                get
                {
                    return (byte)((data1) & 0x001F);
                }
            }

            public byte EquipType
            {
                get
                {
                    // The top 6 bits of Data2, giving 0 to 63.
                    return (byte)((data2 >> 26) & 0x00003F);
                }
            }
            public byte ScriptVer
            {
                get
                {
                    return (byte)((data2 >> 18) & 0x0000FF);
                }
            }
            public byte ProtocolVer
            {
                get
                {
                    return (byte)((data2 >> 13) & 0x00001F);
                }
            }
            /// <summary>
            /// Example: Data2 = 0x1234 gives FWVer (0x1234 &gt;&gt; 5) &amp; 0xFF = 0x91 and HWVer
            /// 0x1234 &amp; 0x1F = 0x14.
            /// </summary>
            public byte FWVer
            {
                get
                {
                    return (byte)((data2 >> 5) & 0x000000FF);
                }
            }
            public byte HWVer
            {
                get
                {
                    return (byte)((data2) & 0x0000001F);
                }
            }
            public override string ToString()
            {
                return "";
            }
        }
        /// <summary>
        /// Packs the two reply words into DRV_VER and returns its ToString text; version is
        /// meaningful only when true is returned.
        /// </summary>
        public bool CmdEx_MotorDBGetVersion(out string version)
        {
            version = "";

            if (!Command_DriveCommand(DRVCMD_VERSION,
                (ushort)(0), (uint)(0),
                out ushort recv1, out uint recv2))
                return false;

            DRV_VER drvVoer = new DRV_VER(recv1, recv2);
            version = drvVoer.ToString();

            return true;
        }
        /// <summary>
        /// The resolution travels in Data2 with Data1 zero.
        /// </summary>
        public bool CmdEx_MotorDBEncoderResolution(uint resolution)
        {
            return Command_DriveCommand(DRVCMD_ENC_RESOLUTION, 0, resolution, out _, out _);
        }

        /// <summary>
        /// mode goes in Data2; the CALIB_VALUE_* constants are the values defined for it here.
        /// </summary>
        public bool CmdEx_MotorDBSetCalibration(uint mode)
        {
            return Command_DriveCommand(DRVCMD_SET_CALIBRATION,
                (ushort)(0), (uint)mode,
                out _, out _);
        }
        /// <summary>
        /// Sends Data2 = 1 with the save-motor-info sub-command; only the echo is checked.
        /// </summary>
        public bool CmdEx_MotorDBSaveMotorInfo()
        {
            return Command_DriveCommand(DRVCMD_SAVE_MOTOR_INFO, 0, 1, out _, out _);
        }
        #endregion

        public bool Command_Autotuning(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
        {
            recv1 = 0;
            recv2 = 0;
            recv3 = 0;
            return false;
        }
        /// <summary>
        /// Only control.Data2 is sent, and Data1 goes out as 0. On success both fields are
        /// overwritten with the drive's reply; on failure the ref value is left unchanged.
        /// </summary>
        public bool Command_AT_Control(ref AT_CONTROL_DATA control)
        {
            if (Command_DriveCommand(DRVCMD_AT_CONTROL, 0, (uint)control.Data2, out ushort data1, out uint data2))
            {
                control.Data1 = data1;
                control.Data2 = (int)data2;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Sends both fields, narrowing Data1 to ushort and Data2 to its uint bit pattern, then
        /// replaces them with the reply on success.
        /// </summary>
        public bool Command_AT_SetMotion(ref AT_MOTION_DATA MotionData)
        {
            if (Command_DriveCommand(DRVCMD_AT_SET_MOTION, (ushort)MotionData.Data1, (uint)MotionData.Data2, out ushort data1, out uint data2))
            {
                MotionData.Data1 = data1;
                MotionData.Data2 = (int)data2;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same exchange as SetMotion; Config.Data1 is passed without a cast and only Data2 is
        /// reinterpreted as uint.
        /// </summary>
        public bool Command_AT_SetConfig(ref AT_CONFIG_DATA Config)
        {
            if (Command_DriveCommand(DRVCMD_AT_SET_CONFIG, Config.Data1, (uint)Config.Data2, out ushort data1, out uint data2))
            {
                Config.Data1 = data1;
                Config.Data2 = (int)data2;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The query type goes in Data1 and the drive answers in both words. data is overwritten
        /// only on success, so a caller polling for completion must check the return before reading
        /// it.
        /// </summary>
        public bool Command_AT_IsFinished(AT_FINISH_DATA.DATATYPE type, ref AT_FINISH_DATA data)
        {
            ushort query = (ushort)type;
            if (Command_DriveCommand(DRVCMD_AT_IS_FINISHED, query, 0, out ushort recv1, out uint recv2))
            {
                data.Data1 = recv1;
                data.Data2 = (int)recv2;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Rollback and Save take no arguments; success means only that the sub-command was echoed.
        /// </summary>
        public bool Command_AT_Rollback()
        {
            return Command_DriveCommand(DRVCMD_AT_ROLLBACK, 0, 0, out _, out _);
        }
        public bool Command_AT_Save()
        {
            return Command_DriveCommand(DRVCMD_AT_SAVE, 0, 0, out _, out _);
        }
        #endregion

        #region EtherCAT
        /// <summary>
        /// Queries register support, then packet-timing support. If the first query gets no reply
        /// it returns false before sending the second. A flag whose query failed keeps its earlier
        /// value.
        /// </summary>
        public bool CheckEtherCATFeatures()
        {
            int feature = (int)E_CMD_AVAILABLE_INDEX.CMD_ECAT_REGISTER;
            if (!Command_IsFeatureAvailable(feature, out uint result))
                return false;

            isCMD_Available_EtherCATRegister = (result != 0);

            feature = (int)E_CMD_AVAILABLE_INDEX.CMD_ECAT_PACKETTIMING;
            if (!Command_IsFeatureAvailable(feature, out result))
                return false;

            isCMD_Available_PacketTiming = (result != 0);

            return true;
        }

        /// <summary>
        /// Sends prevobjindex and returns whatever object info the reply carries, without comparing
        /// indexes; on timeout objinfo is a default ECATOBJ_INFO.
        /// </summary>
        public bool Command_ECAT_ReadObjectInfo(ushort prevobjindex, out ECATOBJ_INFO objinfo)
        {
            PACKET_V1_ETHERCAT_OBJDESC packetSend = new PACKET_V1_ETHERCAT_OBJDESC();
            packetSend.Command = (byte)CMD.ECAT_OBJ_INFO;
            packetSend.Index = prevobjindex;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJDESC packetObjectInfo = new PACKET_V1_ETHERCAT_OBJDESC(packetRecv);
                objinfo = packetObjectInfo.ObjectInfo;
                retval = true;
            }
            else
            {
                objinfo = new ECATOBJ_INFO();
            }

            return retval;
        }

        /// <summary>
        /// The reply is not checked against objindex and subindex; a default ECATOBJ_DESC is
        /// returned on timeout.
        /// </summary>
        public bool Command_ECAT_ReadObjectDescription(ushort objindex, byte subindex, out ECATOBJ_DESC objdesc)
        {
            PACKET_V1_ETHERCAT_OBJDESC packetSend = new PACKET_V1_ETHERCAT_OBJDESC();
            packetSend.Command = (byte)CMD.ECAT_OBJ_DESC;
            packetSend.Index = objindex;
            packetSend.Subindex = subindex;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJDESC packetObjectInfo = new PACKET_V1_ETHERCAT_OBJDESC(packetRecv);
                objdesc = packetObjectInfo.ObjectDesc;
                retval = true;
            }
            else
            {
                objdesc = new ECATOBJ_DESC();
            }

            return retval;
        }

        /// <summary>
        /// Success needs a reply echoing index and subindex and also a non-empty value. result is
        /// set from AccessResult whenever the echo matches, so a matched reply with no value
        /// returns false but still carries a result. buffer is an empty array in every failing
        /// case.
        /// </summary>
        public bool Command_ECAT_ReadObjectBuffer(ushort index, byte subindex, out byte[] buffer, out ushort result)
        {
            PACKET_V1_ETHERCAT_OBJVALUE packetSend = new PACKET_V1_ETHERCAT_OBJVALUE();
            packetSend.Command = (byte)CMD.ECAT_OBJ_VALUE;
            packetSend.Index = index;
            packetSend.Subindex = subindex;
            buffer = new byte[0];
            result = 0;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJVALUE packetObjValue = new PACKET_V1_ETHERCAT_OBJVALUE(packetRecv);
                if (index == packetObjValue.Index && subindex == packetObjValue.Subindex)
                {
                    result = packetObjValue.AccessResult;
                    if (packetObjValue.ValueLength > 0)
                    {
                        buffer = packetObjValue.Value;
                        retval = true;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// The sent length is the smaller of length and buffer.Length: a 4-byte buffer with length
        /// 8 sends 4. A null buffer throws on buffer.Length. Success needs only the index and
        /// subindex echo; the drive's AccessResult is returned in result and is not checked here.
        /// </summary>
        public bool Command_ECAT_WriteObjectBuffer(ushort index, byte subindex, byte[] buffer, ushort length, out ushort result, uint waittime = 50)
        {
            PACKET_V1_ETHERCAT_OBJVALUE packetSend = new PACKET_V1_ETHERCAT_OBJVALUE();
            packetSend.Command = (byte)CMD.ECAT_OBJ_WRITE;
            packetSend.Index = index;
            packetSend.Subindex = subindex;
            packetSend.Value = buffer;
            packetSend.ValueLength = (buffer.Length >= length) ? length : (ushort)buffer.Length;

            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, waittime);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJVALUE packetObjValue = new PACKET_V1_ETHERCAT_OBJVALUE(packetRecv);
                if (index == packetObjValue.Index && subindex == packetObjValue.Subindex)
                {
                    result = packetObjValue.AccessResult;
                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// status supplies the object indexes to watch and receives the reply. With a null status
        /// the request goes out without indexes and the reply is discarded, but true is still
        /// returned if one arrived.
        /// </summary>
        public bool Command_ECAT_WatchObjects(ref ECATMonitorPack status)
        {
            PACKET_V1_ETHERCAT_WATCH packetSend = new PACKET_V1_ETHERCAT_WATCH();
            packetSend.Command = (byte)CMD.ECAT_WATCH;
            if (status != null) packetSend.SetObjectsIndex(status.ObjectsIndex);

            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_WATCH packetWatch = new PACKET_V1_ETHERCAT_WATCH(packetRecv);
                if (status != null)
                {
                    status.AlStatus = packetWatch.AlStatus;
                    status.ControlWord = packetWatch.ControlWord;
                    status.StatusWord = packetWatch.StatusWord;
                    status.ModeofOp = packetWatch.ModeOfOp;
                    status.ModeofDp = packetWatch.ModeOfDisp;
                    status.ErrorCode = packetWatch.ErrorCode;
                    status.DigitalInput = packetWatch.Input;
                    status.DigitalOutput = packetWatch.Output;
                    if (status.Objects.Length > 0)
                    {
                        // Objects are filled by position: entry i gets GetData(i) from the reply.
                        for (uint i = 0; i < status.Objects.Length; i++)
                            status.Objects[i].Value = packetWatch.GetData(i);
                    }
                }

                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Sends nothing and returns false with an empty buffer until CheckEtherCATFeatures has
        /// found register support. A reply counts only when it echoes both offset and length.
        /// </summary>
        public bool Command_ECAT_ReadECATRegister(ushort offset, byte length, out byte[] buffer)
        {
            if (isCMD_Available_EtherCATRegister)
            {
                PACKET_V1_ETHERCAT_REGISTER packetSend = new PACKET_V1_ETHERCAT_REGISTER();
                packetSend.Command = (byte)CMD.ECAT_REGISTER;
                packetSend.Offset = offset;
                packetSend.Length = length;
                buffer = new byte[0];
                bool retval = false;
                PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_REGISTER packetRegister = new PACKET_V1_ETHERCAT_REGISTER(packetRecv);
                    if (offset == packetRegister.Offset && length == packetRegister.Length)
                    {
                        buffer = packetRegister.Data;
                        retval = true;
                    }
                }
                return retval;
            }
            else
            {
                buffer = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Length is the byte-cast buffer length, so only its low 8 bits are sent (300 becomes 44).
        /// Success needs the offset echo and a returned Length equal to buffer.Length.
        /// </summary>
        public bool Command_ECAT_WriteECATRegister(ushort offset, byte[] buffer)
        {
            if (isCMD_Available_EtherCATRegister)
            {
                PACKET_V1_ETHERCAT_REGISTER packetSend = new PACKET_V1_ETHERCAT_REGISTER();
                packetSend.Command = (byte)CMD.ECAT_REGISTER_WRITE;
                packetSend.Offset = offset;
                packetSend.Length = (byte)buffer.Length;
                packetSend.Data = buffer;
                bool retval = false;
                PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_REGISTER packetRegister = new PACKET_V1_ETHERCAT_REGISTER(packetRecv);
                    if (offset == packetRegister.Offset && buffer.Length == packetRegister.Length)
                    {
                        retval = true;
                    }
                }
                return retval;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// data is cleared first, so it is empty whenever false is returned, including when packet
        /// timing is unsupported. On a reply, entries 0 to TimingIndicator.MAX - 1 are passed to
        /// SetData in order.
        /// </summary>
        public bool Command_ECAT_GetPacketTiming(ref ECATPacketTimingData data)
        {
            data.Clear();
            if (isCMD_Available_PacketTiming)
            {
                PACKET_V1_ETHERCAT_PACKET_TIMING packetSend = new PACKET_V1_ETHERCAT_PACKET_TIMING();
                packetSend.Command = (byte)CMD.ECAT_PACKETTIMING;
                bool retval = false;
                PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_PACKET_TIMING packet = new PACKET_V1_ETHERCAT_PACKET_TIMING(packetRecv);
                    for (uint i = 0; i < (byte)TimingIndicator.MAX; i++)
                        data.SetData(packet.GetData(i));
                    retval = true;
                }
                return retval;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region IVCPCOMM_HISTORY
        /// <summary>
        /// Category 0 reads the error history and 1 the warning history; any other value returns
        /// false without sending. item is written only on success. Warnings have no type, time or
        /// data, so those fields are set to zero and an empty array.
        /// </summary>
        public bool Command_GetErrorCodeHistory(byte category, byte index, ref HISTORY_ITEM item)
        {
            bool retval = false;
            if (category == 0) // error
            {
                retval = Command_GetErrorCodeHistory(ref index,
                    out byte type, out ushort code, out TimeSpan lifetime, out TimeSpan currtime, out uint[] data);
                if (retval)
                {
                    item.Category = category;
                    item.Index = index;
                    item.Code = code;
                    item.CodeType = type;
                    item.CurrTime = currtime;
                    item.LifeTime = lifetime;
                    item.Data = data;
                }
            }
            else if (category == 1) // warning
            {
                retval = Command_GetWarningCodeHistory(ref index, out ushort code);
                if (retval)
                {
                    item.Category = category;
                    item.Index = index;
                    item.Code = code;
                    item.CodeType = 0;
                    item.CurrTime = TimeSpan.Zero;
                    item.LifeTime = TimeSpan.Zero;
                    item.Data = new uint[0];
                }
            }

            return retval;
        }
        /// <summary>
        /// The reply must echo the requested index; otherwise every output stays zero or empty and
        /// false is returned.
        /// </summary>
        protected bool Command_GetErrorCodeHistory(ref byte index, out byte type, out ushort code, out TimeSpan lifetime, out TimeSpan currtime, out uint[] data)
        {
            PACKET_V1_HISTORY packetSend = new PACKET_V1_HISTORY();
            packetSend.Command = (byte)CMD.ERROR_HISTORY;
            packetSend.Index = index;
            bool retval = false;

            type = 0;
            code = 0;
            lifetime = TimeSpan.Zero;
            currtime = TimeSpan.Zero;
            data = new uint[0];

            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_HISTORY packetError = new PACKET_V1_HISTORY(packetRecv);
                if (packetError.Index == packetSend.Index)
                {
                    index = packetError.Index;
                    type = packetError.CodeType;
                    code = packetError.Code;
                    lifetime = packetError.Lifetime;
                    currtime = packetError.CurrTime;
                    data = packetError.HistoryData;
                    retval = true;
                }
            }
            return retval;
        }
        /// <summary>
        /// Warning replies carry only a code; the same index echo rule applies as for the error
        /// history.
        /// </summary>
        protected bool Command_GetWarningCodeHistory(ref byte index, out ushort code)
        {
            PACKET_V1_HISTORY packetSend = new PACKET_V1_HISTORY();
            packetSend.Command = (byte)CMD.WARNING_HISTORY;
            packetSend.Index = index;
            bool retval = false;
            code = 0;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_HISTORY packetError = new PACKET_V1_HISTORY(packetRecv);
                if (packetError.Index == packetSend.Index)
                {
                    index = packetError.Index;
                    code = packetError.Code;
                    retval = true;
                }
            }

            return retval;
        }

        public bool Command_ClearErrorCodeHistory(byte category)
        {
            // Writes 49 to the CLEAR_ERROR_HISTORY standard object and succeeds only when the
            // write succeeds and the result is 0. On the unacknowledged write path result is
            // always RESULT_OK, so success there means only that the frame was sent.
            return (Command_WriteObject((ushort)E_STANDARD_OBJECT.CLEAR_ERROR_HISTORY, 49, out byte result) && result == 0);
        }
        #endregion
        #region IVCPCOMM_LOGLVDS
        /// <summary>
        /// True when at least one completed message is waiting; a held partial message does not
        /// count.
        /// </summary>
        public bool LogPacketsAvailable { get { return (m_queRawLogPackets.Count > 0); } }
        /// <summary>
        /// Reassembles log messages split over packets. A packet with Continue set is held. The
        /// next packet with the same No gets the held text prefixed to its own; a packet with a
        /// different No first flushes the held one as is. Example: No 7 "ab" (Continue) then No 7
        /// "cd" (final) enqueues one packet reading "abcd". Packets that are null or not Exist are
        /// ignored.
        /// </summary>
        public void PutInRawLogPacketQueue(PACKET_V1_LOG packet)
        {
            if (packet != null && packet.Exist)
            {
                lock (objLogLock)
                {
                    if (prev_partial_logpacket != null)
                    {
                        if (prev_partial_logpacket.No == packet.No)
                        {
                            // 메세지 순서 바꿈, prev + current
                            packet.Message = prev_partial_logpacket.Message + packet.Message;
                        }
                        else
                        {
                            // A different number means the earlier message will not be continued,
                            // so it is queued incomplete rather than dropped.
                            m_queRawLogPackets.Enqueue(prev_partial_logpacket);
                            prev_partial_logpacket = null;
                        }
                    }

                    // A continued packet becomes the new held part, carrying any text merged
                    // above, so chains of three or more parts join in order.
                    if (!packet.Continue)
                    {
                        m_queRawLogPackets.Enqueue(packet);
                        prev_partial_logpacket = null;
                    }
                    else
                    {
                        prev_partial_logpacket = packet;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the oldest completed message, or null when none is waiting.
        /// </summary>
        public LOGMSG_PACKET PopRawLogPacketQueue()
        {
            LOGMSG_PACKET retval = null;
            lock (objLogLock)
            {
                if (m_queRawLogPackets.Count > 0)
                {
                    retval = m_queRawLogPackets.Peek();
                    m_queRawLogPackets.Dequeue();
                }
            }
            return retval;
        }
        #endregion
        #region IVCPCOMM_LOG
        public void ReadAllPackets()
        {
            // Reads whatever frames are pending, which feeds log packets into the queue read by
            // PopRawLogPacketQueue.
            WaitPackets();
        }
        #endregion

        #region IVCPComm_MEMORY
        /// <summary>
        /// Fixed at 32 for this protocol; it is not queried from the drive.
        /// </summary>
        public byte MemoryBlockSize { get { return 32; } }
        /// <summary>
        /// index is sent in the Location field. The reply's fields fill the ref outputs, which are
        /// left unchanged on timeout. The wait is up to 1000 ms.
        /// </summary>
        public bool Command_Get_Memory_Info(byte index,
                    ref byte location, ref uint address, ref uint length,
                    ref byte maptype, ref string name)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();
            packetSend.Command = (byte)CMD.MEMORY_MAPINFO;
            packetSend.Location = index;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 1000);
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packetMemory = new PACKET_V1_MEMORY(packetRecv);
                location = packetMemory.Location;
                address = packetMemory.Address;
                length = packetMemory.DataLength;
                maptype = packetMemory.MapType;
                name = packetMemory.MapName;
                retval = true;
            }
            return retval;
        }
        /// <summary>
        /// block is filled from the reply's own Address and DataLength, which are not compared with
        /// the request; block is unchanged on timeout.
        /// </summary>
        public bool Command_Memory_Read(byte location, uint address, uint len,
            ref MEMORY_DATA_BLOCK block)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();
            packetSend.Command = (byte)CMD.MEMORY_READ;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 1000);
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packetMemory = new PACKET_V1_MEMORY(packetRecv);
                block.Address = packetMemory.Address;
                block.Length = packetMemory.DataLength;
                block.data = packetMemory.GetBuffer();
                retval = true;
            }
            return retval;
        }
        /// <summary>
        /// The flag is sent as BitConverter.GetBytes(bool), a single byte of 1 or 0. It waits up to
        /// 100000 ms (100 s), and any reply with the matching command counts as success.
        /// </summary>
        public bool Command_Memory_WriteEnable(byte location, uint address, uint len, bool bEnable)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();
            packetSend.Command = (byte)CMD.MEMORY_WRITE_ENABLE;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(BitConverter.GetBytes(bEnable));
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 100000);
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packetMemory = new PACKET_V1_MEMORY(packetRecv);
                retval = true;
            }
            return retval;
        }
        /// <summary>
        /// Uses the same 100-second wait as write enable; a reply with the matching command counts
        /// as success.
        /// </summary>
        public bool Command_Memory_Erase_Start(byte location, uint address, uint len)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();
            packetSend.Command = (byte)CMD.MEMORY_ERASE;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend, 100000);
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packetMemory = new PACKET_V1_MEMORY(packetRecv);
                retval = true;
            }
            return retval;
        }
        public bool Command_Memory_Erase_Wait(byte location, out bool bDone)
        {
            bDone = true;
            return true;
        }
        /// <summary>
        /// block.data is placed in the packet by PutBuffer and the default 50 ms wait applies;
        /// success means only that a reply with the matching command arrived.
        /// </summary>
        public bool Command_Memory_Write(byte location, uint address, uint len,
            MEMORY_DATA_BLOCK block)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();
            packetSend.Command = (byte)CMD.MEMORY_WRITE;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(block.data);
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packetMemory = new PACKET_V1_MEMORY(packetRecv);
                retval = true;
            }
            return retval;
        }
        #endregion

        #region IVCPComm_OBJECT
        public bool Command_MotorDBROM_Init(out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;

            return false;
        }
        public bool Command_MotorDBROM_Is_Ready(out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;

            return false;
        }
        public bool Command_MotorDBROM_WriteItem(ushort index,
            out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;

            return false;
        }
        public bool Command_MotorDBROM_WriteDone(out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;

            return false;
        }
        public bool Command_MotorDBROM_ReadItem(ushort index,
            out MOTORDBROM_ACCESS result,
            out ushort address, out uint value)
        {
            result = MOTORDBROM_ACCESS.ERROR;
            address = 0;
            value = 0;

            return false;
        }
        /// <summary>
        /// The reply must echo objID; otherwise, as on timeout, objinfo is a default MOBJINFO.
        /// </summary>
        public bool Command_ReadMotionObject_Info(ushort objID, out MOBJINFO objinfo)
        {
            PACKET_V1_OBJINFO packetSend = new PACKET_V1_OBJINFO();
            packetSend.Command = (byte)CMD.OBJECT_INFO;
            packetSend.ID = objID;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_OBJINFO packetObject = new PACKET_V1_OBJINFO(packetRecv);
                if (objID == packetObject.ID)
                {
                    objinfo = packetObject.ObjectInfo;
                    retval = true;
                }
                else
                {
                    objinfo = new MOBJINFO();
                }
            }
            else
            {
                objinfo = new MOBJINFO();
            }

            return retval;
        }
        /// <summary>
        /// value is written only when the reply echoes objID, so it keeps the caller's value on
        /// failure.
        /// </summary>
        public bool Command_ReadObject(ushort objID, ref int value)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();
            packetSend.Command = (byte)CMD.OBJECT_READ;
            packetSend.ID = objID;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_OBJECT packetObject = new PACKET_V1_OBJECT(packetRecv);
                if (objID == packetObject.ID)
                {
                    value = packetObject.Value;
                    retval = true;
                }
            }
            return retval;
        }
        /// <summary>
        /// Until CheckFeatures reports OBJECT_WRITE2, writes go out unacknowledged: result is
        /// always RESULT_OK and the return only says the frame was sent. After that the
        /// acknowledged write is used and result carries the drive's code.
        /// </summary>
        public bool Command_WriteObject(ushort objID, int value, out byte result)
        {
            if (isCMD_Available_WriteObject2 == false)
            {
                PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();
                packetSend.Command = (byte)CMD.OBJECT_WRITE;
                packetSend.ID = objID;
                packetSend.Value = value;
                result = (byte)OBJWRITE_RESULT.RESULT_OK;
                return SendPacket(packetSend);
            }
            else
            {
                return Command_WriteObject2(objID, value, out result);
            }
        }

        /// <summary>
        /// result starts as RESULT_OK, so on timeout or an ID mismatch it still reads OK while
        /// false is returned; only the return value shows the failure. A matched reply returns true
        /// only for RESULT_OK.
        /// </summary>
        private bool Command_WriteObject2(ushort objID, int value, out byte result)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();
            packetSend.Command = (byte)CMD.OBJECT_WRITE2;
            packetSend.ID = objID;
            packetSend.Value = value;
            bool retval = false;
            PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
            result = (byte)OBJWRITE_RESULT.RESULT_OK;

            if (packetRecv != null)
            {
                PACKET_V1_OBJECT packetObject = new PACKET_V1_OBJECT(packetRecv);
                if (objID == packetObject.ID)
                {
                    result = packetObject.Result;
                    retval = (result == (byte)OBJWRITE_RESULT.RESULT_OK);
                }
            }

            return retval;
        }

        /// <summary>
        /// Sent without waiting; the return only reflects whether the frame was written.
        /// </summary>
        public bool Command_ResetObject(ushort objID)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();
            packetSend.Command = (byte)CMD.OBJECT_RESET;
            packetSend.ID = objID;
            return SendPacket(packetSend);
        }
        /// <summary>
        /// Maps an OBJWRITE_RESULT code to its resource text; RESULT_OK and unlisted codes yield an
        /// empty string.
        /// </summary>
        public string GetObjectWriteErrorMessage(byte result)
        {
            string retval = "";
            switch (result)
            {
                case (byte)OBJWRITE_RESULT.RESULT_OBJ_NOT_EXIST:
                    retval = Resources.MESSAGE_OBJWRITE_OBJ_NOT_EXIST;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_OBJ_NOT_EDITABLE:
                    retval = Resources.MESSAGE_OBJWRITE_OBJ_NOT_EDITABLE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_OBJVALUE_OUT_OF_RANGE:
                    retval = Resources.MESSAGE_OBJWRITE_OBJVALUE_OUT_OF_RANGE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_UNKNOWN_CMDVALUE:
                    retval = Resources.MESSAGE_OBJWRITE_UNKNOWN_CMDVALUE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_INCORRECT_OPMODE:
                    retval = Resources.MESSAGE_OBJWRITE_INCORRECT_OPMODE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_ERR_CHANGE_OPMODE:
                    retval = Resources.MESSAGE_OBJWRITE_ERR_CHANGE_OPMODE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_ALARM_ON:
                    retval = Resources.MESSAGE_OBJWRITE_ALARM_ON;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_TORQUE_DISABLE:
                    retval = Resources.MESSAGE_OBJWRITE_TORQUE_DISABLE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_OVERRIDE_FAIL:
                    retval = Resources.MESSAGE_OBJWRITE_OVERRIDE_FAIL;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_RUN_FAIL:
                    retval = Resources.MESSAGE_OBJWRITE_RUN_FAIL;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_POSITIONVALUE:
                    retval = Resources.MESSAGE_OBJWRITE_WRONG_POSITIONVALUE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_SPEEDVALUE:
                    retval = Resources.MESSAGE_OBJWRITE_WRONG_SPEEDVALUE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_PARAMS:
                    retval = Resources.MESSAGE_OBJWRITE_WRONG_PARAMS;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_ALREADY_EXECUTED:
                    retval = Resources.MESSAGE_OBJWRITE_ALREADY_EXECUTED;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_MOTION_QUEUE:
                    retval = Resources.MESSAGE_OBJWRITE_MOTION_QUEUE;
                    break;
                case (byte)OBJWRITE_RESULT.RESULT_DRVCOMM_FAILED:
                    retval = Resources.MESSAGE_OBJWRITE_DRVCOMM_FAILED;
                    break;
            }
            return retval;
        }
        /// <summary>
        /// Returns false without sending when watchobjs is null. The IDs from BufferID go out in
        /// one packet, and the values from the reply are handed back to UpdateBufferValue.
        /// </summary>
        public bool Command_WatchObjects(ref WatchObjectPack watchobjs)
        {
            bool retval = false;
            if (watchobjs != null)
            {
                PACKET_V1_WATCH packetSend = new PACKET_V1_WATCH();
                packetSend.Command = (byte)CMD.WATCH;
                packetSend.WriteObjectIDBuffer(watchobjs.BufferID);
                PACKET_V1_BASE packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_WATCH packetWatch = new PACKET_V1_WATCH(packetRecv);
                    watchobjs.UpdateBufferValue(packetWatch.GetValues());
                    retval = true;
                }
            }
            return retval;
        }
        #endregion

        /// <summary>
        /// Result codes carried in the Result byte of an OBJECT_WRITE2 reply;
        /// GetObjectWriteErrorMessage maps each nonzero one to a message.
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
    }
}
