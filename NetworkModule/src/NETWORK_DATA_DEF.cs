using System;

namespace NetworkModule
{
    /// <summary>
    /// Result of ManagerDevices.ConnectVCP
    /// </summary>
    public enum CONNECT_RESULT
    {
        SUCCESS = 0,
        FAIL_CONNECT_PORT,
        FAIL_VERIFY_CONNECTION,
        FAIL_READ_NETWORK_TYPE,
        UNKNOWN_NETWORK,
        NO_MODEL_DESC_FILE,
    }

    /// <summary>
    /// Result of DevicePOS.WorkFirmwareUpdate, handed over in e.Result
    /// </summary>
    public enum FWUPDATE_RESULT
    {
        RESULT_SUCCESS = 0,
        RESULT_SUCCESS_REBOOT,
        RESULT_ERR_FILENOTEXIST,
        RESULT_ERR_FILEACCESS,
        RESULT_ERR_FILECHECKSUM,
        RESULT_ERR_NOTMATCH,
        RESULT_ERR_ROMAREA,
        RESULT_ERR_COMM,
    }

    /// <summary>
    /// Result of motor DB file loading and download. The DOWNLOAD_* and *_OK names are the same
    /// values under the names the option screens use.
    /// </summary>
    public enum DOWNLOAD_RESULT
    {
        SUCCESS = 0,
        FILEOPEN,
        WRONGFILE,
        FILEVERIFY,
        CMDFAILED,
        NOTLOADED,

        DOWNLOAD_SUCCESS = SUCCESS,
        OK = SUCCESS,
        RESULT_OK = SUCCESS,
        DOWNLOAD_ERROR_FILE_OPEN_FAIL = FILEOPEN,
        DOWNLOAD_ERROR_WRONG_FILE = WRONGFILE,
        DOWNLOAD_FAIL = CMDFAILED,
        DOWNLOAD_ERROR_NOT_LOADED = NOTLOADED,
    }

    /// <summary>
    /// Command of one motor DB file entry
    /// </summary>
    public enum MOTORDB_CMD
    {
        WRITE = 0,
    }

    /// <summary>
    /// Product a motor DB file was made for
    /// </summary>
    public enum MOTORDBFILETYPE
    {
        EMPTY = 0,
        UNKNOWN,
        SERVO,
        SERVO2,
        POS,
        SPEED,
    }

    /// <summary>
    /// EtherCAT object data types. INT, UINT and HEX are 32-bit; ECAT_UINT and ECAT_USINT are
    /// the ETG names of UINT16 and UINT8.
    /// </summary>
    public enum ECAT_DATA_TYPE
    {
        UNKNOWN = 0,
        BOOL,
        INT8,
        INT16,
        INT,
        UINT8,
        UINT16,
        UINT,
        UINT64,
        STRING,
        HEX8,
        HEX16,
        HEX,

        ECAT_USINT = UINT8,
        ECAT_UINT = UINT16,
    }

    /// <summary>
    /// Memory location of a memory map entry. Flash is erased in 64 KiB steps.
    /// </summary>
    public static class MEMORY_LOCATION
    {
        public const byte MEM_FLASH = 1;
    }

    /// <summary>
    /// Access word of an EtherCAT object (EtherCATObjectBase.ACCESS_*)
    /// </summary>
    public static class EtherCATObjectAccessType
    {
        public const ushort NOT_ACCESSIBLE = 0x0000;
    }
}
