using System;

namespace USB_VCP
{
    /// <summary>
    /// VCP Data Structure Types (returned by CmdEx_OpenComm)
    /// </summary>
    public enum VCP_DATA_STRUCT
    {
        None = 0,
        Object = 1,
        Modbus = 2,
    }
    /// <summary>
    /// VCP Network Types (returned by CmdEx_OpenComm)
    /// </summary>
    public enum VCP_NETWORK_TYPE
    {
        None = 0,
        RS485 = 1,
        Ethernet = 2,
        ModbusRTU = 3,
        ModbusTCP = 4,
        CCLink = 5,
        EtherCAT = 6,
        PROFINET = 7,
        EthernetIP = 8,
        CCLinkTSN = 9,
    }
    /// <summary>
    /// VCP Construct Types (returned by CmdEx_OpenComm)
    /// </summary>
    public enum VCP_DEVICE_TYPE
    {
        /// <summary>
        /// Device type values are grouped in hundreds and not contiguous, so they cannot serve as
        /// array indices.
        /// </summary>
        SERVO = 101,
        SERVO2 = 102,
        STEP = 103,
        STEP2 = 104,
        POS = 110,
        IO = 201,
        SPEED = 301,
    };
    /// <summary>
    /// Communication Connection Information
    /// </summary>
    public enum VCP_CONFIG_NETWORK
    {
        /// <summary>
        /// Numbering starts at 1, so a defaulted value matches no member.
        /// </summary>
        RS232C = 1,
        Ethernet = 2,
        USB = 3,
    };
    /// <summary>
    /// Memory Location in VCP
    /// </summary>
    public enum VCP_ROM_TYPE
    {
        BOOTROM = 0,
        RUNROM = 1,
    }
    /// <summary>
    /// Point or Segment status
    /// </summary>
    public struct PositionStatus
    {
        /// <summary>
        /// Struct string fields start as null until assigned.
        /// </summary>
        public String Obj;		///< オブジェクト・リスト
        public String Unit;		///< 単位 変更コマンド
        public String Name;		///< 名前
        public Boolean Option;	///< OP XXXコマンド実装の有無
    };
    /// <summary>
    /// User IO NO. and Name
    /// </summary>
    public struct UserIO
    {
        public int No; ///< IO番号
        public String Name;
    }
}
