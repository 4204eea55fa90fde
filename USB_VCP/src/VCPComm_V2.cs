/*
 * Sends framed command packets to the drive and waits for the reply whose command byte matches the
 * request, holding one lock so that each exchange is a single send followed by its receive loop.
 * SendAndWaitPacket does this for every Command_ method. It records the request, sends it through
 * the base class, then calls _WaitPacket. _WaitPacket drops frames with the wrong version or size,
 * passes log frames to a queue that joins split messages, and keeps other stray frames in a capped
 * unknown queue. Each command builds its packet type and then checks an echoed field before
 * copying results out. A failed send or a -5 receive raises CommDisconnected.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace USB_VCP
{
	public class VCPComm_V2 : VCPComm, IVCPComm, IVCPComm_COMM, IVCPComm_LOG, IVCPComm_MEMORY, IVCPComm_OBJECT, IVCPComm_HISTORY, IVCPComm_DRVCMD, IVCPComm_EtherCAT, IVCPComm_DRVCMD_AUTOTUNING
	{
		#region Command

		#region Basic Commands

		/// <summary>
		/// Raised by SendAndWaitPacket, SendPacket and WaitPackets when a receive returns -5 or a
		/// send fails; handlers get null event args and run while m_objCommLock is still held.
		/// </summary>
		public event EventHandler CommDisconnected = null;

		/// <summary>
		/// Keeps up to 100 unexpected non-log frames seen while waiting for replies; once full,
		/// newer frames are counted but not stored, and nothing in this class removes items.
		/// </summary>
		public Queue<PACKET_V2_BASE> UnknownQueue { get; } = new Queue<PACKET_V2_BASE>();
		/// <summary>
		/// Counts every unexpected frame, including those not stored because the queue was full, so
		/// it can exceed UnknownQueue.Count.
		/// </summary>
		public uint UnknownPacketCount { get; private set; } = 0;

		/// <summary>
		/// Serializes exchanges: each caller holds it from send until reply or timeout, so
		/// concurrent callers cannot take each other's replies.
		/// </summary>
		protected object m_objCommLock = new object();

		/// <summary>
		/// Set just before a send in SendAndWaitPacket and cleared after its wait, so receive
		/// warnings can name the request being waited on; it stays null during SendPacket and
		/// WaitPackets.
		/// </summary>
		private PACKET_V2_BASE m_latestSendPacket = null;
		/// <summary>
		/// Updated on every send, including fire-and-forget ones, and shown in warnings to the
		/// millisecond.
		/// </summary>
		private DateTime m_latestSendTime = DateTime.Now;

		/// <summary>
		/// Incremented once per wait that expects a specific reply, so PrintCommHistory can set the
		/// number of awaited requests beside the sent and received counts.
		/// </summary>
		private UInt32 m_nPacketCountRequested = 0;
		#endregion

		#region CMD_DRVCMD
		// Drive Command function indexes
		protected const int DRVCMD_WRITE_ADDR = 0x01;
		/// <summary>
		/// Function codes carried in the DrvCmd field of a 0x40 packet; the drive echoes the code
		/// and Command_DriveCommand rejects any reply whose code differs.
		/// </summary>
		protected const int DRVCMD_READ_ADDR = 0x02;
		protected const int DRVCMD_VERIFY_DRV_PAR = 0x03;
		protected const int DRVCMD_VERIFY_MTR_PAR = 0x04;
		protected const int DRVCMD_SAVE_DRV_PAR = 0x05;
		protected const int DRVCMD_SAVE_MTR_PAR = 0x06;
		protected const int DRVCMD_LOAD_PARAM = 0x07;
		protected const int DRVCMD_ENC_RESOLUTION = 0x08;
		protected const int DRVCMD_VERSION = 0x09;
		protected const int DRVCMD_DRV_STATUS = 0x0A;
		protected const int DRVCMD_TORQUEMODE = 0x0B;
		protected const int DRVCMD_DRV_STATUS_EX = 0x0C;
		protected const int DRVCMD_TORQUEMODE_EX = 0x0D;
		protected const int DRVCMD_SET_CALIBRATION = 0x0F;
		protected const int DRVCMD_SAVE_MOTOR_INFO = 0x2A;
		/// <summary>
		/// Mode values passed to CmdEx_MotorDBSetCalibration in Data2.
		/// </summary>
		public const int CALIB_VALUE_EXIT = 0x0;
		public const int CALIB_VALUE_ENTER = 0x1;
		public const int CALIB_VALUE_START = 0x3;

		#endregion

		#region CMD_AUTOTUNING
		/// <summary>
		/// Auto-tuning function codes; unlike the drive commands above they go out in 0x41 packets
		/// through Command_PosDriveCommand.
		/// </summary>
		private const int DRVCMD_AT_CONTROL = 0x30;
		private const int DRVCMD_AT_SET_MOTION = 0x31;
		private const int DRVCMD_AT_SET_CONFIG = 0x32;
		private const int DRVCMD_AT_IS_FINISHED = 0x33;
		private const int DRVCMD_AT_ROLLBACK = 0x34;
		private const int DRVCMD_AT_SAVE = 0x35;
		private const ushort INDEX_OBJ_DRV_RECV3 = 0x3007;
		#endregion CMD_AUTOTUNING
		#endregion Command

		/// <summary>
		/// Codes returned in the Result byte of an object-write reply; Command_WriteObject treats
		/// only RESULT_OK as success and GetObjectWriteErrorMessage maps the others to resource
		/// text.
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

		/// <summary>
		/// Neither locks nor checks the connection, so callers must hold m_objCommLock; the time is
		/// stamped before the send so warnings show when the attempt began.
		/// </summary>
		private bool _SendPacket(PACKET_V2_BASE packetSend)
		{
			m_latestSendTime = DateTime.Now; 

			return SendAPacket(packetSend.FrameBuffer, packetSend.FrameSize);
		}

		/// <summary>
		/// Reads frames until one carries resp_cmd or the deadline passes. A resp_cmd of 0 means no
		/// particular reply is awaited, and a waittime of 0 runs the loop body exactly once.
		/// Returns the frame length on a match, -5 at once when not connected, and otherwise the
		/// result of the last read, which can be a positive length from an unexpected frame while
		/// packetRecv stays null.
		/// </summary>
		private int _WaitPacket(byte resp_cmd, out PACKET_V2_BASE packetRecv, uint waittime)
		{
			// Deadline for the whole wait; each RecvAPacket call is also given the full waittime.
			DateTime timeout = DateTime.Now.AddMilliseconds(waittime);
			int count = 0;
			int ret;
			string labelReceived; // label for packet receiving in log
			string labelUnkPack = "";
			packetRecv = null;

			// Only waits for a real reply are counted; WaitPackets passes 0.
			if (resp_cmd != 0) ++m_nPacketCountRequested;

			do
			{
                // A fresh packet on every pass, because a matched one is handed to the caller and
                // an unexpected one may be kept in the unknown or log queue.
                PACKET_V2_BASE recvPacket = new PACKET_V2_BASE();

                ret = RecvAPacket(recvPacket.FrameBuffer, waittime); 
				if (ret > 0) 
				{
					// A positive read result is the received frame length and must be stored
					// before Version and Command are read from the buffer.
					recvPacket.FrameSize = (byte)ret;

					// A frame of another protocol version is logged and dropped, and waiting goes
					// on.
					if (recvPacket.Version != 2)
					{
						labelReceived = string.Format("RECV({0}) {1}", PacketCountRecved, recvPacket.ToShortString());
						if (m_latestSendPacket != null) labelReceived += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
						labelReceived += string.Format(" >> Wrong version. (expect {0}, received {1})", 2, recvPacket.Version);
						m_Logger.Warn(labelReceived);
					}
					else if (recvPacket.FrameSize != 64)
					{
						// Only full 64-byte frames are accepted; shorter or longer frames are
						// logged and dropped.
						labelReceived = string.Format("RECV({0}) {1}", PacketCountRecved, recvPacket.ToShortString());
						if (m_latestSendPacket != null) labelReceived += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
						labelReceived += string.Format(" >> wrong size. (expect {0}, received {1})", 64, recvPacket.FrameSize);
						m_Logger.Warn(labelReceived);
					}
					else
					{
						byte recvCmd = recvPacket.Command;

						// in case of valid CMD
						if (recvCmd == resp_cmd)
						{
							// Matching is on the command byte alone; callers check echoed fields
							// such as index, sub-command or ID themselves.
							packetRecv = recvPacket;
							return ret;
						}
						else
						{
							// Counts all unexpected frames in this wait, log frames included.
							++count;

							// in case of log CMD
							if (recvCmd == 0x10)
							{
								// Command 0x10 frames are log messages from the drive, so they are
								// passed to the log queue rather than treated as stray replies.
								PACKET_V2_LOGMSG packetlog = new PACKET_V2_LOGMSG(recvPacket);
								PutInRawLogPacketQueue(packetlog);
							}
							else
							{
								PutInUnknownQueue(recvPacket);

								// Stray frames are gathered into one multi-line text that is
								// written only if the wait ends in a timeout.
								if (labelUnkPack.Length > 0) labelUnkPack = labelUnkPack + Environment.NewLine;
								labelUnkPack += string.Format("RECV({0}) {1}", PacketCountRecved, recvPacket.ToShortString());
								if (m_latestSendPacket != null) labelUnkPack += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
								labelUnkPack += string.Format(" >> NOT EXPECTED PACKET (expect {0:X2}, received {1:X2})", resp_cmd, recvCmd);
							}

							// extend the timeout for the first unexpected packets
							if(count < 20)
							{
								// Each of the first 19 unexpected frames moves the deadline to a
								// full waittime from now, so a burst of log traffic does not use
								// up the time left for the reply. For example, with waittime 50
								// and log frames at 10, 20 and 30 ms, the deadline becomes 80 ms
								// after the start. From the 20th frame on, the deadline stays
								// fixed.
								timeout = DateTime.Now.AddMilliseconds(waittime);
							}
						}
					}
				}
				else
				{
					// Returns without logging; callers treat -5 as a lost connection.
					if (ret == -5) // NotConnected
					{
						return ret;
					}

					// Negative results other than -5 are logged with the last request and then the
					// loop carries on while time remains.
					if (ret < 0)
					{
						labelReceived = string.Format("RECV() >> Recv Error {0}", ret);
						switch (ret)
						{
							case -1: labelReceived += " - Gabage received"; break;
							case -2: labelReceived += " - Receive Timeout: Length"; break;
							case -3: labelReceived += " - Incorrect or not supported Length"; break;
							case -4: labelReceived += " - Receive Timeout: Frame Data"; break;
						}
						if (m_latestSendPacket != null) m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
						m_Logger.Warn(labelReceived);
					}
					else if (resp_cmd != 0 && ret == 0)
					{
						// A zero read while a reply is expected logs a timeout warning for that
						// pass, and the loop tries again until the deadline.
						labelReceived = string.Format("RECV() >> Recv Error {0} - Receive Timeout (Cmd {1})", ret, resp_cmd);
						if (m_latestSendPacket != null) m_Logger.Warn(" SEND({0}) {1}", PacketCountSent, m_latestSendPacket.ToShortString());
						m_Logger.Warn(labelReceived);
					}

				}
			} while (waittime != 0 && timeout > DateTime.Now);

			// Reached only when nothing matched; the deferred stray-frame text and a final timeout
			// line are written only when a reply was expected.
			if (resp_cmd != 0)
			{
				if (labelUnkPack.Length > 0) m_Logger.Warn(labelUnkPack);
				labelReceived = "RECV() >> Recv Time-out";
				if (m_latestSendPacket != null) labelReceived += string.Format(" SEND({0}) [{1}] {2}", PacketCountSent, m_latestSendTime.ToString("HH:mm:ss.fff"), m_latestSendPacket.ToShortString());
				m_Logger.Warn(labelReceived);

			}

			return ret;
		}

		/// <summary>
		/// Uses a 50 ms wait unless told otherwise. Returns null when not connected, when the send
		/// fails, on timeout and on disconnection; only a reply with the same command byte is
		/// returned.
		/// </summary>
		public PACKET_V2_BASE SendAndWaitPacket(PACKET_V2_BASE packetSend, uint waittime = 50)
		{
			PACKET_V2_BASE packetRecv = null;
			int ret = 0;

			lock (m_objCommLock)
			{
				if (IsConnected)
				{
					m_latestSendPacket = packetSend;
					if (_SendPacket(packetSend))
					{
						DateTime deadline = DateTime.Now.AddMilliseconds(waittime);
						do
						{
							// A read error from -1 to -4 starts another wait until waittime has
							// passed; a timeout (0) or a positive result ends the loop.
							ret = _WaitPacket(packetSend.Command, out packetRecv, waittime);
						} while (ret < 0 && ret > -5 && deadline > DateTime.Now); // repeat if receive buffer is insufficient. except not connected
					}
					else
					{
						// A failed send is handled like a lost connection so that the disconnect
						// event fires.
						ret = -5;
					}
					// Cleared after each exchange so later warnings from WaitPackets do not name a
					// finished request.
					m_latestSendPacket = null;

					if (ret == -5)
					{
						CommDisconnected?.Invoke(this, null);
					}
				}
			}

			return packetRecv;
		}

		/// <summary>
		/// Sends without waiting for a reply; a reply that does arrive is later seen as a stray
		/// frame by the next wait or drained by WaitPackets. Returns false without raising the
		/// event when not connected.
		/// </summary>
		public bool SendPacket(PACKET_V2_BASE packetSend)
		{
			bool bRet = false;

			lock (m_objCommLock)
			{
				if (IsConnected)
				{
					bRet = _SendPacket(packetSend);

					if (bRet == false)
					{
						CommDisconnected?.Invoke(this, null);
					}
				}
			}

			return bRet;
		}

		/// <summary>
		/// Drains pending frames one read at a time with no deadline; log frames reach the log
		/// queue, other frames go to the unknown queue unless their command byte is 0, and draining
		/// stops at the first read that returns no frame.
		/// </summary>
		public void WaitPackets()
		{
			int ret = 0;

			lock (m_objCommLock)
			{
				if (IsConnected)
				{
					PACKET_V2_BASE dummy = null;

					while ((ret = _WaitPacket(0, out dummy, 0)) > 0) ;
					if (ret == -5)
					{
						CommDisconnected?.Invoke(this, null);
					}
				}
			}
		}

		/// <summary>
		/// The queue is capped at 100 entries, but the counter grows on every call so dropped
		/// frames are still counted.
		/// </summary>
		protected void PutInUnknownQueue(PACKET_V2_BASE packet)
		{
			if (UnknownQueue.Count < 100)
				UnknownQueue.Enqueue(packet);
			++UnknownPacketCount;

			// Debug-only trace comparing sent, requested and received counts at the moment a stray
			// frame arrives.
			System.Diagnostics.Debug.WriteLine(string.Format("Unknown packet (S{0}, RQ{1}, RC{2}):", PacketCountSent, m_nPacketCountRequested, PacketCountRecved));

			System.Diagnostics.Debug.WriteLine(string.Format("{0:X2} {1:X2} {2}", 0xAA, packet.FrameSize, packet.ToShortString()));
		}
		/// <summary>
		/// Written at Fatal level so that any NLog minimum level except Off lets it through.
		/// </summary>
		public void PrintCommHistory()
		{
			m_Logger.Fatal("VCP HISTORY [{0}] >> Send {1} Request {2} Recv {3}", DateTime.Now.ToString("HH:mm:ss.fff"), PacketCountSent, m_nPacketCountRequested, PacketCountRecved);
		}

		#region CMD_COMM

		/// <summary>
		/// Set only by CheckEtherCATFeatures; while false, the register read and write commands
		/// return false without sending anything.
		/// </summary>
		public bool isCMD_Available_EtherCATRegister { get; private set; } = false;
		public bool isCMD_Available_PacketTiming { get; private set; } = false;
		/// <summary>
		/// Set only by CheckFeatures and used by callers to decide whether the MotorDBROM commands
		/// apply.
		/// </summary>
		public bool isCMD_Available_MotorDBROM { get; private set; } = false;
		/// <summary>
		/// Clears the flag first, so a query that gets no reply leaves it false. Returns false only
		/// when the drive did not answer, and true even when the feature is not supported.
		/// </summary>
		public bool CheckFeatures()
		{
			int cmd;
			UInt32 result;

			this.isCMD_Available_MotorDBROM = false;

			cmd = (int)PACKET_V2_COMM.FEATURE_TYPE.MOTOR_DB_ROM;
			if (!Command_IsFeatureAvailable(cmd, out result)) return false;
			this.isCMD_Available_MotorDBROM = (result != 0);

			return true;
		}
		/// <summary>
		/// Reads nine device-info items one after another. A failed query is only logged and leaves
		/// 0 in that field, so the comparator can be built from partial data.
		/// </summary>
		public ModelDescCompare GetModelComparator()
		{
			bool bResult;
			UInt32 result;

			#region Get Device Info
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.DEVICE_TYPE, out result);
			var DeviceType = result;
			m_Logger.Debug("GetDeviceInfo(DEVICE_TYPE, {0}/0x{0:X8}); return {1}", DeviceType, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.NETWORK_TYPE, out result);
			var NetworkType = result;
			m_Logger.Debug("GetDeviceInfo(NETWORK_TYPE, {0}/0x{0:X8}); return {1}", NetworkType, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.MODEL_TYPE, out result);
			var ModelType = result;
			m_Logger.Debug("GetDeviceInfo(MODEL_TYPE, {0}/0x{0:X8}); return {1}", ModelType, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.CONFIG_NETWORK, out result);
			var ConfigNetwork = result;
			m_Logger.Debug("GetDeviceInfo(CONFIG_NETWORK, {0}/0x{0:X8}); return {1}", ConfigNetwork, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.DATA_STRUCT, out result);
			var DataStruct = result;
			m_Logger.Debug("GetDeviceInfo(DATA_STRUCT, {0}/0x{0:X8}); return {1}", DataStruct, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.ROM_TYPE, out result);
			var ROM_Type = result;
			m_Logger.Debug("GetDeviceInfo(ROM_TYPE, {0}/0x{0:X8}); return {1}", ROM_Type, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.HW_VERSION, out result);
			var HW_Version = result;
			m_Logger.Debug("GetDeviceInfo(HW_VERSION, {0}/0x{0:X8}); return {1}", HW_Version, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.FW_VERSION, out result);
			var FW_Version = result;
			m_Logger.Debug("GetDeviceInfo(FW_VERSION, {0}/0x{0:X8}); return {1}", FW_Version, bResult);
			bResult = Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.FW_2ND_VER, out result);
			var FW2_Version = result;
			m_Logger.Debug("GetDeviceInfo(FW_2ND_VER, {0}/0x{0:X8}); return {1}", FW2_Version, bResult);
			#endregion

			string network = "";
			// Network codes 1 to 9 map to fixed names; any other code leaves the name empty.
			switch (NetworkType)
			{
				case 0x0001:
					network = "Plus-R";
					break;
				case 0x0002:
					network = "Plus-E";
					break;
				case 0x0003:
					network = "Modbus RTU";
					break;
				case 0x0004:
					network = "Modbus TCP";
					break;
				case 0x0005:
					network = "CC-Link";
					break;
				case 0x0006:
					network = "EtherCAT";
					break;
				case 0x0007:
					network = "PROFINET";
					break;
				case 0x0008:
					network = "Ethernet/IP";
					break;
				case 0x0009:
					network = "CC-Link IE TSN";
					break;
			}

			// Hardware version becomes a string and firmware version an array through
			// PACKET_V2_COMM helpers. The other queried items are only logged here.
			string hwver = PACKET_V2_COMM.ConvertVersionInfoToString(HW_Version);
			uint[] swver = PACKET_V2_COMM.ConvertVersionInfoToArray(FW_Version);

			// devicename and vendorid are always empty and 0; the model type serves as the product
			// code.
			var comparator = new ModelDescCompare()
			{
				network = network,
				devicename = "",
				vendorid = 0,
				productcode = ModelType,
				hwver = hwver,
				swver = swver,
			};
			return comparator;
		}

		#region NokNok Command (0x00)
		/// <summary>
		/// Passes only after ten successful exchanges. At least three of five initial tries must
		/// get any reply, and later tries count only replies with correct data, until ten is
		/// reached or about two seconds pass. Example: 4 of the first 5 reply, then 6 correct
		/// replies bring the count to 10 and the result is true.
		/// </summary>
		public bool Verify_Communication()
		{
			// NokNok sometimes fails even if the cable is connected to the drive well,
			// so several attempts are made.
			int nOK = 0;
			int nTarget = 0;
			// The deadline is set before the initial five tries, so their time counts against the
			// two seconds.
			DateTime endTime = DateTime.Now.AddSeconds(2);

			// Inital Test
			for (int i=0; i<5; ++i)
			{ 
				bool res;
				if (Command_NokNok(out res))
				{
					nOK++;
				}
			}

			// Confirm communication is good
			if (nOK >= 3)
			{
				// Failed or incorrect replies do not end this loop; only reaching ten or the
				// deadline does.
				while (endTime > DateTime.Now)
				{
					bool res;
					if (Command_NokNok(out res))
					{
						if (res == true)
							if (++nOK == 10) break;
					}
				}
            }

			return (nOK >= 10);
		}
		/// <summary>
		/// Returns true whenever a reply with command 0 arrives; bCorrect tells whether it held the
		/// request value plus one.
		/// </summary>
		public bool Command_NokNok(out bool bCorrect)
		{
			PACKET_V2_COMM packetRequest = new PACKET_V2_COMM();
			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			// In .NET Framework a new time-seeded Random in quick succession can repeat a value;
			// each reply is still checked against its own request.
			Random rand = new Random();

			bCorrect = false;

			// Response data is the sent data plus one
			packetRequest.Command = 0x00; // cmd = 0x00
			// The value is at least 1 and below the exclusive upper bound, so Data + 1 cannot wrap
			// in uint.
			packetRequest.Data = (uint)rand.Next(1, 0x7FFFFF9B);

			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_COMM packetResponse = new PACKET_V2_COMM(packetRecv);
				if ((packetRequest.Data + 1) == packetResponse.Data)
				{
					bCorrect = true;
				}
				bRet = true;
			}

			return bRet;
		}
		#endregion

		#region Get Info Command (0x01)
		/// <summary>
		/// The info type is sent in Data and the value read from Data2 of the reply; only the
		/// presence of a reply is checked, and result is 0 on failure.
		/// </summary>
		public bool Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE infotype, out UInt32 result)
		{
			PACKET_V2_COMM packetRequest = new PACKET_V2_COMM();
			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			packetRequest.Command = 0x01;
			packetRequest.Data = (uint)infotype;

			packetRecv = SendAndWaitPacket(packetRequest);
			result = 0;
			if (packetRecv != null)
			{
				PACKET_V2_COMM packetResponse = new PACKET_V2_COMM(packetRecv);
				result = packetResponse.Data2;
				bRet = true;
			}

			return bRet;
		}
		#endregion

		#region Get Feature Info Command (0x02)
		/// <summary>
		/// The feature code goes in Data and the drive's answer comes back in Data2; CheckFeatures
		/// and CheckEtherCATFeatures treat any nonzero result as available.
		/// </summary>
		public bool Command_IsFeatureAvailable(int feature, out UInt32 result)
		{
			PACKET_V2_COMM packetRequest = new PACKET_V2_COMM();
			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			packetRequest.Command		= 0x02;
			packetRequest.Data			= (uint)feature;

			packetRecv = SendAndWaitPacket(packetRequest);
			result = 0;
			if (packetRecv != null)
			{
				PACKET_V2_COMM packetResponse = new PACKET_V2_COMM(packetRecv);
				result = packetResponse.Data2;
				bRet = true;
			}

			return bRet;
		}
		
		#endregion
		#endregion

		#region CMD_DRVCMD
		/// <summary>
		/// Wraps one drive function in a 0x40 packet with a 500 ms wait. A reply whose DrvCmd
		/// differs from the request is rejected and both outputs stay 0.
		/// </summary>
		protected bool Command_DriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2)
		{
			PACKET_V2_DRVCMD packetRequest = new PACKET_V2_DRVCMD();
			packetRequest.Command = 0x40;
			packetRequest.DrvCmd = cmd;
			packetRequest.Data1  = data1;
			packetRequest.Data2  = data2;

			bool bRet = false;
			recv1 = 0;
			recv2 = 0;
			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, 500);
			if(packetRecv != null)
			{
				PACKET_V2_DRVCMD packetResponse = new PACKET_V2_DRVCMD(packetRecv);
				if(packetResponse.DrvCmd == packetRequest.DrvCmd)
				{
					recv1 = packetResponse.Data1;
					recv2 = packetResponse.Data2;
					bRet = true;
				}
			}
				
			return bRet;
		}

		/// <summary>
		/// Same as Command_DriveCommand but with command 0x41 and a third reply word, Data3.
		/// </summary>
		protected bool Command_PosDriveCommand(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
		{
			PACKET_V2_DRVCMD packetRequest = new PACKET_V2_DRVCMD();
			packetRequest.Command = 0x41;
			packetRequest.DrvCmd = cmd;
			packetRequest.Data1 = data1;
			packetRequest.Data2 = data2;

			bool bRet = false;
			recv1 = 0;
			recv2 = 0;
			recv3 = 0;
			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, 500);
			if (packetRecv != null)
			{
				PACKET_V2_DRVCMD packetResponse = new PACKET_V2_DRVCMD(packetRecv);
				if (packetResponse.DrvCmd == packetRequest.DrvCmd)
				{
					recv1 = packetResponse.Data1;
					recv2 = packetResponse.Data2;
					recv3 = packetResponse.Data3;
					bRet = true;
				}
			}

			return bRet;
		}
		
		/// <summary>
		/// The drive must echo the requested offset in Data1, otherwise the read fails. The 32-bit
		/// reply is reinterpreted as int, so 0xFFFFFFFF gives -1.
		/// </summary>
		public bool CmdEx_MotorDBReadParam(ushort offset, out int value)
		{
			value = 0;
			ushort recv1;
			uint recv2;

			if (!Command_DriveCommand(DRVCMD_READ_ADDR, offset, 0, out recv1, out recv2))
			{
				return false;
			}

			if (recv1 != offset)
			{
				return false;
			}

			value = (int)recv2;
			return true;
		}
		/// <summary>
		/// The int is sent bit for bit as uint, so -1 goes out as 0xFFFFFFFF; success also requires
		/// the offset echoed in Data1.
		/// </summary>
		public bool CmdEx_MotorDBWriteParam(ushort offset, int value)
		{
			ushort recv1;
			uint recv2;

			if (!Command_DriveCommand(DRVCMD_WRITE_ADDR, offset, (UInt32)value, out recv1, out recv2))
			{
				return false;
			}

			if (recv1 != offset)
			{
				System.Diagnostics.Debug.WriteLine($"CmdEx_MotorDBWriteParam {offset} recv1 != offset");
				return false;
			}

			return true;
		}
		/// <summary>
		/// Sends only the function code; success means the reply echoed the code, and the reply
		/// data is ignored. The three methods below work the same way.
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
		/// Unpacks bit fields of the two version words. In data1, bits 0-4 hold the day, 5-8 the
		/// month and 9-15 the year field. For example, 0x2C6A gives year field 22, month 3, day 10.
		/// In data2, bits 0-4 hold HWVer, 5-12 FWVer, 13-17 ProtocolVer, 18-25 ScriptVer and 26-31
		/// EquipType.
		/// </summary>
		public struct DRV_VER
		{
			ushort data1;
			UInt32 data2;
			public DRV_VER(ushort val1, UInt32 val2)
			{
				data1 = val1;
				data2 = val2;
			}
			/// <summary>
			/// Write-only setters that replace the stored words; the getters below read them.
			/// </summary>
			public ushort Data1
			{
				set { data1 = value; }
			}
			public UInt32 Data2
			{
				set { data2 = value; }
			}

			public byte Year
			{
				get
				{
					return (byte)((data1 >> 9) & 0x7F);
				}
			}
			public byte Month
			{
				get
				{
					return (byte)((data1 >> 5) & 0x0F);
				}
			}
			public byte Day
			{
				get
				{
					return (byte)(data1 & 0x1F);
				}
			}
			public byte EquipType
			{
				get
				{
					return (byte)((data2 >> 26) & 0x3F);
				}
			}
			/// <summary>
			/// There is no mask here; the byte cast keeps bits 18-25.
			/// </summary>
			public byte ScriptVer
			{
				get
				{
					return (byte)(data2 >> 18);
				}
			}
			public byte ProtocolVer
			{
				get
				{
					return (byte)((data2 >> 13) & 0x1F);
				}
			}
			/// <summary>
			/// The byte cast keeps bits 5-12, which sit just below the ProtocolVer bits.
			/// </summary>
			public byte FWVer
			{
				get
				{
					return (byte)(data2 >> 5);
				}
			}
			public byte HWVer
			{
				get
				{
					return (byte)(data2 & 0x1F);
				}
			}
			public override string ToString()
			{
				return "";
			}
		}
		/// <summary>
		/// Returns false when the drive does not echo the version code. On success, version is
		/// whatever DRV_VER.ToString gives for the reply words.
		/// </summary>
		public bool CmdEx_MotorDBGetVersion(out string version)
		{
			version = "";
			ushort recv1;
			UInt32 recv2;
			if(!Command_DriveCommand(DRVCMD_VERSION, 0, 0, out recv1, out recv2))
			{
				return false;
			}
			else
			{
				DRV_VER drvver = new DRV_VER(recv1, recv2);

				version = drvver.ToString();

				return true;
			}
		}
		/// <summary>
		/// The resolution travels in Data2 with Data1 set to 0; the reply data is not examined.
		/// </summary>
		public bool CmdEx_MotorDBEncoderResolution(UInt32 resolution)
		{
			ushort recv1;
			UInt32 recv2;

			return Command_DriveCommand(DRVCMD_ENC_RESOLUTION, 0, resolution, out recv1, out recv2);
		}
		/// <summary>
		/// The mode is one of the CALIB_VALUE constants, sent in Data2.
		/// </summary>
		public bool CmdEx_MotorDBSetCalibration(UInt32 mode)
		{
			ushort recv1;
			UInt32 recv2;

			return Command_DriveCommand(DRVCMD_SET_CALIBRATION, 0, mode, out recv1, out recv2);
		}

		#endregion CMD_DRVCMD

		/// <summary>
		/// Always sends 1 in Data2 with the save-motor-info code.
		/// </summary>
		public bool CmdEx_MotorDBSaveMotorInfo()
		{
			ushort recv1;
			uint recv2;
			return Command_DriveCommand(DRVCMD_SAVE_MOTOR_INFO, 0, 1, out recv1, out recv2);
		}


		/// <summary>
		/// Passes any auto-tuning code straight through to a 0x41 exchange.
		/// </summary>
		public bool Command_Autotuning(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3)
		{
			return Command_PosDriveCommand(cmd, data1, data2, out recv1, out recv2, out recv3);
		}
		/// <summary>
		/// Only control.Data2 is sent; on success both fields are overwritten by the reply's Data1
		/// and Data2, and the third reply word is dropped. control is unchanged on failure.
		/// </summary>
		public bool Command_AT_Control(ref AT_CONTROL_DATA control)
		{
			ushort recv1;
			uint recv2;
			uint recv3;
			if (Command_PosDriveCommand(DRVCMD_AT_CONTROL, 0, (uint)control.Data2, out recv1, out recv2, out recv3))
			{
				control.Data1 = recv1;
				control.Data2 = (int)recv2;
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Both fields are sent and, on success, replaced with the values the drive returns.
		/// </summary>
		public bool Command_AT_SetMotion(ref AT_MOTION_DATA MotionData)
		{
			ushort recv1;
			uint recv2;
			uint recv3;
			if (Command_PosDriveCommand(DRVCMD_AT_SET_MOTION, MotionData.Data1, (uint)MotionData.Data2, out recv1, out recv2, out recv3))
			{
				MotionData.Data1 = recv1;
				MotionData.Data2 = (int)recv2;
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Both config fields are sent and, on success, replaced with the drive's echo in the same
		/// way as the motion data.
		/// </summary>
		public bool Command_AT_SetConfig(ref AT_CONFIG_DATA Config)
		{
			ushort recv1;
			uint recv2;
			uint recv3;
			if (Command_PosDriveCommand(DRVCMD_AT_SET_CONFIG, Config.Data1, (uint)Config.Data2, out recv1, out recv2, out recv3))
			{
				Config.Data1 = recv1;
				Config.Data2 = (int)recv2;
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// The requested data type is sent in Data1, and the reply's first two words are stored in
		/// data; data is untouched on failure.
		/// </summary>
		public bool Command_AT_IsFinished(AT_FINISH_DATA.DATATYPE type, ref AT_FINISH_DATA data)
		{
			ushort dataType = (ushort)type;
			ushort recv1;
			uint recv2, recv3;
			if(Command_PosDriveCommand(DRVCMD_AT_IS_FINISHED,dataType,0,out recv1,out recv2,out recv3))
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
		/// Rollback and save below send only the function code; success means the code was echoed.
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

		#region EtherCAT
		/// <summary>
		/// Each flag is set only after its query got a reply. If the first query fails, the second
		/// is not sent, and both flags keep their earlier values.
		/// </summary>
		public bool CheckEtherCATFeatures()
		{
			int cmd;
			UInt32 result;

			cmd = (int)PACKET_V2_COMM.FEATURE_TYPE.READ_ECAT_REGISTER;
			if (!Command_IsFeatureAvailable(cmd, out result))
				return false;
			this.isCMD_Available_EtherCATRegister = (result != 0);

			cmd = (int)PACKET_V2_COMM.FEATURE_TYPE.USE_PACKET_TIMING;
			if (!Command_IsFeatureAvailable(cmd, out result))
				return false;
			this.isCMD_Available_PacketTiming = (result != 0);

			return true;
		}
		/// <summary>
		/// Sends the previous object index in Index and returns the reply's ObjectInfo without
		/// checking any echoed field.
		/// </summary>
		public bool Command_ECAT_ReadObjectInfo(ushort prevobjindex, out ECATOBJ_INFO objinfo)
		{
			PACKET_V2_ETHERCAT_OBJDESC packetRequest = new PACKET_V2_ETHERCAT_OBJDESC();
			packetRequest.Command = 0xB1;

			packetRequest.Index = prevobjindex;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_ETHERCAT_OBJDESC packetResponse = new PACKET_V2_ETHERCAT_OBJDESC(packetRecv);

				objinfo = packetResponse.ObjectInfo;
				bRet = true;
			}
			else
			{
				objinfo = default(ECATOBJ_INFO);
			}

			return bRet;
		}
		/// <summary>
		/// Returns the reply's description without checking the echoed index or subindex.
		/// </summary>
		public bool Command_ECAT_ReadObjectDescription(ushort objindex, byte subindex, out ECATOBJ_DESC objdesc)
		{
			PACKET_V2_ETHERCAT_OBJDESC packetRequest = new PACKET_V2_ETHERCAT_OBJDESC();
			packetRequest.Command = 0xB2;

			packetRequest.Index = objindex;
			packetRequest.Subindex = subindex;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_ETHERCAT_OBJDESC packetResponse = new PACKET_V2_ETHERCAT_OBJDESC(packetRecv);

				objdesc = packetResponse.ObjectDesc;
				bRet = true;
			}
			else
			{
				objdesc = default(ECATOBJ_DESC);
			}

			return bRet;
		}
		/// <summary>
		/// Fails when the echo does not match or the value length is 0. A matching reply with no
		/// value still sets result to AccessResult, so a caller can read the drive's code even when
		/// false is returned.
		/// </summary>
		public bool Command_ECAT_ReadObjectBuffer(ushort index, byte subindex, out byte[] buffer, out ushort result)
		{
			PACKET_V2_ETHERCAT_OBJVALUE packetRequest = new PACKET_V2_ETHERCAT_OBJVALUE();
			packetRequest.Command = 0xB3;

			packetRequest.Index = index;
			packetRequest.Subindex = subindex;
			buffer = new byte[0];
			result = 0;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_ETHERCAT_OBJVALUE packetResponse = new PACKET_V2_ETHERCAT_OBJVALUE(packetRecv);

				if (index == packetResponse.Index && subindex == packetResponse.Subindex)
				{
					result = packetResponse.AccessResult;
					if (packetResponse.ValueLength > 0)
					{
						buffer = packetResponse.Value;
						bRet = true;
					}
				}
			}

			return bRet;
		}
		/// <summary>
		/// ValueLength is the smaller of length and the buffer's size; for example, a 4-byte buffer
		/// with length 8 sends 4. Success means index and subindex were echoed; AccessResult is
		/// passed back but not checked here.
		/// </summary>
		public bool Command_ECAT_WriteObjectBuffer(ushort index, byte subindex, byte[] buffer, ushort length, out ushort result, uint waittime = 50u)
		{
			PACKET_V2_ETHERCAT_OBJVALUE packetRequest = new PACKET_V2_ETHERCAT_OBJVALUE();
			packetRequest.Command = 0xB4;

			packetRequest.Index		= index;
			packetRequest.Subindex	= subindex;
			packetRequest.Value		= buffer;
			packetRequest.ValueLength = (buffer.Length >= length) ? length : (ushort)buffer.Length;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, waittime);
			result = 0;
			if (packetRecv != null)
			{
				PACKET_V2_ETHERCAT_OBJVALUE packetResponse = new PACKET_V2_ETHERCAT_OBJVALUE(packetRecv);

				if (index == packetResponse.Index && subindex == packetResponse.Subindex)
				{
					result = packetResponse.AccessResult;
					bRet = true;
				}
			}

			return bRet;
		}
		/// <summary>
		/// With a null status, the request carries no object indexes and true is returned on any
		/// reply without copying data. Otherwise each watched object takes the reply value at its
		/// own position.
		/// </summary>
		public bool Command_ECAT_WatchObjects(ref ECATMonitorPack status)
		{
			PACKET_V2_ETHERCAT_WATCH packetRequest = new PACKET_V2_ETHERCAT_WATCH();
			packetRequest.Command = 0xB5;
			if(status != null)
				packetRequest.SetObjectsIndex(status.ObjectsIndex);

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if(packetRecv != null)
			{
				PACKET_V2_ETHERCAT_WATCH packetResponse = new PACKET_V2_ETHERCAT_WATCH(packetRecv);

				if(status != null)
				{
					status.AlStatus = packetResponse.AlStatus;

					status.ControlWord = packetResponse.ControlWord;
					status.StatusWord = packetResponse.StatusWord;
					status.ModeofOp = packetResponse.ModeOfOp;
					status.ModeofDp = packetResponse.ModeOfDisp;
					status.ErrorCode = packetResponse.ErrorCode;

					status.DigitalInput = packetResponse.Input;
					status.DigitalOutput = packetResponse.Output;

					if (status.Objects.Length != 0)
					{
						for (UInt32 i = 0; i < status.Objects.Length; i++)
							status.Objects[i].Value = packetResponse.GetData(i);
					}
				}

				bRet = true;
			}

			return bRet;
		}

		/// <summary>
		/// Requires isCMD_Available_EtherCATRegister, which only CheckEtherCATFeatures sets;
		/// otherwise it returns false and an empty buffer without sending.
		/// </summary>
		public bool Command_ECAT_ReadECATRegister(UInt16 offset, byte length, out byte[] buffer)
		{
			if (isCMD_Available_EtherCATRegister)
			{
				PACKET_V2_ETHERCAT_REGISTER packetRequest = new PACKET_V2_ETHERCAT_REGISTER();
				packetRequest.Command = 0xB6;

				packetRequest.Offset = offset;
				packetRequest.Length = length;
				buffer = new byte[0];

				bool bRet = false;

				PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
				if (packetRecv != null)
				{
					PACKET_V2_ETHERCAT_REGISTER packetResponse = new PACKET_V2_ETHERCAT_REGISTER(packetRecv);

					// The reply must echo both offset and length before its data is accepted.
					if (offset == packetResponse.Offset && length == packetResponse.Length)
					{
						buffer = packetResponse.Data;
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
		/// <summary>
		/// Length is the buffer size cut to a byte; success needs the echoed offset and a reply
		/// length equal to the buffer size.
		/// </summary>
		public bool Command_ECAT_WriteECATRegister(UInt16 offset, byte[] buffer)
		{
			if (isCMD_Available_EtherCATRegister)
			{
				PACKET_V2_ETHERCAT_REGISTER packetRequest = new PACKET_V2_ETHERCAT_REGISTER();
				packetRequest.Command = 0xB7;

				packetRequest.Offset = offset;
				packetRequest.Length = (byte)buffer.Length;
				packetRequest.Data = buffer;

				bool bRet = false;

				PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
				if (packetRecv != null)
				{
					PACKET_V2_ETHERCAT_REGISTER packetResponse = new PACKET_V2_ETHERCAT_REGISTER(packetRecv);

					if (offset == packetResponse.Offset && buffer.Length == packetResponse.Length)
					{
						bRet = true;
					}
				}

				return bRet;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region Debug for Distributed Clock
		/// <summary>
		/// data is cleared first, so it stays empty on every failure path; on success the 15 timing
		/// entries are added in reply order.
		/// </summary>
		public bool Command_ECAT_GetPacketTiming(ref ECATPacketTimingData data)
		{
			data.Clear();
			if (isCMD_Available_PacketTiming)
			{
				PACKET_V2_ETHERCAT_PACKET_TIMING packetRequest = new PACKET_V2_ETHERCAT_PACKET_TIMING();
				packetRequest.Command = 0xBA;

				bool bRet = false;

				PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
				if (packetRecv != null)
				{
					PACKET_V2_ETHERCAT_PACKET_TIMING packetResponse = new PACKET_V2_ETHERCAT_PACKET_TIMING(packetRecv);

					for (UInt32 i = 0; i < 15; i++)
						data.SetData(packetResponse.GetData(i));
					bRet = true;
				}

				return bRet;
			}
			else
			{
				return false;
			}
		}
		#endregion
		#region History
		/// <summary>
		/// Only the echoed Index is compared, not the category; item is left unchanged when the
		/// check fails or no reply comes.
		/// </summary>
		public bool Command_GetErrorCodeHistory(byte category, byte index, ref HISTORY_ITEM item)
		{
			PACKET_V2_HISTORY packetRequest = new PACKET_V2_HISTORY();
			packetRequest.Command = 0x21;
			packetRequest.Category = category;
			packetRequest.Index = index;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if(packetRecv != null)
			{
				PACKET_V2_HISTORY packetReceive = new PACKET_V2_HISTORY(packetRecv);

				if(packetReceive.Index == packetRequest.Index)
				{
					item.Category = packetReceive.Category;
					item.Index = packetReceive.Index;
					item.Code = packetReceive.Code;
					item.CodeType = packetReceive.CodeType;
					item.CurrTime = packetReceive.CurrTime;
					item.LifeTime = packetReceive.Lifetime;
					item.Data = packetReceive.HistoryData;

					bRet = true;
				}

			}

			return bRet;
		}
		/// <summary>
		/// Success needs the reply's Index to equal the request's Index, which this method never
		/// sets.
		/// </summary>
		public bool Command_ClearErrorCodeHistory(byte category)
		{
			PACKET_V2_HISTORY packetRequest = new PACKET_V2_HISTORY();
			packetRequest.Command = 0x22;
			packetRequest.Category = category;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if(packetRecv != null)
			{
				PACKET_V2_HISTORY packetReceive = new PACKET_V2_HISTORY(packetRecv);

				if(packetReceive.Index == packetRequest.Index)
				{
					bRet = true;
				}
			}

			return bRet;
		}
		#endregion

		#region LOG & Command SYS_INFO
        /// <summary>
        /// Completed log messages in arrival order, guarded by objLogLock rather than the comm
        /// lock, so readers can pop messages while an exchange is running.
        /// </summary>
        private Queue<LOGMSG_PACKET> m_queRawLogPackets = new Queue<LOGMSG_PACKET>();

        /// <summary>
        /// Reads the count without taking objLogLock.
        /// </summary>
        public bool LogPacketsAvailable => (m_queRawLogPackets.Count > 0);

        /// <summary>
        /// Holds a message whose Continue flag was set, until a later frame with the same No
        /// completes it.
        /// </summary>
        private LOGMSG_PACKET prev_partial_logpacket = null;
        private object objLogLock = new object();
        /// <summary>
        /// Joins split log messages. Example: No 7 "Mot" with Continue, then No 7 "or on" without
        /// it, queues one message "Motor on". If No 8 arrives instead, "Mot" is queued alone and
        /// unfinished. Frames with Exist false are dropped.
        /// </summary>
        public void PutInRawLogPacketQueue(PACKET_V2_LOGMSG packet)
        {
            if (packet != null && packet.Exist)
            {
                lock (objLogLock)
                {
                    if (prev_partial_logpacket != null)
                    {
                        if (prev_partial_logpacket.No == packet.No)
                        {
                            // The held text goes in front, and the joined packet may itself be
                            // held again if it also has Continue set.
                            packet.Message = prev_partial_logpacket.Message + packet.Message;
                        }
                        else
                        {
                            // keep the unfinished previous log packet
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
        }
        /// <summary>
        /// Returns the oldest message, or null when the queue is empty.
        /// </summary>
        public LOGMSG_PACKET PopRawLogPacketQueue()
        {
            LOGMSG_PACKET ret = null;

            lock (objLogLock)
            {
                if (m_queRawLogPackets.Count > 0)
                {
                    ret = m_queRawLogPackets.Peek();

                    m_queRawLogPackets.Dequeue();
                }
            }

            return ret;
        }

		/// <summary>
		/// Draining pending frames is what fills the log queue when no command exchange is running.
		/// </summary>
		public void ReadAllPackets()
		{
			WaitPackets();
		}

		/// <summary>
		/// Fire-and-forget: any acknowledgement is picked up later as a stray frame.
		/// </summary>
		public bool Command_SetLogLevel(LOGLEVEL level)
		{
			PACKET_V2_LOG packetRequest = new PACKET_V2_LOG();

			packetRequest.Command = 0x11;
			packetRequest.Data = (ushort)level;

			return SendPacket(packetRequest);
		}
		/// <summary>
		/// Both offsets come from one reply, Data in milliseconds and Data2 in seconds; both are
		/// zero on failure.
		/// </summary>
		public bool Command_RequestCurrentTime(out TimeSpan timeOffset_ms, out TimeSpan timeOffset_s)
		{
			PACKET_V2_LOG packetRequest = new PACKET_V2_LOG();

			bool bRet = false;

			packetRequest.Command = 0x12;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_LOG packetReceive = new PACKET_V2_LOG(packetRecv);
				timeOffset_ms = TimeSpan.FromMilliseconds(packetReceive.Data);
				timeOffset_s = TimeSpan.FromSeconds(packetReceive.Data2);

				bRet = true;

			}
			else
			{
				timeOffset_ms = TimeSpan.Zero;
				timeOffset_s = TimeSpan.Zero;
			}

			return bRet;
		}

		/// <summary>
		/// Sent without waiting for an answer, like Command_SetLogLevel.
		/// </summary>
		public bool Command_SayHello()
		{
			PACKET_V2_LOG packetRequest = new PACKET_V2_LOG();

			packetRequest.Command = 0x13;

			return SendPacket(packetRequest);
		}
		#endregion

		#region Memory

		/// <summary>
		/// Blocks are 32 bytes.
		/// </summary>
		public byte MemoryBlockSize => 0x20;

		/// <summary>
		/// The map index goes in the Location field and the reply fills every output; the ref
		/// arguments stay unchanged when no reply arrives within 1000 ms.
		/// </summary>
		public bool Command_Get_Memory_Info(byte index, ref byte location, ref UInt32 address, ref UInt32 length, ref byte maptype, ref string name)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x31;
			packetRequest.Location = index;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, 1000);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);
				location = packetReceive.Location;
				address = packetReceive.Address;
				length = packetReceive.DataLength;
				maptype = packetReceive.MapType;
				name = packetReceive.MapName;

				bRet = true;
			}

			return bRet;
		}
		/// <summary>
		/// The block takes the address, length and data buffer reported by the reply, which may
		/// differ from what was requested.
		/// </summary>
		public bool Command_Memory_Read(byte location, UInt32 address, UInt32 len, ref MEMORY_DATA_BLOCK block)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x32;
			packetRequest.Location = location;
			packetRequest.Address = address;
			packetRequest.DataLength = len;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, 1000);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);
				block.Address = packetReceive.Address;
				block.Length = packetReceive.DataLength;
				block.data = packetReceive.GetBuffer();

				bRet = true;
			}

			return bRet;
		}
		/// <summary>
		/// The enable flag is sent as BitConverter's one-byte form of a bool. The wait is 100000
		/// ms, and only the arrival of a reply is checked.
		/// </summary>
		public bool Command_Memory_WriteEnable(byte location, UInt32 address, UInt32 len, bool bEnable)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x33;
			packetRequest.Location = location;
			packetRequest.Address = address;
			packetRequest.DataLength = len;
			packetRequest.PutBuffer(BitConverter.GetBytes(bEnable));

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest, 100000);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);

				bRet = true;
			}

			return bRet;
		}
		/// <summary>
		/// Only starts the erase; Command_Memory_Erase_Wait is then polled until it reports
		/// completion.
		/// </summary>
		public bool Command_Memory_Erase_Start(byte location, UInt32 address, UInt32 len)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x34;
			packetRequest.Location = location;
			packetRequest.Address = address;
			packetRequest.DataLength = len;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);

				bRet = true;
			}

			return bRet;
		}
		/// <summary>
		/// Completion is signalled by the reply's Address field being 1; bDone is false on any
		/// other value or when no reply arrives.
		/// </summary>
		public bool Command_Memory_Erase_Wait(byte location, out bool bDone)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x35;
			packetRequest.Location = location;
			packetRequest.Address = 0;
			packetRequest.DataLength = 0;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);

				bDone = packetReceive.Address == 1;

				bRet = true;
			}
			else
			{
				bDone = false;
			}

			return bRet;
		}
		/// <summary>
		/// block.data is copied into the request; the reply's contents are not examined.
		/// </summary>
		public bool Command_Memory_Write(byte location, UInt32 address, UInt32 len, MEMORY_DATA_BLOCK block)
		{
			PACKET_V2_MEMORY packetRequest = new PACKET_V2_MEMORY();

			bool bRet = false;

			packetRequest.Command = 0x36;
			packetRequest.Location = location;
			packetRequest.Address = address;
			packetRequest.DataLength = len;
			packetRequest.PutBuffer(block.data);

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MEMORY packetReceive = new PACKET_V2_MEMORY(packetRecv);

				bRet = true;
			}

			return bRet;
		}
		#endregion

		#region CMD_MOTORDBROM

		/// <summary>
		/// All MotorDBROM commands use packet 0x37 and differ by sub-command 1 to 5. Success
		/// requires the echoed SubCmd, and result stays ERROR whenever that check fails.
		/// </summary>
		public bool Command_MotorDBROM_Init(out MOTORDBROM_ACCESS result)
		{
			PACKET_V2_MOTORDBROM packetRequest = new PACKET_V2_MOTORDBROM();
			packetRequest.Command = 0x37;
			packetRequest.SubCmd = 1;

			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			result = MOTORDBROM_ACCESS.ERROR;
			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MOTORDBROM packetResponse = new PACKET_V2_MOTORDBROM(packetRecv);
				if (packetResponse.SubCmd == packetRequest.SubCmd)
				{
					result = (MOTORDBROM_ACCESS)packetResponse.Result;
					bRet = true;
				}
			}

			return bRet;
		}
		public bool Command_MotorDBROM_Is_Ready(out MOTORDBROM_ACCESS result)
		{
			PACKET_V2_MOTORDBROM packetRequest = new PACKET_V2_MOTORDBROM();
			packetRequest.Command = 0x37;
			packetRequest.SubCmd = 2;

			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			result = MOTORDBROM_ACCESS.ERROR;
			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MOTORDBROM packetResponse = new PACKET_V2_MOTORDBROM(packetRecv);
				if (packetResponse.SubCmd == packetRequest.SubCmd)
				{
					result = (MOTORDBROM_ACCESS)packetResponse.Result;
					bRet = true;
				}
			}

			return bRet;
		}
		/// <summary>
		/// The item index is sent in the Address field.
		/// </summary>
		public bool Command_MotorDBROM_WriteItem(ushort index, out MOTORDBROM_ACCESS result)
		{
			PACKET_V2_MOTORDBROM packetRequest = new PACKET_V2_MOTORDBROM();
			packetRequest.Command = 0x37;
			packetRequest.SubCmd = 3;
			packetRequest.Address = index;

			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			result = MOTORDBROM_ACCESS.ERROR;
			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MOTORDBROM packetResponse = new PACKET_V2_MOTORDBROM(packetRecv);
				if (packetResponse.SubCmd == packetRequest.SubCmd)
				{
					result = (MOTORDBROM_ACCESS)packetResponse.Result;
					bRet = true;
				}
			}

			return bRet;
		}
		public bool Command_MotorDBROM_WriteDone(out MOTORDBROM_ACCESS result)
		{
			PACKET_V2_MOTORDBROM packetRequest = new PACKET_V2_MOTORDBROM();
			packetRequest.Command = 0x37;
			packetRequest.SubCmd = 4;

			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			result = MOTORDBROM_ACCESS.ERROR;
			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MOTORDBROM packetResponse = new PACKET_V2_MOTORDBROM(packetRecv);
				if (packetResponse.SubCmd == packetRequest.SubCmd)
				{
					result = (MOTORDBROM_ACCESS)packetResponse.Result;
					bRet = true;
				}
			}

			return bRet;
		}
		/// <summary>
		/// Returns the drive's reported address and value along with the access result; all outputs
		/// keep their defaults on failure.
		/// </summary>
		public bool Command_MotorDBROM_ReadItem(ushort index, out MOTORDBROM_ACCESS result, out ushort address, out UInt32 value)
		{
			PACKET_V2_MOTORDBROM packetRequest = new PACKET_V2_MOTORDBROM();
			packetRequest.Command = 0x37;
			packetRequest.SubCmd = 5;
			packetRequest.Address = index;

			PACKET_V2_BASE packetRecv;
			bool bRet = false;

			result = MOTORDBROM_ACCESS.ERROR;
			address = 0;
			value = 0;
			packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_MOTORDBROM packetResponse = new PACKET_V2_MOTORDBROM(packetRecv);
				if (packetResponse.SubCmd == packetRequest.SubCmd)
				{
					result = (MOTORDBROM_ACCESS)packetResponse.Result;
					address = packetResponse.Address;
					value = packetResponse.Value;
					bRet = true;
				}
			}

			return bRet;
		}


		#endregion

		#region Object

		/// <summary>
		/// objinfo is set to the default value both when no reply arrives and when the reply names
		/// another ID.
		/// </summary>
		public bool Command_ReadMotionObject_Info(UInt16 objID, out MOBJINFO objinfo)
		{
			PACKET_V2_OBJINFO packetRequest = new PACKET_V2_OBJINFO();
			packetRequest.Command = 0x50;
			packetRequest.ID = objID;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_OBJINFO packetResponse = new PACKET_V2_OBJINFO(packetRecv);

				if (objID == packetResponse.ID)
				{
					objinfo = packetResponse.ObjectInfo;
					bRet = true;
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

			return bRet;
		}

		/// <summary>
		/// value keeps its input when the reply is missing or names another ID.
		/// </summary>
		public bool Command_ReadObject(UInt16 objID, ref int value)
		{
			PACKET_V2_OBJECT packetRequest = new PACKET_V2_OBJECT();
			packetRequest.Command = 0x51;
			packetRequest.ID = objID;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
			if (packetRecv != null)
			{
				PACKET_V2_OBJECT packetResponse = new PACKET_V2_OBJECT(packetRecv);

				if (objID == packetResponse.ID)
				{
					value = packetResponse.Value;
					bRet = true;
				}
			}

			return bRet;
		}
		/// <summary>
		/// Returns false both on a missing or mismatched reply and on a rejected write. A result of
		/// 0 with false means no matching reply, while a nonzero result is the drive's reason.
		/// </summary>
		public bool Command_WriteObject(UInt16 objID, int value, out byte result)
		{
			PACKET_V2_OBJECT packetRequest = new PACKET_V2_OBJECT();
			packetRequest.Command = 0x52;
			packetRequest.ID = objID;
			packetRequest.Value = value;

			bool bRet = false;

			PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);

			result = 0;
			if (packetRecv != null)
			{
				PACKET_V2_OBJECT packetResponse = new PACKET_V2_OBJECT(packetRecv);

				if (objID == packetResponse.ID)
				{
					result = packetResponse.Result;
					bRet = (result == (byte)OBJWRITE_RESULT.RESULT_OK);
				}
			}

			return bRet;
		}
		/// <summary>
		/// Fire-and-forget: true only means the packet was sent.
		/// </summary>
		public bool Command_ResetObject(UInt16 objID)
		{
			PACKET_V2_OBJECT packetRequest = new PACKET_V2_OBJECT();
			packetRequest.Command = 0x53;
			packetRequest.ID = objID;

			return (SendPacket(packetRequest));
		}
		/// <summary>
		/// Returns an empty string for RESULT_OK and for any code outside the enum.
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
		#endregion

		#region Watch
		/// <summary>
		/// A null pack returns false without sending; otherwise the pack's ID buffer is sent and
		/// its values are replaced from the reply.
		/// </summary>
		public bool Command_WatchObjects(ref WatchObjectPack watchobjs)
		{
			bool bRet = false;

			if(watchobjs != null)
			{
				PACKET_V2_WATCH packetRequest = new PACKET_V2_WATCH();
				packetRequest.Command = 0x5F;
				packetRequest.WriteObjectIDBuffer(watchobjs.BufferID);

				PACKET_V2_BASE packetRecv = SendAndWaitPacket(packetRequest);
				if (packetRecv != null)
				{
					PACKET_V2_WATCH packetResponse = new PACKET_V2_WATCH(packetRecv);

					watchobjs.UpdateBufferValue(packetResponse.GetValues());
					bRet = true;
				}
			}

			return bRet;
		}
		#endregion
	}
}
