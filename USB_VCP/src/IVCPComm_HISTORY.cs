/*
 * Reads error-history entries by category and index, or clears a whole category.
 */
namespace USB_VCP
{
    public interface IVCPComm_HISTORY
    {
        #region ErrorCode History
        bool Command_GetErrorCodeHistory(byte category, byte index, ref HISTORY_ITEM item);
        bool Command_ClearErrorCodeHistory(byte category);
        #endregion
    }
}
