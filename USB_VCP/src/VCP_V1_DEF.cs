namespace USB_VCP
{
    /// <summary>
    /// Command bytes of protocol V1 (the literals of VCPComm_V1.2.cs).
    /// </summary>
    public enum CMD : byte
    {
        NOK = 1, HELLO = 2, CURRENT_TIME = 3, LOG_LEVEL = 4, NETWORK_TYPE = 5, CMD_AVAILABLE = 6,
        OBJECT_READ = 17, OBJECT_WRITE = 18, OBJECT_RESET = 19, OBJECT_WRITE2 = 20, OBJECT_INFO = 33, WATCH = 48,
        LOG = 64, DRIVE_COMMAND = 80,
        MEMORY_MAPINFO = 97, MEMORY_READ = 98, MEMORY_WRITE_ENABLE = 99, MEMORY_ERASE = 100, MEMORY_WRITE = 102,
        ERROR_HISTORY = 113, WARNING_HISTORY = 114,
        ECAT_OBJ_INFO = 145, ECAT_OBJ_DESC = 146, ECAT_OBJ_VALUE = 148, ECAT_OBJ_WRITE = 149, ECAT_WATCH = 150,
        ECAT_REGISTER = 151, ECAT_REGISTER_WRITE = 152, ECAT_PACKETTIMING = 153,
    }

    /// <summary>
    /// Receive errors of VCPComm.RecvAPacket (the VCPComm.VCPRECV_* values).
    /// </summary>
    public enum E_VCP_RECV_ERROR
    {
        HEADER = VCPComm.VCPRECV_GARBAGE,
        LENGTH_TIMEOUT = VCPComm.VCPRECV_TO_LENGTH,
        LENGTH_INVALID = VCPComm.VCPRECV_LENGTH_ERR,
        FRAME_TIMEOUT = VCPComm.VCPRECV_TO_DATA,
        DISCONNECTED = VCPComm.VCPRECV_DISCONNECT,
    }

    /// <summary>
    /// Feature codes asked with CMD.CMD_AVAILABLE.
    /// </summary>
    public enum E_CMD_AVAILABLE_INDEX
    {
        CMD_WRITE_OBJECT2 = CMD.OBJECT_WRITE2,
        CMD_ECAT_REGISTER = CMD.ECAT_REGISTER,
        CMD_ECAT_PACKETTIMING = CMD.ECAT_PACKETTIMING,
    }

    /// <summary>
    /// Entries of one packet-timing reply.
    /// </summary>
    public enum TimingIndicator
    {
        MAX = 15,
    }

    /// <summary>
    /// Standard motion objects that V1 writes by number.
    /// </summary>
    public enum E_STANDARD_OBJECT : ushort
    {
        CLEAR_ERROR_HISTORY = 0x00F0,      // no number in the first commit; 0xF0 is the one the simulated drive serves
    }
}
