using System;

namespace USB_VCP
{
    /// <summary>
    /// Values rise from SYSTEM at 0 to TRACE at 4. Command_SetLogLevel applies one level to the
    /// whole log.
    /// </summary>
    public enum LOGLEVEL
    {
        LOGLEVEL_SYSTEM = 0,
        LOGLEVEL_CRITICAL = 1,
        LOGLEVEL_WARNING = 2,
        LOGLEVEL_DEBUG = 3,
        LOGLEVEL_TRACE = 4,
    };

    /// <summary>
    /// Ptrcal Log Message Packet
    /// </summary>
    public interface LOGMSG_PACKET
    {
        /// <summary>
        /// パケット実装している（ログを含む場合は true）
        /// </summary>
        bool Exist { get; }
        /// <summary>
        /// 次のパケットを取得出来る場合は true（メッセージが長いと複数パケットに分割される）
        /// </summary>
        bool Continue { get; }
        /// <summary>
        /// パケットの分割順を示す（分割パケットがある場合は 0～無限）
        /// </summary>
        byte No { get; }
        /// <summary>
        /// ログレベル
        /// </summary>
        LOGLEVEL Level { get; }
        /// <summary>
        /// ドライブ内部時刻
        /// </summary>
        TimeSpan TimeOffset { get; }
        /// <summary>
        /// ログメッセージ
        /// </summary>
        string Message { get; set; }
        /// <summary>
        /// 翻訳したログメッセージ
        /// </summary>
        string TranslatedMessage { get; }
        /// <summary>
        /// 翻訳したドライブ内部時刻
        /// </summary>
        string TranslatedTime { get; }
        /// <summary>
        /// ログメッセージを翻訳する
        /// </summary>
        /// <param name="message">ログメッセージ</param>
        void TranslateMessage( string message );
        /// <summary>
        /// パケットの時刻を ｍｍｍ:ｓｓ形式に翻訳する
        /// </summary>
        /// <param name="timeRef">パケット時刻の基準</param>
        void CalcuratedTime( DateTime timeRef );
    }

    /// <summary>
    /// Log packets are held in a queue inside the implementation. Check LogPacketsAvailable, then
    /// call PopRawLogPacketQueue, which returns null when no packet could be taken. A long message
    /// is split across packets: No orders the parts and Continue is true while another part can be
    /// fetched. RequestCurrentTime returns two time spans.
    /// </summary>
    public interface IVCPComm_LOG
    {
        /// <summary>
        /// VCPに対して挨拶を行い、接続を確認する
        /// </summary>
        bool Command_SayHello();
        /// <summary>
        /// 現在のオフセットの取得
        /// </summary>
        /// <param name="timeOffset">ドライブ内部時刻</param>
        /// <returns>通信成否</returns>
        bool Command_RequestCurrentTime(out TimeSpan timeOffset, out TimeSpan timeOffset_s);
        /// <summary>
        /// ログレベルを全体指定します
        /// </summary>
        /// <param name="level">ログレベル</param>
        bool Command_SetLogLevel(LOGLEVEL level);

        /// <summary>
        /// vcpCOM内に、ログメッセージパケットが格納されているかどうか
        /// </summary>
        bool LogPacketsAvailable { get; }
        /// <summary>
        /// vcpCOM内へ溜め込まれたログメッセージパケットを一つ取得する。
        /// </summary>
        /// <returns>取得したログメッセージパケット（取得できなかった場合はnull）</returns>
        LOGMSG_PACKET PopRawLogPacketQueue();
        /// <summary>
        /// 溜め込まれたログメッセージをすべて取得する
        /// </summary>
        void ReadAllPackets();
    }
}
