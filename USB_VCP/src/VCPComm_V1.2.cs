#define OPERATOR_VERSION
using System;
using System.Collections.Generic;
using System.ComponentModel;

using NLog;

namespace USB_VCP
{
    public class VCPComm_V1 : VCPComm, IVCPComm, IVCPComm_COMM, IVCPComm_LOG, IVCPComm_MEMORY, IVCPComm_OBJECT, IVCPComm_HISTORY, IVCPComm_DRVCMD, IVCPComm_EtherCAT, IVCPComm_DRVCMD_AUTOTUNING
    {
        #region Interface : VCP_Comm

        public struct DRV_VER
        {
            ushort data1;
            uint data2;
            public DRV_VER(ushort val1, uint val2)
            {
                this.data1 = val1;
                this.data2 = val2;
            }

            public ushort Data1
            {
                set { data1 = value; }
            }
            public uint Data2
            {
                set { data2 = value; }
            }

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
                get { return (byte)((data1 >> 0) & 0x1F); }
            }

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
                get { return (byte)((data2 >> 0) & 0x1F); }
            }

            public override string ToString()
            {
                string verinfo;

                verinfo = "";
                return verinfo;
            }
        }

        
        PACKET_V1_BASE m_latestSendPacket;

        uint m_nPacketCountRequested;

        protected object m_objCommLock = new object();
        DateTime m_latestSendTime = DateTime.Now;

        public event EventHandler CommDisconnected;

        bool _SendPacket(PACKET_V1_BASE packetSend)
        {
            m_latestSendTime = DateTime.Now;
            return SendAPacket(packetSend.FrameBuffer, packetSend.FrameSize);
        }

        int _WaitPacket(byte resp_cmd, out PACKET_V1_BASE packetRecv, uint waittime)
        {
            DateTime timeout = DateTime.Now.AddMilliseconds(waittime);
            int nNotExpectPacket = 0;
            int nErrorCode;
            string sLog;
            string sLogEx = "";

            packetRecv = null;

            if (resp_cmd != 0)
                ++m_nPacketCountRequested;

            do
            {
                PACKET_V1_BASE packet = new PACKET_V1_BASE();
                nErrorCode = RecvAPacket(packet.FrameBuffer, waittime);
                if (nErrorCode > 0)
                {
                    packet.FrameSize = (byte)nErrorCode;
                    if (packet.Version != 1)
                    {
                        sLog = string.Format("RECV({0}) {1}", PacketCountRecved, packet.ToShortString());
                        if (m_latestSendPacket != null)
                            sLog += string.Format(" SEND({0}) [{2}] {1}", PacketCountSent, m_latestSendPacket.ToShortString(), m_latestSendTime.ToString("HH:mm:ss.fff"));
                        sLog += string.Format(" >> Wrong version. (expect {0}, received {1})", (byte)1, packet.Version);
                        m_Logger.Warn(sLog);
                        continue;
                    }
                    else if (packet.FrameSize != 64)
                    {
                        sLog = string.Format("RECV({0}) {1}", PacketCountRecved, packet.ToShortString());
                        if (m_latestSendPacket != null)
                            sLog += string.Format(" SEND({0}) [{2}] {1}", PacketCountSent, m_latestSendPacket.ToShortString(), m_latestSendTime.ToString("HH:mm:ss.fff"));
                        sLog += string.Format(" >> wrong size. (expect {0}, received {1})", (byte)64, (byte)packet.FrameSize);
                        m_Logger.Warn(sLog);
                        continue;
                    }

                    byte recvcmd = packet.Command;
                    if (recvcmd == resp_cmd)
                    {
                        packetRecv = packet;
                        return nErrorCode;
                    }
                    else
                    {
                        ++nNotExpectPacket;
                        if (recvcmd == 64)
                        { // Log Message
                            PACKET_V1_LOG logpacket = new PACKET_V1_LOG(packet);
                            PutInRawLogPacketQueue(logpacket);
                        }
                        else
                        {
                            if (sLogEx.Length > 0)
                                sLogEx += Environment.NewLine;
                            sLogEx += string.Format("RECV({0}) {1}", PacketCountRecved, packet.ToShortString());
                            if (m_latestSendPacket != null)
                                sLogEx += string.Format(" SEND({0}) [{2}] {1}", PacketCountSent, m_latestSendPacket.ToShortString(), m_latestSendTime.ToString("HH:mm:ss.fff"));
                            sLogEx += string.Format(" >> NOT EXPECTED PACKET (expect {0:X2}, received {1:X2})", resp_cmd, recvcmd);
                        }

                        if (nNotExpectPacket < 20)
                            timeout = DateTime.Now.AddMilliseconds(waittime);

                        continue;
                    }
                }
                else if (nErrorCode == -5) // disconnectd COM Port
                    return nErrorCode;
                else if (nErrorCode < 0)
                {
                    sLog = string.Format("RECV() >> Recv Error {0}", nErrorCode);
                    switch (nErrorCode)
                    {
                        case -1:
                            sLog += " - Gabage received"; break;
                        case -2:
                            sLog += " - Receive Timeout: Length"; break;
                        case -3:
                            sLog += " - Incorrect or not supported Length"; break;
                        case -4:
                            sLog += " - Receive Timeout: Frame Data"; break;
                    }
                    if (m_latestSendPacket != null)
                        m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
                    m_Logger.Warn(sLog);
                }
                else if (resp_cmd != 0)
                {
                    if (nErrorCode == 0)
                    {
                        sLog = string.Format("RECV() >> Recv Error {0} - Receive Timeout (Cmd {1})", nErrorCode, resp_cmd);
                        if (m_latestSendPacket != null)
                            m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
                        m_Logger.Warn(sLog);
                    }
                }
            } while (waittime != 0 && timeout > DateTime.Now);
            
            if (resp_cmd != 0)
            {
                if (sLogEx.Length > 0)
                    m_Logger.Warn(sLogEx);
                sLog = "RECV() >> Recv Time-out";
                if (m_latestSendPacket != null)
                    sLog += string.Format(" SEND({0}) [{2}] {1}", PacketCountSent, m_latestSendPacket.ToShortString(), m_latestSendTime.ToString("HH:mm:ss.fff"));
                m_Logger.Warn(sLog);
            }

            return nErrorCode;
        }

        public PACKET_V1_BASE SendAndWaitPacket(PACKET_V1_BASE packetSend, uint waittime = 50)
        {
            PACKET_V1_BASE packetRecv = null;
            int nErrorCode = 0;
            lock (m_objCommLock)
            {
                bool isConnected = IsConnected;
                if(isConnected)
                {
                    m_latestSendPacket = packetSend;
                    bool bResult = _SendPacket(packetSend);
                    if (bResult)
                    {
                        DateTime dtDeadline = DateTime.Now.AddMilliseconds(waittime);
                        do
                        {
                            nErrorCode = _WaitPacket(packetSend.Command, out packetRecv, waittime);
                            if (nErrorCode >= 0)
                                break;
                        } while (nErrorCode > -5 && dtDeadline > DateTime.Now);      // repeat until normal return, comport disconnected or wait time elapsed
                    }
                    else
                        nErrorCode = -5;
                    m_latestSendPacket = null;
                    
                    if (nErrorCode == -5)
                        if (CommDisconnected != null)
                            CommDisconnected(this, null);
                }
            }

            return packetRecv;
        }

        public bool SendPacket(PACKET_V1_BASE packetSend)
        {
            bool bResult = false;
            lock (m_objCommLock)
            {
                bool isConnected = IsConnected;
                if (isConnected)
                {
                    bResult = _SendPacket(packetSend);
                    if(bResult == false)
                        if (CommDisconnected != null)
                            CommDisconnected(this, null);
                }
            }

            return bResult;
        }

        public void WaitPackets()
        {
            int nErrorCode = 0;
            lock (m_objCommLock)
            {
                bool isConnected = IsConnected;
                if(isConnected)
                {
                    PACKET_V1_BASE packet = null;
                    do
                    {
                        nErrorCode = _WaitPacket(0, out packet, 0);
                    } while (nErrorCode > 0);
                    if (nErrorCode == -5)
                        if (CommDisconnected != null)
                            CommDisconnected(this, null);
                }
            }
        }
        public bool CheckFeatures()
        {
            isCMD_Available_WriteObject2 = false;

            int nFeature = 20;
            uint resultvalue;
            if (!Command_IsFeatureAvailable(nFeature, out resultvalue))
                return false;
            isCMD_Available_WriteObject2 = resultvalue != 0;
            
            return true;
        }


#if OPERATOR_VERSION
        public ModelDescCompare GetModelComparator()
        {
            return null;
        }
#endif
        #endregion

        #region Interface : IVCPComm_Comm		    
        public bool Verify_Communication()
        {
            int successcount = 0;

            Random rand = new Random();
            uint random, recv;

            DateTime dtTimeout = DateTime.Now.AddSeconds(2);

            random = (uint)rand.Next(int.MaxValue);

            recv = 0;
            for (int i = 0; i < 5; i++)
                if (Command_NokNok(random, ref recv))
                    ++successcount;

            if (successcount < 3)
                return false;

            while (dtTimeout > DateTime.Now)
            {
                random = (uint)rand.Next(int.MaxValue);
                recv = 0;
                if (Command_NokNok(random, ref recv))
                    if (random +1 == recv)
                        if (++successcount >= 10)
                            break;
            }

            return successcount >= 10;
        }

        public bool Command_NokNok(uint key, ref uint recv)
        {
            PACKET_V1_COMM packetSend = new PACKET_V1_COMM();

            bool bRet = false;

            packetSend.Command = 1;
            packetSend.Data = key;

            PACKET_V1_BASE packet;
            packet = SendAndWaitPacket(packetSend);
            if (packet != null)
            {
                PACKET_V1_COMM packetRecv = new PACKET_V1_COMM(packet);
                recv = packetRecv.Data;
                bRet = true;
            }

            return bRet;
        }

        public bool Command_SayHello()
        {
            PACKET_V1_COMM packet = new PACKET_V1_COMM();
            packet.Command = 2;
            return SendPacket(packet);
        }

        public bool Command_RequestCurrentTime(out TimeSpan timeOffset, out TimeSpan timeOffset_s)
        {
            PACKET_V1_COMM packet = new PACKET_V1_COMM();

            bool bRet = false;

            packet.Command = 3;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packet);
            if (packetRecv != null)
            {
                PACKET_V1_COMM data = new PACKET_V1_COMM(packetRecv);

                timeOffset = TimeSpan.FromMilliseconds(data.Data);
                timeOffset_s = TimeSpan.FromSeconds(data.Data2);

                bRet = true;
            }
            else
            {
                timeOffset = TimeSpan.Zero;
                timeOffset_s = TimeSpan.Zero;
            }

            return bRet;
        }

        public bool Command_SetLogLevel(LOGLEVEL level)
        {
            PACKET_V1_COMM packet = new PACKET_V1_COMM();

            packet.Command = 4;
            packet.Data = (ushort)level;

            return SendPacket(packet);
        }

        public bool Command_GetNetworkType(out string network)
        {
            PACKET_V1_COMM packet = new PACKET_V1_COMM();

            bool bRet = false;

            packet.Command = 5;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packet);
            network = "";
            if (packetRecv != null)
            {
                PACKET_V1_COMM data = new PACKET_V1_COMM(packetRecv);
                network = data.Text;
                bRet = true;
            }

            return bRet;
        }

        public bool Command_IsFeatureAvailable(int feature, out uint result)
        {
            PACKET_V1_COMM packet = new PACKET_V1_COMM();

            bool bRet = false;

            packet.Command = 6;
            packet.Data = (uint)feature;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packet);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V1_COMM data = new PACKET_V1_COMM(packetRecv);
                result = data.Data2;
                bRet = true;
            }

            return bRet;
        }
        #endregion

        #region Interface : IVCPComm_DRVCMD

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
        public const int CALIB_VALUE_EXIT = 0;
        public const int CALIB_VALUE_ENTER = 1;     
        public const int CALIB_VALUE_START = 3;

        private  const int DRVCMD_AT_CONTROL = 48;
        private  const int DRVCMD_AT_SET_MOTION = 49;
        private  const int DRVCMD_AT_SET_CONFIG = 50;
        private  const int DRVCMD_AT_IS_FINISHED = 51;
        private  const int DRVCMD_AT_ROLLBACK = 52;
        private  const int DRVCMD_AT_SAVE = 53;

        protected const int DRVCMD_SAVE_MOTOR_INFO = 42;

        protected bool Command_DriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2)
        {           
            PACKET_V1_DRVCMD packetSend = new PACKET_V1_DRVCMD();

            packetSend.Command = 80;
            packetSend.DrvCmd = cmd;
            packetSend.Data1 = data1;
            packetSend.Data2 = data2;

            bool bRet = false;
            recv1 = 0;
            recv2 = 0;

            PACKET_V1_BASE packet;
            packet = SendAndWaitPacket(packetSend, 500);
            if (packet != null)
            {
                PACKET_V1_DRVCMD packetRecv = new PACKET_V1_DRVCMD(packet);
                if (packetRecv.DrvCmd == packetSend.DrvCmd)
                {
                    recv1 = packetRecv.Data1;
                    recv2 = packetRecv.Data2;
                    bRet = true;
                }
            }

            return bRet;
        }

        public bool CmdEx_MotorDBReadParam(ushort offset, out int value)
        {
            value = 0;

            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_READ_ADDR, offset, 0, out result, out recv))
                return false;

            if(result != offset)
                return false;

            value = (int)recv;

            return true;
        }

        public bool CmdEx_MotorDBWriteParam(ushort offset, int value)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_WRITE_ADDR, offset, (uint)value, out result, out recv))
                return false;

            if (result != offset)
                return false;

            return true;
        }
        public bool CmdEx_MotorDBSaveDriveParam()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_SAVE_DRV_PAR, 0, 0, out result, out recv))
                return false;

            return true;
        }
        public bool CmdEx_MotorDBSaveMotorParam()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_SAVE_MTR_PAR, 0, 0, out result, out recv))
                return false;

            return true;
        }
        public bool CmdEx_MotorDBVerifyDriveParam()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_VERIFY_DRV_PAR, 0, 0, out result, out recv))
                return false;

            return true;
        }
        public bool CmdEx_MotorDBVerifyMotorParam()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_VERIFY_MTR_PAR, 0, 0, out result, out recv))
                return false;

            return true;
        }

        public bool CmdEx_MotorDBGetVersion(out string version)
        {
            version = "";

            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_VERSION, 0, 0, out result, out recv))
                return false;

            DRV_VER ver = new DRV_VER(result, recv);
            version = ver.ToString();

            return true;
        }

        public bool CmdEx_MotorDBEncoderResolution(uint resolution)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_ENC_RESOLUTION, 0, resolution, out result, out recv))
                return false;

            return true;
        }

        public bool CmdEx_MotorDBSetCalibration(uint mode)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_SET_CALIBRATION, 0, mode, out result, out recv))
                return false;

            return true;
        }

        public bool CmdEx_MotorDBSaveMotorInfo()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand(DRVCMD_SAVE_MOTOR_INFO, 0, 0x01, out result, out recv))
                return false;

            return true;
        }

        public bool Command_Autotuning(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
        {
            recv1 = 0;
            recv2 = 0;
            recv3 = 0;

            return false;
        }
        public bool Command_AT_Control(ref AT_CONTROL_DATA control)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_CONTROL, 0, (uint)control.Data2, out result, out recv))
                return false;

            control.Data1 = result;
            control.Data2 = (int)recv;

            return true;
        }
        public bool Command_AT_SetMotion(ref AT_MOTION_DATA MotionData)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_SET_MOTION, MotionData.Data1, (uint)MotionData.Data2, out result, out recv))
                return false;

            MotionData.Data1 = result;
            MotionData.Data2 = (int)recv;

            return true;
        }
        public bool Command_AT_SetConfig(ref AT_CONFIG_DATA Config)
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_SET_CONFIG, Config.Data1, (uint)Config.Data2, out result, out recv))
                return false;

            Config.Data1 = result;
            Config.Data2 = (int)recv;

            return true;
        }
        public bool Command_AT_IsFinished(AT_FINISH_DATA.DATATYPE type, ref AT_FINISH_DATA data)
        {
            ushort cmdtype = (ushort)type;
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_IS_FINISHED, cmdtype, 0, out result, out recv))
                return false;

            data.Data1 = result;
            data.Data2 = (int)recv;

            return true;
        }
        public bool Command_AT_Rollback()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_ROLLBACK, 0, 0, out result, out recv))
                return false;

            return true;
        }
        public bool Command_AT_Save()
        {
            ushort result;
            uint recv;
            if (!Command_DriveCommand((byte)DRVCMD_AT_SAVE, 0, 0, out result, out recv))
                return false;

            return true;
        }
        #endregion

        #region Interface : IVCPComm_EtherCAT
        public bool isCMD_Available_EtherCATRegister { get; private set; }

        public bool isCMD_Available_PacketTiming { get; private set; }

        public bool CheckEtherCATFeatures()
        {
            int nFeature = 151;
            uint resultvalue;
            if (!Command_IsFeatureAvailable(nFeature, out resultvalue))
                return false;
            isCMD_Available_EtherCATRegister = resultvalue != 0;

            nFeature = 153;
            if (!Command_IsFeatureAvailable(nFeature, out resultvalue))
                return false;
            isCMD_Available_PacketTiming = resultvalue != 0;

            return true;
        }

        public bool Command_ECAT_ReadObjectInfo(ushort prevobjindex, out ECATOBJ_INFO objinfo)
        {
            PACKET_V1_ETHERCAT_OBJDESC packetSend = new PACKET_V1_ETHERCAT_OBJDESC();

            packetSend.Command = 145;
            packetSend.Index = prevobjindex;

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJDESC packet = new PACKET_V1_ETHERCAT_OBJDESC(packetRecv);

                objinfo = packet.ObjectInfo;
                bRet = true;
            }
            else
                objinfo = new ECATOBJ_INFO();

            return bRet;
        }
        public bool Command_ECAT_ReadObjectDescription(ushort objindex, byte subindex, out ECATOBJ_DESC objdesc)
        {
            PACKET_V1_ETHERCAT_OBJDESC packetSend = new PACKET_V1_ETHERCAT_OBJDESC();

            packetSend.Command = 146;
            packetSend.Index = objindex;
            packetSend.Subindex = subindex;

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJDESC packet = new PACKET_V1_ETHERCAT_OBJDESC(packetRecv);

                objdesc = packet.ObjectDesc;
                bRet = true;
            }
            else
                objdesc = new ECATOBJ_DESC();

            return bRet;
        }

        public bool Command_ECAT_ReadObjectBuffer(ushort index, byte subindex, out byte[] buffer, out ushort result)
        {
            PACKET_V1_ETHERCAT_OBJVALUE packetSend = new PACKET_V1_ETHERCAT_OBJVALUE();

            packetSend.Command = 148;
            packetSend.Index = index;
            packetSend.Subindex = subindex;

            buffer = new byte[0];
            result = 0;
            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJVALUE packet = new PACKET_V1_ETHERCAT_OBJVALUE(packetRecv);
                if (index == packet.Index && subindex == packet.Subindex)
                {
                    result = packet.AccessResult;
                    if (packet.ValueLength > 0)
                    {
                        buffer = packet.Value;
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        public bool Command_ECAT_WriteObjectBuffer(ushort index, byte subindex, byte[] buffer, ushort length, out ushort result, UInt32 waittime = 50)
        {
            PACKET_V1_ETHERCAT_OBJVALUE packetSend = new PACKET_V1_ETHERCAT_OBJVALUE();

            packetSend.Command = 149;
            packetSend.Index = index;
            packetSend.Subindex = subindex;
            packetSend.Value = buffer;
            packetSend.ValueLength = buffer.Length >= length ? length : (ushort)buffer.Length;                // Set byte from recv buffer

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend, waittime);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_OBJVALUE packet = new PACKET_V1_ETHERCAT_OBJVALUE(packetRecv);
                if (index == packet.Index && subindex == packet.Subindex)
                {
                    result = packet.AccessResult;
                    bRet = true;
                }
            }

            return bRet;
        }

        public bool Command_ECAT_WatchObjects(ref ECATMonitorPack status)
        {
            PACKET_V1_ETHERCAT_WATCH packetSend = new PACKET_V1_ETHERCAT_WATCH();

            packetSend.Command = 150;
            if (status != null)
                packetSend.SetObjectsIndex(status.ObjectsIndex);

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_ETHERCAT_WATCH packet = new PACKET_V1_ETHERCAT_WATCH(packetRecv);
                if (status != null)
                {
                    status.AlStatus = (AL_STATUS)packet.AlStatus;
                    status.ControlWord = (UInt16)packet.ControlWord;
                    status.StatusWord = (UInt16)packet.StatusWord;
                    status.ModeofOp = (OBJ_MODE_OPERATION)packet.ModeOfOp;
                    status.ModeofDp = (OBJ_MODE_OF_DISP)packet.ModeOfDisp;
                    status.ErrorCode = (UInt16)packet.ErrorCode;
                    status.DigitalInput = (UInt32)packet.Input;
                    status.DigitalOutput = (UInt32)packet.Output;
                    if (status.Objects.Length != 0)
                    {
                        for (uint i = 0; i < status.Objects.Length; ++i)
                            status.Objects[i].Value = packet.GetData(i);
                    }
                }
                bRet = true;
            }

            return bRet;
        }

        public bool Command_ECAT_ReadECATRegister(UInt16 offset, byte length, out byte[] buffer)
        {
            if (isCMD_Available_EtherCATRegister)
            {
                PACKET_V1_ETHERCAT_REGISTER packetSend = new PACKET_V1_ETHERCAT_REGISTER();

                packetSend.Command = 151;
                packetSend.Offset = offset;
                packetSend.Length = length;

                buffer = new byte[0];
                bool bRet = false;

                PACKET_V1_BASE packetRecv;
                packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_REGISTER packet = new PACKET_V1_ETHERCAT_REGISTER(packetRecv);
                    if (offset == packet.Offset && length == packet.Length)
                    {
                        buffer = packet.Data;
                        bRet = true;
                    }
                }

                return bRet;
            }
            else
            {
                buffer = new byte[0];
                return false;
            }
        }
        public bool Command_ECAT_WriteECATRegister(UInt16 offset, byte[] buffer)
        {
            if (isCMD_Available_EtherCATRegister)
            {

                PACKET_V1_ETHERCAT_REGISTER packetSend = new PACKET_V1_ETHERCAT_REGISTER();

                packetSend.Command = 152;
                packetSend.Offset = offset;
                packetSend.Length = (byte)buffer.Length;
                packetSend.Data = buffer;

                bool bRet = false;

                PACKET_V1_BASE packetRecv;
                packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_REGISTER packet = new PACKET_V1_ETHERCAT_REGISTER(packetRecv);
                    if (offset == packet.Offset && buffer.Length == packet.Length)
                    {
                        bRet = true;
                    }
                }

                return bRet;
            }
            else
                return false;
        }
        public bool Command_ECAT_GetPacketTiming(ref ECATPacketTimingData data)
        {

            data.Clear();

            if (isCMD_Available_PacketTiming)
            {

                PACKET_V1_ETHERCAT_PACKET_TIMING packetSend = new PACKET_V1_ETHERCAT_PACKET_TIMING();

                packetSend.Command = 153;

                bool bRet = false;

                PACKET_V1_BASE packetRecv;
                packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_ETHERCAT_PACKET_TIMING packet = new PACKET_V1_ETHERCAT_PACKET_TIMING(packetRecv);

                    for (uint i = 0; i < 15; ++i)
                        data.SetData(packet.GetData(i));

                    bRet = true;
                }

                return bRet;
            }
            else
                return false;
        }
        #endregion

        #region Interface : IVCPComm_History

        public bool Command_GetErrorCodeHistory(byte category, byte index, ref HISTORY_ITEM item)
        {
            bool bResult = false;
            if (category == 0)
            {
                byte codetype;
                ushort code;
                TimeSpan lifetime;
                uint CurrTime;
                uint[] data;

                bResult = Command_GetErrorCodeHistory(ref index, out codetype, out code, out lifetime, out CurrTime, out data);
                if (bResult)
                {
                    item.Category = category;
                    item.Index = index;
                    item.Code = code;
                    item.CodeType = codetype;
                    item.Time1 = lifetime;
                    item.Data = data;
                }
            }
            else if (category == 1)
            {
                ushort code;
                bResult = Command_GetWarningCodeHistory(ref index, out code);
                if (bResult)
                {
                    item.Category = category;
                    item.Index = index;
                    item.Code = code;
                    item.CodeType = 0;
                    item.Time1 = TimeSpan.Zero;
                    item.Time2 = TimeSpan.Zero;
                    item.Data = new uint[0];
                }
            }

            return bResult;
        }

        protected bool Command_GetErrorCodeHistory(ref byte index, out byte type, out ushort code, out TimeSpan lifetime, out uint currtime, out uint[] data)
        {
            PACKET_V1_HISTORY packetSend = new PACKET_V1_HISTORY();

            packetSend.Command = 113;
            packetSend.Index = index;

            bool bRet = false;
            type = 0;
            code = 0;
            lifetime = TimeSpan.Zero;
            currtime = 0;
            data = new uint[0];

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_HISTORY packet = new PACKET_V1_HISTORY(packetRecv);
                if (packet.Index == packetSend.Index)
                {
                    index = packet.Index;
                    type = packet.CodeType;
                    code = packet.Code;
                    lifetime = packet.Lifetime;
                    currtime = packet.CurrTime;
                    data = packet.HistoryData;
                    bRet = true;
                }
            }

            return bRet;
        }

        protected bool Command_GetWarningCodeHistory(ref byte index, out ushort code)
        {
            PACKET_V1_HISTORY packetSend = new PACKET_V1_HISTORY();

            packetSend.Command = 114;
            packetSend.Index = index;

            bool bRet = false;
            code = 0;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            if (packetRecv != null)
            {
                PACKET_V1_HISTORY packet = new PACKET_V1_HISTORY(packetRecv);
                if (packet.Index == packetSend.Index)
                {
                    index = packet.Index;
                    code = packet.Code;
                    bRet = true;
                }
            }

            return bRet;
        }


        public bool Command_ClearErrorCodeHistory(byte category)
        {
            byte result;
            if (!Command_WriteObject((ushort)OBJ_INDEX.OBJ_EC_HISTORY_COMMAND, 49, out result)
                || result != 0)
                return false;
            else
                return true;
        }
#endregion

        #region Interface : IVCPComm_LOG

        public bool LogPacketsAvailable
        {
            get
            {
                return 0 < m_queRawLogPackets.Count;
            }
        }

        LOGMSG_PACKET prev_partial_logpacket = null;
        Queue<LOGMSG_PACKET> m_queRawLogPackets = new Queue<LOGMSG_PACKET>();
        object objLogLock = new object();

        public void PutInRawLogPacketQueue(PACKET_V1_LOG packet)
        {
            if (packet == null || !packet.Exist)
                return;

            lock (objLogLock)
            {
                if (prev_partial_logpacket != null)
                {
                    if (prev_partial_logpacket.No == packet.No)
                    {
                        packet.Message = prev_partial_logpacket.Message + packet.Message;
                    }
                    else
                    {
                        m_queRawLogPackets.Enqueue(prev_partial_logpacket);
                        prev_partial_logpacket = null;
                    }
                }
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
        public LOGMSG_PACKET PopRawLogPacketQueue()
        {
            LOGMSG_PACKET logpacket = null;
            lock (objLogLock)
            {
                if(m_queRawLogPackets.Count > 0)
                {
                    logpacket = m_queRawLogPackets.Peek();
                    m_queRawLogPackets.Dequeue();
                }
            }
            return logpacket;
        }

        public void ReadAllPackets()
        {
            WaitPackets();
        }
        #endregion

        #region Interface : IVCPComm_MEMORY

        public byte MemoryBlockSize
        {
            get { return 32; }
        }

        public bool isCMD_Available_MotorDBROM { get; private set; }


        public bool Command_Get_Memory_Info(byte index, ref byte location, ref uint address, ref uint length, ref byte maptype, ref string name)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();

            packetSend.Command = 97;
            packetSend.Location = index;

            bool bRet = false;
            
            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend, 1000);
            
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packet = new PACKET_V1_MEMORY(packetRecv);

                location = packet.Location;
                address = packet.Address;
                length = packet.DataLength;
                maptype = packet.MapType;
                name = packet.MapName;

                bRet = true;
            }

            return bRet;
        }

        public bool Command_Memory_Read(byte location, UInt32 address, UInt32 len, ref MEMORY_DATA_BLOCK block)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();

            packetSend.Command = 98;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;

            bool bRet = false;
            
            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend, 1000);
            
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packet = new PACKET_V1_MEMORY(packetRecv);

                block.Address = packet.Address;
                block.Length = packet.DataLength;
                block.data = packet.GetBuffer();

                bRet = true;
            }

            return bRet;
        }

        public bool Command_Memory_WriteEnable(byte location, UInt32 address, UInt32 len, bool bEnable)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();

            packetSend.Command = 99;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(BitConverter.GetBytes(bEnable));

            bool bRet = false;
            
            PACKET_V1_BASE packetRecv;
            packetRecv =  SendAndWaitPacket(packetSend, 100000);
            
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packet = new PACKET_V1_MEMORY(packetRecv);

                bRet = true;
            }

            return bRet;
        }

        public bool Command_Memory_Erase_Start(byte location, UInt32 address, UInt32 len)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();

            packetSend.Command = 100;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend, 100000);
            
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packet = new PACKET_V1_MEMORY(packetRecv);

                bRet = true;
            }

            return bRet;
        }

        public bool Command_Memory_Erase_Wait(byte location, out bool bDone)
        {
            bDone = true;
            return true;
        }

        public bool Command_Memory_Write(byte location, UInt32 address, UInt32 len, MEMORY_DATA_BLOCK block)
        {
            PACKET_V1_MEMORY packetSend = new PACKET_V1_MEMORY();

            packetSend.Command = 102;
            packetSend.Location = location;
            packetSend.Address = address;
            packetSend.DataLength = len;
            packetSend.PutBuffer(block.data);

            bool bRet = false;

            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            
            if (packetRecv != null)
            {
                PACKET_V1_MEMORY packet = new PACKET_V1_MEMORY(packetRecv);

                bRet = true;
            }

            return bRet;
        }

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

        public bool Command_MotorDBROM_WriteItem(ushort index, out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;
            return false;
        }

        public bool Command_MotorDBROM_WriteDone(out MOTORDBROM_ACCESS result)
        {
            result = MOTORDBROM_ACCESS.ERROR;
            return false;
        }

        public bool Command_MotorDBROM_ReadItem(ushort index, out MOTORDBROM_ACCESS result, out UInt16 address, out uint value)
        {
            result = MOTORDBROM_ACCESS.ERROR;
            address = 0;
            value = 0;
            return false;
        }
        #endregion

        #region Interface : IVCPComm_OBJECT

        public bool Command_ReadMotionObject_Info(ushort objID, out MOBJINFO objinfo)
        {
            PACKET_V1_OBJINFO packetSend = new PACKET_V1_OBJINFO();

            packetSend.Command = 33;
            packetSend.ID = objID;

            bool bRet = false;
            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            
            if (packetRecv != null)
            {
                PACKET_V1_OBJINFO packet = new PACKET_V1_OBJINFO(packetRecv);
                if (objID == packet.ID)
                {
                    objinfo = packet.ObjectInfo;
                    bRet = true;
                }
                else
                    objinfo = new MOBJINFO();
            }
            else
                objinfo = new MOBJINFO();

            return bRet;
        }
        public bool Command_ReadObject(ushort objID, ref int value)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();

            packetSend.Command = 17;
            packetSend.ID = objID;

            bool bRet = false;
            
            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            
            if (packetRecv != null)
            {
                PACKET_V1_OBJECT packet = new PACKET_V1_OBJECT(packetRecv);
                if (objID == packet.ID)
                {
                    value = packet.Value;
                    bRet = true;
                }
            }

            return bRet;
        }
        public bool isCMD_Available_WriteObject2 { get; private set; }

        public bool Command_WriteObject(ushort objID, int value, out byte result)
        {
            if (!isCMD_Available_WriteObject2)
            {
                PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();

                packetSend.Command = 18;
                packetSend.ID = objID;
                packetSend.Value = value;

                result = 0;

                return SendPacket(packetSend);
            }
            else
                return Command_WriteObject2(objID, value, out result);
        }

        bool Command_WriteObject2(ushort objID, int value, out byte result)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();

            packetSend.Command = 20;
            packetSend.ID = objID;
            packetSend.Value = value;

            bool bRet = false;
            
            PACKET_V1_BASE packetRecv;
            packetRecv = SendAndWaitPacket(packetSend);
            result = 0;
            if (packetRecv != null)
            {
                PACKET_V1_OBJECT packet = new PACKET_V1_OBJECT(packetRecv);
                if (objID == packet.ID)
                {
                    result = packet.Result;
                    bRet = result == 0;
                }
            }

            return bRet;
        }

        public bool Command_ResetObject(ushort objID)
        {
            PACKET_V1_OBJECT packetSend = new PACKET_V1_OBJECT();

            packetSend.Command = 19;
            packetSend.ID = objID;

            return SendPacket(packetSend);
        }
        
        enum OBJWRITE_RESULT
        {
            RESULT_OK                   = 0,
            RESULT_OBJ_NOT_EXIST        = 1,
            RESULT_OBJ_NOT_EDITABLE     = 2,
            RESULT_OBJVALUE_OUT_OF_RANGE = 3,
            RESULT_UNKNOWN_CMDVALUE     = 4,
            RESULT_INCORRECT_OPMODE     = 5,
            RESULT_ERR_CHANGE_OPMODE    = 6,
            RESULT_ALARM_ON             = 7,
            RESULT_TORQUE_DISABLE       = 8,
            RESULT_OVERRIDE_FAIL        = 9,
            RESULT_RUN_FAIL             = 10,
            RESULT_WRONG_POSITIONVALUE  = 11,
            RESULT_WRONG_SPEEDVALUE     = 12,
            RESULT_WRONG_PARAMS         = 13,
            RESULT_ALREADY_EXECUTED     = 14,
            RESULT_MOTION_QUEUE         = 15,
            RESULT_DRVCOMM_FAILED       = 16,
        }
        public string GetObjectWriteErrorMessage(byte result)
        {
            string msg = "";
            switch (result)
            {
                case (byte)OBJWRITE_RESULT.RESULT_OBJ_NOT_EXIST:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_OBJ_NOT_EXIST; break;
                case (byte)OBJWRITE_RESULT.RESULT_OBJ_NOT_EDITABLE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_OBJ_NOT_EDITABLE; break;
                case (byte)OBJWRITE_RESULT.RESULT_OBJVALUE_OUT_OF_RANGE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_OBJVALUE_OUT_OF_RANGE; break;
                case (byte)OBJWRITE_RESULT.RESULT_UNKNOWN_CMDVALUE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_UNKNOWN_CMDVALUE; break;
                case (byte)OBJWRITE_RESULT.RESULT_INCORRECT_OPMODE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_INCORRECT_OPMODE; break;
                case (byte)OBJWRITE_RESULT.RESULT_ERR_CHANGE_OPMODE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_ERR_CHANGE_OPMODE; break;
                case (byte)OBJWRITE_RESULT.RESULT_ALARM_ON:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_ALARM_ON; break;
                case (byte)OBJWRITE_RESULT.RESULT_TORQUE_DISABLE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_TORQUE_DISABLE; break;
                case (byte)OBJWRITE_RESULT.RESULT_OVERRIDE_FAIL:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_OVERRIDE_FAIL; break;
                case (byte)OBJWRITE_RESULT.RESULT_RUN_FAIL:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_RUN_FAIL; break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_POSITIONVALUE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_WRONG_POSITIONVALUE; break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_SPEEDVALUE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_WRONG_SPEEDVALUE; break;
                case (byte)OBJWRITE_RESULT.RESULT_WRONG_PARAMS:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_WRONG_PARAMS; break;
                case (byte)OBJWRITE_RESULT.RESULT_ALREADY_EXECUTED:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_ALREADY_EXECUTED; break;
                case (byte)OBJWRITE_RESULT.RESULT_MOTION_QUEUE:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_MOTION_QUEUE; break;
                case (byte)OBJWRITE_RESULT.RESULT_DRVCOMM_FAILED:
                    msg = Properties.Resources.MESSAGE_OBJWRITE_DRVCOMM_FAILED; break;
            }

            return msg;
        }
        #endregion

        #region Interface : IVCPComm_WatchObject

        public bool Command_WatchObjects(ref WatchObjectPack watchobjs)
        {
            bool bRet = false;

            if (watchobjs != null)
            {
                PACKET_V1_WATCH packetSend = new PACKET_V1_WATCH();

                packetSend.Command = 48;
                packetSend.WriteObjectIDBuffer(watchobjs.BufferID);

                PACKET_V1_BASE packetRecv;
                packetRecv = SendAndWaitPacket(packetSend);
                if (packetRecv != null)
                {
                    PACKET_V1_WATCH packet = new PACKET_V1_WATCH(packetRecv);

                    watchobjs.UpdateBufferValue(packet.GetValues());
                    bRet = true;
                }
            }

            return bRet;
        }
        #endregion
    }
}
