using System;

namespace USB_VCP
{
    /// <summary>
    /// Objects are listed by chaining: passing the previous object index to ReadObjectInfo returns
    /// the next one. Object data travels in an 8-byte buffer. WriteObjectBuffer takes length
    /// separately from the buffer. Its waittime defaults to 50 when omitted.
    /// </summary>
    public interface IVCPComm_EtherCAT
    {
        /// <summary>
        /// Get Available Flag of ECAT Register Command
        /// </summary>
        /// <returns>Flag</returns>
        bool isCMD_Available_EtherCATRegister { get; }
        /// <summary>
        /// Check the isCMD_Available flags before using the register or packet timing commands.
        /// Register reads take 1 to 8 bytes, so reading 4 bytes at offset 0x10 covers 0x10 to 0x13.
        /// </summary>
        bool isCMD_Available_PacketTiming { get; }

        /// <summary>
        /// (Obsolete. CalmPacketにデータがあるかどうか返します.今後なくなるかも)
        /// </summary>
        /// <remarks>
        ///     CmdEx_CheckSupported
        /// </remarks>
        bool CheckEtherCATFeatures();
        /// <summary>
        /// EtherCAT:オブジェクト情報取得(Vs9.2)
        /// </summary>
        /// <param name="prevobjindex">取得するオブジェクトの前のオブジェクト</param>
        /// <param name="objinfo">オブジェクト情報</param>
        /// <returns>通信成否</returns>
        bool Command_ECAT_ReadObjectInfo(ushort prevobjindex, out ECATOBJ_INFO objinfo);

        /// <summary>
        /// EtherCAT:オブジェクト記述情報取得(Vs9.2)
        /// </summary>
        /// <param name="objindex">オブジェクトインデックス</param>
        /// <param name="subindex">サブインデックス</param>
        /// <param name="objdesc">オブジェクト記述情報</param>
        bool Command_ECAT_ReadObjectDescription(ushort objindex, byte subindex, out ECATOBJ_DESC objdesc);

        /// <summary>
        /// EtherCAT:オブジェクトデータ読み出し(Vs9.2)
        /// </summary>
        /// <param name="nID">オブジェクトインデックス</param>
        /// <param name="buffer">8バイトのデータ部を含むバッファ</param>
        /// <returns>通信成否</returns>
        bool Command_ECAT_ReadObjectBuffer(ushort nID, byte subindex, out byte[] buffer, out ushort result);

        /// <summary>
        /// EtherCAT:オブジェクトデータ書き込み(Vs9.2)
        /// </summary>
        /// <param name="buffer">書き込むオブジェクト値を含む8バイトのバッファー</param>
        /// <param name="result">通信結果の設定値</param>
        /// <returns>通信成否</returns>
        bool Command_ECAT_WriteObjectBuffer(ushort nID, byte subindex, byte[] buffer, ushort length, out ushort result, uint waittime = 50);

        /// <summary>
        /// EtherCAT:モニタパケット通知
        /// </summary>
        /// <param name="status">モニタ要求パケットおよび取得値を含むバッファ</param>
        bool Command_ECAT_WatchObjects(ref ECATMonitorPack status);

        /// <summary>
        /// EtherCAT:EtherCATレジスタ値読み出し(Vs9.2)
        /// </summary>
        /// <param name="offset">読出しレジスタの開始オフセット</param>
        /// <param name="length">読み出すレジスタデータのバイトサイズ(1-8)</param>
        /// <param name="buffer">レジスタデータ</param>
        /// <returns>通信成否</returns>
        bool Command_ECAT_ReadECATRegister(ushort offset, byte length, out byte[] buffer);

        /// <summary>
        /// EtherCAT:EtherCATレジスタ書き込み(Vs9.2)
        /// </summary>
        /// <param name="offset">書込みレジスタの開始オフセット</param>
        /// <param name="buffer">書込データ</param>
        /// <returns>通信成否</returns>
        bool Command_ECAT_WriteECATRegister(ushort offset, byte[] buffer);

        /// <summary>
        /// EtherCAT:パケットタイミングを取得する
        /// </summary>
        /// <param name="data">パケットタイミング情報</param>
        bool Command_ECAT_GetPacketTiming(ref ECATPacketTimingData data);
    }
}
