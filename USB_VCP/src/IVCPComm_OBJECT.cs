using System;

namespace USB_VCP
{
    /// <summary>
    /// Command_WriteObject returns true for a completed exchange even when the drive refuses the
    /// value. Its result byte carries the outcome, and GetObjectWriteErrorMessage turns that byte
    /// into text. ReadObject takes value by ref, so the caller's variable is only replaced if the
    /// implementation writes it.
    /// </summary>
    public interface IVCPComm_OBJECT
    {
        /// <summary>
        /// オブジェクトＩＤから情報を取得する
        /// </summary>
        /// <param name="ID">オブジェクトID</param>
        /// <param name="objinfo">オブジェクト情報構造体</param>
        /// <remarks>
        ///     cmdRqsInformObject
        /// </remarks>
        bool Command_ReadMotionObject_Info(UInt16 ID, out MOBJINFO objinfo);
        
        /// <summary>
        /// オブジェクトＩＤの有効値を取得する
        /// </summary>
        /// <param name="objID">オブジェクトID</param>
        /// <param name="value">オブジェクト値</param>
        /// <remarks>
        ///     cmdRqsReadObject
        /// </remarks>
        bool Command_ReadObject(UInt16 objID, ref int value);
        
        /// <summary>
        /// オブジェクトＩＤへ設定値を書き込む
        /// </summary>
        /// <param name="objID">オブジェクトＩＤ</param>
        /// <param name="value">オブジェクト設定値</param>
        /// <param name="result">処理結果</param>
        /// <remarks>
        ///     cmdRqsWriteObject
        /// </remarks>
        bool Command_WriteObject(UInt16 objID, int value, out byte result);
        
        /// <summary>
        /// オブジェクトＩＤの設定値を初期化する
        /// </summary>
        /// <param name="objID">オブジェクトＩＤ</param>
        /// <remarks>
        ///     cmdRqsResetObject
        /// </remarks>
        bool Command_ResetObject(UInt16 objID);
        
        /// <summary>
        /// Write時の処理結果から文字列探して返す
        /// </summary>
        /// <param name="result">結果コード</param>
        string GetObjectWriteErrorMessage(byte result);
        
        /// <summary>
        /// オブジェクト値の一斉読み込み
        /// </summary>
        /// <param name="watchobjs">登録、読み出しを行うオブジェクト値</param>
        /// <remarks>
        ///     extWatchObject
        /// </remarks>
        bool Command_WatchObjects(ref WatchObjectPack watchobjs);
    }
}
