/*
 * Implements the EtherCAT side of a device connection. It builds the comparator used to pick a
 * model description, then loads from that description's XML the control word, status word and I/O
 * bit names and the modes of operation. It also gathers identity data for display. ReadStatus is
 * called repeatedly while monitoring; each call polls the watched objects, derives the state
 * machine status and sync type, and switches the current mode of operation when the device reports
 * a new one. At most once a second it also refreshes per-port link and error counters.
 * InitializeReadStatus must run before network status updates are enabled, because it creates the
 * port status objects.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using USB_VCP;

namespace NetworkModule
{
	public class VCPComm_EtherCAT : IVCPComm_Network, IVCPComm_Base
	{
		public const string MY_NETWORK_NAME = "EtherCAT";
		public const string MY_NETWORK_TYPE = "ECAT";

		/// <summary>
		/// These values are matched against the low nibble of AlStatus and compared numerically, so
		/// BOOT (3) sorts between PREOP (2) and SAFEOP (4).
		/// </summary>
		public const byte ECM_BOOT = 0x03;
		public const byte ECM_INIT = 0x01;
		public const byte ECM_PREOP = 0x02;
		public const byte ECM_SAFEOP = 0x04;
		public const byte ECM_OP = 0x08;

		/// <summary>
		/// EtherCAT state machine states as Status_ESM reports them (the ECM_* values).
		/// </summary>
		public enum ESM_STATUS
		{
			OP = ECM_OP,
		}

		public const ushort ECATOBJID_DEVICENAME = 0x1008;
		public const ushort ECATOBJID_HARDWAREVERSION = 0x1009;
		public const ushort ECATOBJID_SOFTWAREVERSION = 0x100A;
		public const ushort ECATOBJID_STOREPARAMETER = 0x1010;
		public const ushort ECATOBJID_RESTOREPARAMETER = 0x1011;
		public const ushort ECATOBJID_IDENTITY = 0x1018;

		public const ushort ECATOBJID_RXPDO_ASSIGN = 0x1C12;
		public const ushort ECATOBJID_TXPDO_ASSIGN = 0x1C13;

		#region Network Infomation

		public string NETWORK_NAME { get { return MY_NETWORK_NAME; } }
		public string NETWORK_TYPE { get { return MY_NETWORK_TYPE; } }

		public IVCPComm Comm { get; }

		//Base ModelDescription
		public string[] ControlWordBase { get; private set; }
		public string[] StatusWordBase { get; private set; }
		public string[] DigitalInputsBase { get; private set; }
		public string[] DigitalOutputsBase { get; private set; }

		// Network Objects
		public StorageEtherCATObjects ECATObjects { get; private set; }

		/// <summary>
		/// Both capability flags report false when no comm is attached, instead of throwing.
		/// </summary>
		public bool isCMD_Available_EtherCATRegister
		{
			get
			{
				if (Comm == null)
					return false;
				return Comm.isCMD_Available_EtherCATRegister;
			}
		}
		public bool isCMD_Available_EtherCATPacketTiming
		{
			get
			{
				if (Comm == null)
					return false;
				return Comm.isCMD_Available_PacketTiming;
			}
		}

		/// <summary>
		/// Passed by ref to each watch call and updated in place; UpdateModeOfOp also replaces the
		/// set of objects it watches.
		/// </summary>
		public ECATMonitorPack MonitorStatus = new ECATMonitorPack();
		public List<ECATModeOP> SupportedECATModeOPList;
		#endregion


		#region Constructor
		public VCPComm_EtherCAT(IVCPComm comm)
		{
			this.Comm = comm;
			this.ECATObjects = new StorageEtherCATObjects(Comm);
		}

		public bool CheckNetworkFeatures()
		{
			Comm.CheckFeatures();
			Comm.CheckEtherCATFeatures();

			return true;
		}
		/// <summary>
		/// Uses cached object values when the storage has them, and otherwise reads the three
		/// objects from the device. A missing object only leaves its entry out, so the result holds
		/// from zero to five entries.
		/// </summary>
		public Dictionary<string, string> LoadNetworkInfo(bool bRefreshData)
		{
			Dictionary<string, string> infos = new Dictionary<string, string>();
			string title, value;
			EtherCATObjectBase objname, objvendorid, objswver;

			if (ECATObjects.ValueLoaded)
			{
				objname = ECATObjects.FindEtherCATObject(ECATOBJID_DEVICENAME);
				objvendorid = ECATObjects.FindEtherCATObject(ECATOBJID_IDENTITY, 2);
				objswver = ECATObjects.FindEtherCATObject(ECATOBJID_SOFTWAREVERSION);
			}
			else
			{
				objname = ECATObjects.LoadEtherCATObjectfromDevice(ECATOBJID_DEVICENAME, 0);
				objvendorid = ECATObjects.LoadEtherCATObjectfromDevice(ECATOBJID_IDENTITY, 2);
				objswver = ECATObjects.LoadEtherCATObjectfromDevice(ECATOBJID_SOFTWAREVERSION, 0);
			}

			if (objname != null)
			{
				title = Properties.Resources.KEYWORD_INFO_MODELNAME;
				value = objname.ToString();
				infos.Add(title, value);
			}
			if (objvendorid != null)
			{
				title = Properties.Resources.KEYWORD_INFO_TYPE;
				value = objvendorid.ToHexString();
				infos.Add(title, value);
			}
			if (objswver != null)
			{
				title = Properties.Resources.KEYWORD_INFO_VERSION;
				value = objswver.ToString();
				infos.Add(title, value);
			}
			// Register reads are tried only while connected and when the device supports them;
			// each 2-byte value is shown as an unsigned decimal.
			if (Comm.IsConnected && Comm.isCMD_Available_EtherCATRegister)
			{
				byte[] bytes;
				if (Comm.Command_ECAT_ReadECATRegister(0x0010, 2, out bytes))
				{
					// nodeID - 0x0010 : Physical Address
					title = Properties.Resources.KEYWORD_INFO_PHYSICALADDR;
					value = BitConverter.ToUInt16(bytes, 0).ToString();
					infos.Add(title, value);
				}
				if (Comm.Command_ECAT_ReadECATRegister(0x0012, 2, out bytes))
				{
					// nodeID - 0x0012 : Configured station alias
					title = Properties.Resources.KEYWORD_INFO_CSA;
					value = BitConverter.ToUInt16(bytes, 0).ToString();
					infos.Add(title, value);
				}
			}

			return infos;
		}

		/// <summary>
		/// For the first protocol the comparator is built from five object reads. A read that fails
		/// or returns a nonzero error code leaves its field at the empty or zero default. The
		/// second protocol supplies its own comparator, and any other comm type gets null.
		/// </summary>
		public ModelDescCompare GetModelComparator()
		{
			if (Comm is VCPComm_V1)
			{
				string devicename = "";
				uint vendorid = 0;
				uint productcode = 0;
				string hwver = "";
				string swver = "";

				byte[] buffer;
				ushort errorcode;
				if (Comm.Command_ECAT_ReadObjectBuffer(ECATOBJID_DEVICENAME, 0, out buffer, out errorcode) && errorcode == 0)
					devicename = Encoding.Default.GetString(buffer).Replace("\0", string.Empty);
				if (Comm.Command_ECAT_ReadObjectBuffer(ECATOBJID_IDENTITY, 1, out buffer, out errorcode) && errorcode == 0)
					vendorid = BitConverter.ToUInt32(buffer, 0);
				if (Comm.Command_ECAT_ReadObjectBuffer(ECATOBJID_IDENTITY, 2, out buffer, out errorcode) && errorcode == 0)
					productcode = BitConverter.ToUInt32(buffer, 0);
				if (Comm.Command_ECAT_ReadObjectBuffer(ECATOBJID_HARDWAREVERSION, 0, out buffer, out errorcode) && errorcode == 0)
					hwver = Encoding.Default.GetString(buffer).Replace("\0", string.Empty);
				if (Comm.Command_ECAT_ReadObjectBuffer(ECATOBJID_SOFTWAREVERSION, 0, out buffer, out errorcode) && errorcode == 0)
					swver = Encoding.Default.GetString(buffer).Replace("\0", string.Empty);

				// For example, a software version "V1.2.3" becomes {1, 2, 3}.
				uint[] version = ConvertVersionToArray(swver);
				return new ModelDescCompare() { network = MY_NETWORK_NAME, devicename = devicename, vendorid = vendorid, productcode = productcode, hwver = hwver, swver = version };
			}
			else if(Comm is VCPComm_V2)
			{
				return Comm.GetModelComparator();
			}

			return null;
		}
		/// <summary>
		/// Returns false only for a null description. A description without a network node still
		/// returns true, but the bit arrays and the mode list are left untouched.
		/// </summary>
		public bool LoadModelDescription(ModelDescription modeldesc)
		{
			if (modeldesc == null)
				return false;

			if (modeldesc.NetworkFunction != null)
				LoadEtherCATDesc(modeldesc.NetworkFunction);

			return true;
		}
		/// <summary>
		/// Each base array is sized by the number of Bit nodes found. An absent section therefore
		/// yields an empty array, and every mode's overrides for that section are dropped.
		/// </summary>
		private void LoadEtherCATDesc(XmlNode nodeNetwork)
		{
			XmlNodeList nodelistCWBit = nodeNetwork.SelectNodes("ECATMonitoring/ControlWord/Bit");
			ControlWordBase = new string[nodelistCWBit.Count];
			for (int j = 0; j < nodelistCWBit.Count; j++)
			{
				ControlWordBase[j] = nodelistCWBit[j].InnerText;
			}

			XmlNodeList nodelistSWBit = nodeNetwork.SelectNodes("ECATMonitoring/StatusWord/Bit");
			StatusWordBase = new string[nodelistSWBit.Count];
			for (int j = 0; j < nodelistSWBit.Count; j++)
			{
				StatusWordBase[j] = nodelistSWBit[j].InnerText;
			}

			XmlNodeList nodelistDIBit = nodeNetwork.SelectNodes("ECATMonitoring/DigitalInputs/Bit");
			DigitalInputsBase = new string[nodelistDIBit.Count];
			for (int j = 0; j < nodelistDIBit.Count; j++)
			{
				DigitalInputsBase[j] = nodelistDIBit[j].InnerText;
			}

			XmlNodeList nodelistDOBit = nodeNetwork.SelectNodes("ECATMonitoring/DigitalOutputs/Bit");
			DigitalOutputsBase = new string[nodelistDOBit.Count];
			for (int j = 0; j < nodelistDOBit.Count; j++)
			{
				DigitalOutputsBase[j] = nodelistDOBit[j].InnerText;
			}

			XmlNodeList nodelistModeOP = nodeNetwork.SelectNodes("ECATMonitoring/ModeOP");
			SupportedECATModeOPList = new List<ECATModeOP>();

			for (int i = 0; i < nodelistModeOP.Count; i++)
			{
				ECATModeOP EcatModeOP = new ECATModeOP();

				// A missing or unparsable value attribute leaves No at 0, which is the number
				// UpdateModeOfOp falls back to.
				var attribute_no = nodelistModeOP[i].Attributes["value"];
				EcatModeOP.No = 0;
				if (attribute_no != null)
				{
					int.TryParse(attribute_no.Value, out EcatModeOP.No);
				}

				var attribute_name = nodelistModeOP[i].Attributes["name"];
				EcatModeOP.Name = "";
				if (attribute_name != null)
					EcatModeOP.Name = attribute_name.Value;

				//read ControlWordBase
				EcatModeOP.NewControlWord = new string[ControlWordBase.Length];
				// NewControlWord has one slot per base bit, and only Bit nodes with an in-range
				// "no" attribute fill a slot; the rest stay null. With 16 base bits, no="3" sets
				// slot 3, while no="16" or no="x" is ignored.
				XmlNodeList nodelistModeOp_ControlWordBit = nodelistModeOP[i].SelectNodes("ControlWord/Bit");
				if (nodelistModeOp_ControlWordBit != null)
				{
					foreach (XmlNode cw in nodelistModeOp_ControlWordBit)
					{
						var attribute_index = cw.Attributes["no"];
						if (attribute_index != null)
						{
							int index;
							if (int.TryParse(attribute_index.Value, out index) && index >= 0 && index < ControlWordBase.Length)
							{
								EcatModeOP.NewControlWord[index] = cw.InnerText;
							}
						}
					}
				}

				//read StatusWordBase
				EcatModeOP.NewStatusWord = new string[StatusWordBase.Length];
				// Follows the same in-range rule as the control word, measured against
				// StatusWordBase.
				XmlNodeList nodelistModeOp_StatusWordBit = nodelistModeOP[i].SelectNodes("StatusWord/Bit");
				if (nodelistModeOp_StatusWordBit != null)
				{
					foreach (XmlNode cw in nodelistModeOp_StatusWordBit)
					{
						var attribute_index = cw.Attributes["no"];
						if (attribute_index != null)
						{
							int index;
							if (int.TryParse(attribute_index.Value, out index) && index >= 0 && index < StatusWordBase.Length)
							{
								EcatModeOP.NewStatusWord[index] = cw.InnerText;
							}
						}
					}
				}

				// Each OBJMonitor needs all four attributes: index is parsed as hexadecimal, sub
				// as decimal, and hex and cmd as booleans. If any attribute is missing or fails to
				// parse, the exception is caught and that slot stays null, so MonitorObjects can
				// contain null entries.
				XmlNodeList nodelistModeOp_OBJMonitor = nodelistModeOP[i].SelectNodes("OBJMonitor");
				if (nodelistModeOp_OBJMonitor != null)
				{
					EcatModeOP.MonitorObjects = new ECATOBJECT_MONITOR[nodelistModeOp_OBJMonitor.Count];

					for (int j = 0; j < nodelistModeOp_OBJMonitor.Count; j++)
					{
						var attribute_index = nodelistModeOp_OBJMonitor[j].Attributes["index"];
						var attribute_sub = nodelistModeOp_OBJMonitor[j].Attributes["sub"];
						var attribute_hex = nodelistModeOp_OBJMonitor[j].Attributes["hex"];
						var attribute_cmd = nodelistModeOp_OBJMonitor[j].Attributes["cmd"];

						ushort index;
						byte sub;
						bool hex, bcmd;
						string display = nodelistModeOp_OBJMonitor[j].InnerText;

						try
						{
							index = Convert.ToUInt16(attribute_index.Value, 16);
							sub = Convert.ToByte(attribute_sub.Value);
							hex = Convert.ToBoolean(attribute_hex.Value);
							bcmd = Convert.ToBoolean(attribute_cmd.Value);
						}
						catch(Exception)
						{
							continue;
						}

						EcatModeOP.MonitorObjects[j] = new ECATOBJECT_MONITOR(index, sub, hex, bcmd, display);
					}
				}

				SupportedECATModeOPList.Add(EcatModeOP);
			}
		}

		/// <summary>
		/// Clears the object values held in ECATObjects.
		/// </summary>
		public void StorageReset()
		{
			ECATObjects.Reset();
		}

		/// <summary>
		/// The pattern allows an optional letter prefix, then up to four dot-separated numbers,
		/// then any trailing text. Groups 2 to 5 are read in order and the first empty one stops
		/// the loop, so "2.10 beta" gives {2, 10}. A string that does not match gives an empty
		/// array.
		/// </summary>
		public static uint[] ConvertVersionToArray(string version)
		{
			List<uint> versions = new List<uint>();

			Regex regex = new Regex(@"^([a-zA-Z]*)[\. ]?(\d+)(?:\.+(\d+))?(?:\.+(\d+))?(?:\.+(\d+))?\s?(.+)?$");
			Match match = regex.Match(version);
			if (match.Success)
			{
				for (int i = 2; i <= 5; i++)
				{
					uint tmp;
					if (match.Groups[i].Value == null || !uint.TryParse(match.Groups[i].Value, out tmp))
						break;
					versions.Add(tmp);
				}
			}

			return versions.ToArray();
		}
		/// <summary>
		/// Reverses ConvertVersionToArray for display: {1, 2, 3} becomes "1.2.3", and an empty
		/// array becomes an empty string.
		/// </summary>
		public static string ConvertVersionToString(uint[] version)
		{
			string tmp = "";
			if (version.Length > 0)
			{
				tmp = version[0].ToString();
				for (int i = 1; i < version.Length; i++)
				{
					tmp += string.Format(".{0}", version[i]);
				}
			}
			return tmp;
		}
		#endregion

		#region Network Monitoring
		public event EventHandler<ECATModeOPArgs> ModeOfOperationDisplayChanged;

		public ECATModeOP CurrentECATModeOP { get; private set; }

		public byte Status_ESM { get; private set; }
		public byte Status_ESM_backup { get; private set; }
		public byte Status_SyncType { get; private set; }
		public bool NetworkBusy { get { return (Status_ESM == ECM_SAFEOP || Status_ESM == ECM_OP); } }

		public bool bUpdateECATNetworkStatus { get; set; }
		public byte PUEStatus_Error { get; private set;}
		public byte PUEStatus_PDI { get; private set;}
		public ECATPortStatus Port0Status { get; private set; }
		public ECATPortStatus Port1Status { get; private set; }

		private DateTime m_timeNetworkStatusUpdate;
		/// <summary>
		/// Starts at 127, so the first successful watch calls UpdateModeOfOp unless the device
		/// itself reports 127.
		/// </summary>
		private sbyte m_Mode_Dp_backup = 127;
		/// <summary>
		/// Sets the first network status read to run immediately and creates fresh port status
		/// objects, which ReadECATNetworkStatus then updates in place.
		/// </summary>
		public void InitializeReadStatus()
		{
			m_timeNetworkStatusUpdate = DateTime.Now;
			PUEStatus_Error = PUEStatus_PDI = 0;
			Port0Status = new ECATPortStatus();
			Port1Status = new ECATPortStatus();
		}
		/// <summary>
		/// Does nothing while disconnected; on each call the monitor read runs before the network
		/// status read.
		/// </summary>
		public void ReadStatus()
		{
			if (Comm.IsConnected)
			{
				ReadECATMonitorStatus();
				ReadECATNetworkStatus();
			}
		}
		private void ReadECATMonitorStatus()
		{
			if(Comm.Command_ECAT_WatchObjects(ref MonitorStatus))
			{
				// Only the low four bits of AlStatus are kept as the state.
				Status_ESM = (byte)(MonitorStatus.AlStatus & 0x0F);

				byte[] buffer;
				ushort errorcode;
				// The sync type is re-read when the state reaches SAFEOP or OP from SAFEOP or
				// below. PREOP (2) to SAFEOP (4) and SAFEOP (4) to OP (8) both trigger a read,
				// while staying in OP does not. Because the backup starts at 0, the first poll in
				// SAFEOP or OP also reads it.
				if (Status_ESM >= ECM_SAFEOP && Status_ESM_backup <= ECM_SAFEOP)
				{
					if (Comm.Command_ECAT_ReadObjectBuffer(0x1C32, 1, out buffer, out errorcode) && errorcode == 0)
					{
						// Only the low byte of the 16-bit value is kept.
						this.Status_SyncType = (byte)BitConverter.ToUInt16(buffer, 0);
					}
				}
				Status_ESM_backup = Status_ESM;

				if (m_Mode_Dp_backup != MonitorStatus.ModeofDp)
				{
					m_Mode_Dp_backup = (sbyte)MonitorStatus.ModeofDp;
					UpdateModeOfOp();
				}
			}
		}
		/// <summary>
		/// Does nothing when no modes were loaded. An unknown mode number falls back to the entry
		/// numbered 0. If that entry is also absent, the current mode and the watched objects
		/// become null, and the event is still raised with a null mode.
		/// </summary>
		private void UpdateModeOfOp()
		{
			if (SupportedECATModeOPList != null && SupportedECATModeOPList.Count > 0)
			{
				ECATModeOP newMode = SupportedECATModeOPList.Find(md => md.No == MonitorStatus.ModeofDp);
				if (newMode == null)
					newMode = SupportedECATModeOPList.Find(md => md.No == 0);

				CurrentECATModeOP = newMode;
				MonitorStatus.AssignNewObjects(newMode == null ? null : newMode.MonitorObjects);

				if (ModeOfOperationDisplayChanged != null)
					ModeOfOperationDisplayChanged(this, new ECATModeOPArgs() { mode = newMode });
			}
		}
		private void ReadECATNetworkStatus()
		{
			// Runs only when enabled and at most once a second. The next time is pushed forward
			// even when a register read fails, so a failure is retried one second later.
			if (bUpdateECATNetworkStatus && m_timeNetworkStatusUpdate < DateTime.Now)
			{
				if (Comm.Command_ECAT_ReadECATRegister(0x0110, 2, out byte[] bytes110) &&
					Comm.Command_ECAT_ReadECATRegister(0x0300, 20, out byte[] bytes300))
				{
					// Offsets 0x0C and 0x0D of the 20-byte block from 0x0300 are kept here, and
					// the whole block is also passed to both ports for their error counters.
					this.PUEStatus_Error = bytes300[0x0C];
					this.PUEStatus_PDI = bytes300[0x0D];

					Port0Status.Update(0, bytes110[0], bytes110[1], bytes300);
					Port1Status.Update(1, bytes110[0], bytes110[1], bytes300);
				}

				m_timeNetworkStatusUpdate = DateTime.Now.AddSeconds(1);
			}

		}

		#endregion

	}

	/// <summary>
	/// One mode of operation from the description: its number, display name, per-bit override names
	/// and the objects to watch while it is active.
	/// </summary>
	public class ECATModeOP
	{
		public int No;
		public string Name;
		public string[] NewControlWord;
		public string[] NewStatusWord;
		public ECATOBJECT_MONITOR[] MonitorObjects;
	}
	public class ECATModeOPArgs : EventArgs
	{
		public ECATModeOP mode;
	}

	/// <summary>
	/// Holds one port's link state and error counters; every value stays false or zero until Update
	/// is called with a port number below 4.
	/// </summary>
	public class ECATPortStatus
	{
		private bool bLinkStatus, bLoopStatus, bCommStatus;
		private byte nErrLinkLost, nErrInvalid, nErrRxError, nErrFowarded;
		public bool Link { get { return bLinkStatus; } }
		public bool Loop { get { return bLoopStatus; } }
		public bool Comm { get { return bCommStatus; } }
		public byte LinkLost { get { return nErrLinkLost; } }
		public byte Invalid { get { return nErrInvalid; } }
		public byte RxError { get { return nErrRxError; } }
		public byte Fowarded { get { return nErrFowarded; } }

		public ECATPortStatus()
		{
			bLinkStatus = bLoopStatus = bCommStatus = false;
			nErrLinkLost = nErrInvalid = nErrRxError = nErrFowarded = 0;
		}

		/// <summary>
		/// For port 1, Link is bit 5 of regDLStaMask0, and Loop and Comm are bits 2 and 3 of
		/// regDLStaMask1. Invalid and RxError are regRxErr[2] and [3], Fowarded is regRxErr[9] and
		/// LinkLost is regRxErr[0x11]. Port 3 reaches regRxErr[0x13], so the array needs at least
		/// 20 bytes.
		/// </summary>
		public void Update(byte nPortNo, byte regDLStaMask0, byte regDLStaMask1, byte []regRxErr)
		{
			if(nPortNo < 4)
			{
				bLinkStatus = (regDLStaMask0 & (1 << (4 + nPortNo))) != 0;
				// Loop and Comm for port n are bits 2n and 2n+1 of the high byte.
				bLoopStatus = (regDLStaMask1 & (1 << (0 + nPortNo * 2))) != 0;
				bCommStatus = (regDLStaMask1 & (1 << (1 + nPortNo * 2))) != 0;
				nErrLinkLost = regRxErr[0x10 + nPortNo];
				nErrInvalid = regRxErr[0 + nPortNo * 2];
				nErrRxError = regRxErr[1 + nPortNo * 2];
				nErrFowarded = regRxErr[8 + nPortNo];
			}
		}
	}

	/// <summary>
	/// Synchronization type of 0x1C32 sub 1 (the monitor shows 1 as SM Event and 2 as DC Sync).
	/// </summary>
	public enum ESM_SYNC_MODE
	{
		DCSync = 2,
	}
}
