/*
 * One-shot command list, which holds a single member, AlarmReset.
 */
namespace AutotuningModule
{
    public enum OneShotCommands
    {
        AlarmReset,
    }
}
