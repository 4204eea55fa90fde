/*
 * Status bits, command codes and the operation mode that the encoder calibration of the motor DB
 * option (OptionMotorDBSERVO2) writes to OBJ_COMMAND / OBJ_MODE_OP and tests in OBJ_STATUS.
 */
namespace NetworkModule
{
    /// <summary>
    /// Masks of OBJ_STATUS, the same bits as StorageObjectsList.OBJ_STATUS_*.
    /// </summary>
    public enum SERVOSTATUS
    {
        DriverAlarm = StorageObjectsList.OBJ_STATUS_ALARM,
        MechAlarm = StorageObjectsList.OBJ_STATUS_HWP_LIMIT | StorageObjectsList.OBJ_STATUS_HWN_LIMIT,
        TorqueOn = StorageObjectsList.OBJ_STATUS_TORQUE_EN,
        Moving = StorageObjectsList.OBJ_STATUS_MOTIONING,
    }

    /// <summary>
    /// Values of OBJ_MODE_OP; position mode is also the jog mode of the motion page.
    /// </summary>
    public enum DRVMODE_OP
    {
        Position = 1,
    }

    /// <summary>
    /// Commands written to OBJ_COMMAND during the calibration. EndCalibration has no code among
    /// StorageObjectsList.OBJ_COMMAND_CMD_*; it takes the next free one after CMD_ENCODER_TRACKING_OFF.
    /// </summary>
    public enum MOTORDBCMD
    {
        MoveStop = StorageObjectsList.OBJ_COMMAND_CMD_SLOWSTOP,
        TorqueEnable = StorageObjectsList.OBJ_COMMAND_CMD_TORQUE_ENABLE,
        Move = StorageObjectsList.OBJ_COMMAND_CMD_POS_ABS,
        EndCalibration = 0x29,
    }

    /// <summary>
    /// Command written to OBJ_COMMAND before the encoder parameters change; the code follows
    /// OBJ_COMMAND_CMD_CLEAR_POSITION (0x27), the last of the axis commands.
    /// </summary>
    public enum CommandValue
    {
        CMD_ENCODER_TRACKING_OFF = 0x28,
    }
}
