using System.Collections.Generic;

using USB_VCP;

namespace NetworkModule
{
    /// <summary>
    /// A function block on top of a VCP link, with its own storage.
    /// </summary>
    public interface IVCPComm_Base
    {
        IVCPComm Comm { get; }
        void StorageReset();
    }

    /// <summary>
    /// Network functions of a drive (EtherCAT). ManagerDevices picks the implementer by the
    /// network type the drive reports; DevicePOS polls it with its own status.
    /// </summary>
    public interface IVCPComm_Network : IVCPComm_Base
    {
        string NETWORK_NAME { get; }
        string NETWORK_TYPE { get; }
        bool CheckNetworkFeatures();
        Dictionary<string, string> LoadNetworkInfo(bool bRefreshData);
        ModelDescCompare GetModelComparator();
        bool LoadModelDescription(ModelDescription modeldesc);
        void InitializeReadStatus();
        void ReadStatus();
    }
}
