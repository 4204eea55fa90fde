/*
 * Operation states, decoded from two bits by AtCommandBuffer.Status.
 */
namespace AutotuningModule.AtCommand
{
    public enum AtOperations
    {
        Idle,
        Busy,
        Hold,
        Error
    }
}
