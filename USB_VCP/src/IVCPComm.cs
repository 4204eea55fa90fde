/*
 * Joins eight command-set interfaces into one and adds connecting to a named port, closing it,
 * connection state, the port name and a disconnect event.
 */
using System;
using System.Xml.Serialization;

namespace USB_VCP
{
    /// <summary>
    /// EtherCAT用モジュールでのネットワーク通信の抽象クラス.
    /// </summary>
    public interface IVCPComm : IVCPComm_COMM, IVCPComm_LOG, IVCPComm_MEMORY, IVCPComm_OBJECT, IVCPComm_HISTORY, IVCPComm_DRVCMD, IVCPComm_EtherCAT, IVCPComm_DRVCMD_AUTOTUNING
    {
        bool Connect(string sPortName);
        void Close();
        bool IsConnected { get; }
        string PortName { get; }
        event EventHandler CommDisconnected;

        bool CheckFeatures();
    }
}
