using USB_VCP;
namespace NetworkModule
{
    /// <summary>
    /// Command used in MotorDBFile
    /// </summary>
    public struct MOTORDB_DATA
    {
        /// <summary>
        /// Command
        /// </summary>
        public MOTORDB_CMD Command;
        /// <summary>
        /// Address (memory map address)
        /// </summary>
        public ushort Address;
        /// <summary>
        /// Data
        /// </summary>
        public int Value;

        /// <summary>
        /// Holds one database command. The SERVO2 and JSON loaders create only WRITE entries, each
        /// pairing an address with its signed data value.
        /// </summary>
        public MOTORDB_DATA (MOTORDB_CMD cmd, ushort addr, int value)
        {
            Command = cmd;
            Address = addr;
            Value = value;
        }
    }
}
