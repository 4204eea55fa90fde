/*
 * Sequence steps numbered from Standby = 0 through Close = 13, with Undefined = 14 after the last.
 */
namespace AutotuningModule
{
    public enum OperationSequences
    {
        Standby = 0,
        Initialize,
        Activate,
        Deactivate,
        Tuning,
        TestRun,
        Stop,
        Hold,
        Resume,
        Gathering,
        Rollback,
        Reset,
        Save,
        Close,

        Undefined
    }
}
