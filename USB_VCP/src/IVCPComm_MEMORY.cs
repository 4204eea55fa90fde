using System;

namespace USB_VCP
{
    /// <summary>
    /// All limits and values are signed 32-bit. ObjectID is the identifier the caller asks for,
    /// while Index is the drive's own internal index.
    /// </summary>
    public struct MOBJINFO
    {
        /// <summary>
        /// オブジェクト識別子
        /// </summary>
        public UInt16 ObjectID;
        /// <summary>
        /// ドライブ内部 Index 値
        /// </summary>
        public UInt16 Index;
        /// <summary>
        /// オブジェクトアトリビュート情報
        /// </summary>
        public UInt16 Attribute;
        /// <summary>
        /// オブジェクト値下限
        /// </summary>
        public Int32 RangeMin;
        /// <summary>
        /// オブジェクト値上限
        /// </summary>
        public Int32 RangeMax;
        /// <summary>
        /// オブジェクト値
        /// </summary>
        public Int32 Value;
        /// <summary>
        /// オブジェクトデフォルト値
        /// </summary>
        public Int32 DefaultValue;
    };

    /// <summary>
    /// MotorDBROM Access Result
    /// </summary>
    public enum MOTORDBROM_ACCESS
    {
        /// <summary>
        /// SUCCESS is 0, so a defaulted MOTORDBROM_ACCESS reads as success. Check the bool return
        /// before trusting a result code.
        /// </summary>
        SUCCESS = 0,
        BUSY = 1,
        NOT_EXIST = 2,
        ERROR = 3,
    };

    /// <summary>
    /// Command_Get_Memory_Info takes index 0 to 2. Flash is written in order: WriteEnable,
    /// Erase_Start, poll Erase_Wait until bDone, then Write, then WriteEnable with false.
    /// MemoryBlockSize is a byte, so a block holds at most 255 bytes. With a block size of 64, 1000
    /// bytes take 16 writes: 15 full blocks and one block of 40 bytes. MotorDBROM writes run Init,
    /// Is_Ready, one WriteItem per index, then WriteDone. Each step's result code is separate from
    /// its bool return.
    /// </summary>
    public interface IVCPComm_MEMORY
    {
        #region Memory
        /// <summary>
        /// Memory Block Size
        /// </summary>
        byte MemoryBlockSize { get; }
        /// <summary>
        /// MotorDBROM Command can be available in VCP
        /// </summary>
        bool isCMD_Available_MotorDBROM { get; }


        /// <summary>
        /// Get Memory Information
        /// </summary>
        /// <param name="index">VCP has 3 Memory locations. specify from 0 to 2</param>
        /// <param name="location">specify enum memory area</param>
        /// <param name="address">start memory address</param>
        /// <param name="length">memory length</param>
        /// <param name="maptype">enum usage of memory data</param>
        /// <param name="name">Empty</param>
        /// <remarks>
        ///     extMemoryInfo
        /// </remarks>
        bool Command_Get_Memory_Info(byte index, ref byte location, ref uint address, ref uint length, ref byte maptype, ref string name);
        /// <summary>
        /// Read VCP Memory Data Block
        /// </summary>
        /// <param name="location">memory area</param>
        /// <param name="address">start address</param>
        /// <param name="len">read length</param>
        /// <param name="block">data buffer</param>
        /// <remarks>
        ///     extMemoryRead
        /// </remarks>
        bool Command_Memory_Read(byte location, uint address, uint len, ref MEMORY_DATA_BLOCK block);
        /// <summary>
        /// Set Memory Write Enable (Erasure enable in case of Flash memory)
        /// </summary>
        /// <param name="location">memory area</param>
        /// <param name="address">start address</param>
        /// <param name="len">size to be enabled to write</param>
        /// <param name="bEnable">true:enable, false:disable</param>
        /// <remarks>
        ///     extMemoryControl
        /// </remarks>
        bool Command_Memory_WriteEnable(byte location, uint address, uint len, bool bEnable);
        /// <summary>
        /// Start Erase Memory
        /// </summary>
        /// <param name="location">memory area</param>
        /// <param name="address">start address</param>
        /// <param name="len">erase size</param>
        /// <remarks>
        ///     extMemoryControl
        /// </remarks>
        bool Command_Memory_Erase_Start(byte location, uint address, uint len);
        /// <summary>
        /// Check Erase Finish Flag
        /// </summary>
        /// <param name="location">memory area</param>
        /// <param name="bDone">true if erase is finished</param>
        /// <remarks>
        ///     extMemoryControl
        /// </remarks>
        bool Command_Memory_Erase_Wait(byte location, out bool bDone);

        /// <summary>
        /// Write Memory Block Data
        /// </summary>
        /// <param name="location">memory area</param>
        /// <param name="address">start address</param>
        /// <param name="len">data length</param>
        /// <param name="block">data</param>
        /// <remarks>
        ///     extMemoryWrite
        /// </remarks>
        bool Command_Memory_Write(byte location, uint address, uint len, MEMORY_DATA_BLOCK block);
        #endregion
        #region MotorDBROM
        /// <summary>
        /// Initialize MotorDBROM Write Sequence
        /// </summary>
        /// <param name="result">result code</param>
        bool Command_MotorDBROM_Init(out MOTORDBROM_ACCESS result);
        /// <summary>
        /// Query MotorDBROM ready
        /// </summary>
        /// <param name="result">遇20ms / retry [1,10]</param>
        bool Command_MotorDBROM_Is_Ready(out MOTORDBROM_ACCESS result);
        /// <summary>
        /// Write MotorDBROM Item with index
        /// </summary>
        /// <param name="index">Item database index</param>
        /// <param name="result">result code</param>
        bool Command_MotorDBROM_WriteItem(UInt16 index, out MOTORDBROM_ACCESS result);
        /// <summary>
        /// Inform MotorDBROM Write Finish
        /// </summary>
        bool Command_MotorDBROM_WriteDone(out MOTORDBROM_ACCESS result);
        /// <summary>
        /// Read MotorDBROM Item with index
        /// </summary>
        /// <param name="index">Item database index</param>
        /// <param name="result">result code</param>
        /// <param name="address">address of item(-1 if not exist)</param>
        /// <param name="value">32bit item value</param>
        bool Command_MotorDBROM_ReadItem(UInt16 index, out MOTORDBROM_ACCESS result, out UInt16 address, out UInt32 value);
        #endregion
    }
}
