namespace USB_VCP
{
    /// <summary>
    /// Each method's bool reports only whether the exchange with the drive succeeded, not that the
    /// drive accepted or matched the data. Parameter offsets run 0 to 47. SetCalibration takes the
    /// origin shift in 0.01 degree units, so a shift of 1.5 degrees is passed as 150.
    /// </summary>
    public interface IVCPComm_DRVCMD
    {
        // Motor DB
        /// <summary>
        /// パラメータ値の読み出し
        /// </summary>
        /// <param name="offset">パラメータ番号(0-47)</param>
        /// <param name="value">パラメータ値</param>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBReadParam(ushort offset, out int value);
        
        /// <summary>
        /// パラメータ値の書き込み
        /// </summary>
        /// <param name="offset">パラメータ番号(0-47)</param>
        /// <param name="value">パラメータ値</param>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBWriteParam(ushort offset, int value);
        
        /// <summary>
        /// ドライブ情報の保存
        /// </summary>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBSaveDriveParam();
        
        /// <summary>
        /// モータ情報の保存
        /// </summary>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBSaveMotorParam();
        
        /// <summary>
        /// ドライブ情報の照合
        /// </summary>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBVerifyDriveParam();
        
        /// <summary>
        /// モータ情報の照合
        /// </summary>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBVerifyMotorParam();
        
        /// <summary>
        /// MotorDBの書式バージョンの確認
        /// </summary>
        /// <param name="ver">MotorDBの書式バージョン</param>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBGetVersion(out string ver);
        
        /// <summary>
        /// モータのエンコーダ分解能の指定
        /// </summary>
        /// <param name="resolution">エンコーダ分解能[pulse/rev]</param>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBEncoderResolution(uint resolution);
        
        /// <summary>
        /// モータの機械原点ずれの指定
        /// </summary>
        /// <param name="mode">機械原点ずれ[0.01deg]</param>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBSetCalibration(uint mode);
        
        /// <summary>
        /// サーボドライバのDB操作が完了したことを通知
        /// </summary>
        /// <returns>通信成否</returns>
        bool CmdEx_MotorDBSaveMotorInfo();
    }
}
