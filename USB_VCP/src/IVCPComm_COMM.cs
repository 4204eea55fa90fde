using System.Xml.Serialization;

namespace USB_VCP
{
    /// <summary>
    /// GetModelComparator may return null when no comparison data applies, so callers must check
    /// for null before comparing firmware data.
    /// </summary>
    public interface IVCPComm_COMM
    {
        /// <summary>
        /// 比較するデータを準備して返す
        /// </summary>
        /// <remarks>
        ///     各対象クラスが同一ファームウェア固有のデータであると判断されるために必要なデータを返す
        ///     
        ///     該当しない場合はnull
        /// </remarks>
        ModelDescCompare GetModelComparator();

        /// <summary>
        /// 通信可能かどうか確認する
        /// </summary>
        /// <returns>
        ///     通信に成功すれば true
        /// </returns>
        bool Verify_Communication();

        /// <summary>
        /// 実験機能(実装／未実装)を確認する
        /// </summary>
        /// <param name="feature">
        ///     実験機能用コード
        /// </param>
        /// <param name="result">
        ///     実装していれば true
        /// </param>
        /// <remarks>
        ///     CmdEx_IsFeatureAvailable
        /// </remarks>
        bool Command_IsFeatureAvailable(int feature, out uint result);
    }
}
