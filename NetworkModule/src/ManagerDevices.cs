/*
 * Manages one connected device over a USB virtual COM port through a singleton created on first
 * access. ConnectVCP opens the port with the first protocol and tries the second only when
 * verification fails. It then checks the network type, finds a matching model description and
 * builds a DevicePOS. Two background threads poll the current device, one for status and one for
 * logs. Each thread copies m_Device into a local first, because the comm-closed handler can clear
 * it at any time. Close shuts the device before stopping both threads, and the finalizer also
 * calls it.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using USB_VCP;

namespace NetworkModule
{
	public class ManagerDevices
	{
		#region Singleton
		/// <summary>
		/// Created on the first read of Instance; the constructor is protected, so only that getter
		/// or a subclass makes one.
		/// </summary>
		private static ManagerDevices _instance = null;
		#endregion

		private readonly Logger m_Logger;
		private DevicePOS m_Device;
		private Thread m_threadReadStatus;
		/// <summary>
		/// m_bRunningThreadReadStatus is the loop condition of the status thread, while
		/// m_bPauseReadingStatus only skips reads and leaves the thread running.
		/// </summary>
		private bool m_bRunningThreadReadStatus, m_bPauseReadingStatus;

		private Thread m_threadLogCollector;
		private bool m_bRunningThreadLogCollector;

		#region Singleton Implementation
		protected ManagerDevices()
		{
			m_Logger = LogManager.GetLogger("VCPManager");
		}

		~ManagerDevices()
		{
			Close();
		}

		public static ManagerDevices Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ManagerDevices();
				}

				return _instance;
			}
		}
		#endregion

		public DevicePOS Device { get { return m_Device; } }

		/// <summary>
		/// Only FAIL_VERIFY_CONNECTION from the first protocol leads to a second attempt. A port
		/// that cannot be opened, an unknown network or a missing description is returned as is,
		/// and V2 is not tried.
		/// </summary>
		public CONNECT_RESULT ConnectVCP(string sPortName)
		{
			CONNECT_RESULT nRes = ConnectVCPV1(sPortName);
			if (nRes == CONNECT_RESULT.FAIL_VERIFY_CONNECTION)
				nRes = ConnectVCPV2(sPortName);

			return nRes;
		}
		private CONNECT_RESULT ConnectVCPV1(string sPortName)
		{
			// Each attempt builds its own comm object; the caller gets only a result code, and
			// Device holds the connection on success.
			VCPComm_V1 comm = new VCPComm_V1();
			if (comm.Connect(sPortName) == false)
			{
				m_Logger.Fatal("Failed to open Port ({0}).", sPortName);
				return CONNECT_RESULT.FAIL_CONNECT_PORT;
			}
			//test communication
			if (comm.Verify_Communication() == false)
			{
				comm.Close();
				return CONNECT_RESULT.FAIL_VERIFY_CONNECTION;
			}
			m_Logger.Fatal("VCP V1 connected.");

			//read network type
			IVCPComm_Network netFunc = null;
			string networktype;
			// The first protocol reports the network type as a string, and only MY_NETWORK_TYPE is
			// accepted; any other value closes the port.
			if (comm.Command_GetNetworkType(out networktype))
			{
				if (networktype.Equals(VCPComm_EtherCAT.MY_NETWORK_TYPE))
				{
					netFunc = new VCPComm_EtherCAT(comm);
				}
				else
				{
					comm.Close();
					return CONNECT_RESULT.UNKNOWN_NETWORK;
				}
			}
			else
			{
				comm.Close();
				return CONNECT_RESULT.FAIL_READ_NETWORK_TYPE;
			}

			// Every branch that leaves netFunc null has already returned, so the comparator here
			// always comes from the EtherCAT handler.
			ModelDescription modeldesc = ModelDescription.FindModelDesc(netFunc != null ? netFunc.GetModelComparator() : new ModelDescCompare());
			if (modeldesc != null)
			{
				m_Logger.Fatal("Model desc file: {0}", Path.GetFileName(modeldesc.FileName));
				if (netFunc != null)
					netFunc.LoadModelDescription(modeldesc);
			}

			if (modeldesc == null)
			{
				comm.Close();
				return CONNECT_RESULT.NO_MODEL_DESC_FILE;
			}

			// m_Device is replaced only after every check passes; each failure path closes comm
			// itself before returning.
			m_Device = new DevicePOS(comm, netFunc, modeldesc);
			m_Device.CommClosed += Device_CommClosed;

			m_Device.Comm.Command_SayHello();
			return CONNECT_RESULT.SUCCESS;
		}
		private CONNECT_RESULT ConnectVCPV2(string sPortName)
		{
			VCPComm_V2 comm = new VCPComm_V2();
			if (comm.Connect(sPortName) == false)
			{
				m_Logger.Fatal("Failed to open Port ({0}).", sPortName);
				return CONNECT_RESULT.FAIL_CONNECT_PORT;
			}
			//test communication
			if (comm.Verify_Communication() == false)
			{
				comm.Close();
				return CONNECT_RESULT.FAIL_VERIFY_CONNECTION;
			}
			m_Logger.Fatal("VCP V2 connected.");

			//read network type
			IVCPComm_Network netFunc = null;
			uint networktype;
			// The second protocol reports the network type as a number, and only 6 is mapped to
			// the EtherCAT handler.
			if (comm.Command_GetDeviceInfo(PACKET_V2_COMM.INFO_TYPE.NETWORK_TYPE, out networktype))
			{
				if (networktype == 6)
				{
					netFunc = new VCPComm_EtherCAT(comm);
				}
				else
				{
					comm.Close();
					return CONNECT_RESULT.UNKNOWN_NETWORK;
				}
			}
			else
			{
				comm.Close();
				return CONNECT_RESULT.FAIL_READ_NETWORK_TYPE;
			}

			ModelDescription modeldesc = ModelDescription.FindModelDesc(netFunc != null ? netFunc.GetModelComparator() : new ModelDescCompare());
			if (modeldesc != null)
			{
				m_Logger.Fatal("Model desc file: {0}", Path.GetFileName(modeldesc.FileName));
				if (netFunc != null)
					netFunc.LoadModelDescription(modeldesc);
			}

			if (modeldesc == null)
			{
				comm.Close();
				return CONNECT_RESULT.NO_MODEL_DESC_FILE;
			}

			m_Device = new DevicePOS(comm, netFunc, modeldesc);
			m_Device.CommClosed += Device_CommClosed;

			m_Device.Comm.Command_SayHello();
			return CONNECT_RESULT.SUCCESS;
		}

		public event EventHandler DeviceDisconnected;
		/// <summary>
		/// The event is raised before m_Device is cleared, so handlers can still read Device during
		/// the notification.
		/// </summary>
		protected void Device_CommClosed(object sender, EventArgs e)
		{
			if (DeviceDisconnected != null)
				DeviceDisconnected(this, new EventArgs());
			m_Device = null;
		}

		/// <summary>
		/// The device is closed first, then both polling threads are stopped; each stop waits at
		/// most one second for its thread to end.
		/// </summary>
		public void Close()
		{
			if (m_Device != null)
			{
				m_Device.Close();
			}
			m_Device = null;

			StopReadStatus();
			StopLogCollector();
		}

		#region Periodical Monitoring
		public bool PauseReadingStatus { get { return m_bPauseReadingStatus; } set { m_bPauseReadingStatus = value; } }
		/// <summary>
		/// The flag is set before the liveness check, so a repeated call while the thread is alive
		/// keeps it running and does not start a second one. The method always returns true.
		/// </summary>
		public bool StartReadStatus()
		{
			m_bRunningThreadReadStatus = true;
			if (m_threadReadStatus == null || !m_threadReadStatus.IsAlive)
			{
				m_threadReadStatus = new Thread(ReadStatus) { Name = "threadReadStatus", IsBackground = true };
				m_threadReadStatus.Start();
			}

			return true;
		}
		public void StopReadStatus()
		{
			m_bRunningThreadReadStatus = false;
			if (m_threadReadStatus != null && m_threadReadStatus.IsAlive)
			{
				m_threadReadStatus.Join(1000);
			}
			m_threadReadStatus = null;
		}

		/// <summary>
		/// Reads m_Device once per cycle into a local, so Device_CommClosed clearing the field
		/// cannot produce a null between the check and the call. It polls every 100 ms.
		/// </summary>
		private void ReadStatus()
		{
			while (m_bRunningThreadReadStatus)
			{
				DevicePOS device = m_Device;
				if (!m_bPauseReadingStatus && device != null)
				{
					device.ReadStatus();
				}
				Thread.Sleep(100);
			}
		}
		#endregion

		#region Log Collector
		public void StartLogCollector()
		{
			m_bRunningThreadLogCollector = true;
			if (m_threadLogCollector == null || !m_threadLogCollector.IsAlive)
			{
				m_threadLogCollector = new Thread(CollectLogs) { Name = "threadLogCollector", IsBackground = true };
				m_threadLogCollector.Start();
			}
		}
		public void StopLogCollector()
		{
			m_bRunningThreadLogCollector = false;
			if (m_threadLogCollector != null && m_threadLogCollector.IsAlive)
			{
				m_threadLogCollector.Join(1000);
			}
			m_threadLogCollector = null;
		}
		/// <summary>
		/// Works like ReadStatus, but polls every 50 ms and has no pause flag.
		/// </summary>
		private void CollectLogs()
		{
			while (m_bRunningThreadLogCollector)
			{
				DevicePOS device = m_Device;
				if (device != null)
				{
					device.CollectLogs();
				}
				Thread.Sleep(50);
			}
		}
		#endregion

		#region Port functions
		/// <summary>
		/// Returns only the ports whose USB device matches the given vendor and product IDs.
		/// </summary>
		public static List<string> GetComPortNames()
		{
			return USB_VCP.VCPComm.GetComPortNames((ushort)0x0483, (ushort)0x5740);
		}
		#endregion
	}
}
