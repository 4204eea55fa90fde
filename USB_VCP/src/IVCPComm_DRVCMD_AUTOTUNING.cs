namespace USB_VCP
{
    /// <summary>
    /// The AT structs are passed by ref, so each call can overwrite the caller's struct with values
    /// read back from the drive.
    /// </summary>
    public interface IVCPComm_DRVCMD_AUTOTUNING
    {
        /// <summary>
        /// Send Auto Tuning Command
        /// </summary>
        /// <param name="cmd">Auto Tuning Command Code</param>
        /// <param name="data1">Send Parameter 1</param>
        /// <param name="data2">Send Parameter 2</param>
        /// <param name="recv1">Received Parameter 1</param>
        /// <param name="recv2">Received Parameter 2</param>
        /// <param name="recv3">Received Parameter 3</param>
        bool Command_Autotuning(byte cmd, ushort data1, uint data2, out ushort recv1, out uint recv2, out uint recv3);

        bool Command_AT_Control(ref AT_CONTROL_DATA control);
        bool Command_AT_SetMotion(ref AT_MOTION_DATA MotionData);
        bool Command_AT_SetConfig(ref AT_CONFIG_DATA Config);
        bool Command_AT_IsFinished(AT_FINISH_DATA.DATATYPE type, ref AT_FINISH_DATA data);
        bool Command_AT_Rollback();
        bool Command_AT_Save();        
    }
}
