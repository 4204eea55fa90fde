/*
 * Shows a device's EtherCAT port status and error counters in a small window, and redraws only the
 * controls whose values have changed. The parent calls CyclicUpdateViewData periodically. Each
 * call reads Port0Status, Port1Status and the PUEStatus values from the device's EtherCAT
 * communication module and compares each with a cached previous value. On a difference it updates
 * the cache and swaps a bullet image or rewrites a text box. Load sets the module's
 * bUpdateECATNetworkStatus flag to true through StartInitialLoading, and FormClosing sets it to
 * false, so updates run only between opening and closing and only while the device is connected.
 * The constructor casts the device's Network to VCPComm_EtherCAT, so any other network type throws
 * InvalidCastException there.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using OptionEtherCAT.Properties;
using NetworkModule;

namespace OptionEtherCAT
{
    /// <summary>
    /// EtherCAT モードにおける、ネットワークステータスサブウィンドウ クラス
    /// </summary>
    public class SubFormEtherCATNetworkStatus : Form, ISubForm
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="device">デバイスポインタ</param>
        public SubFormEtherCATNetworkStatus(DevicePOS device)
        {
            // コンポーネントの初期化
            this.InitializeComponent();

            // 引数を内部パラメータに設定
            m_TargetDevice = device;

            // 通信モジュールを EtherCAT型 にキャスト
            m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;
        }

        // 対象デバイス
        private readonly DevicePOS m_TargetDevice;

        // EtherCAT 通信モジュール
        private readonly VCPComm_EtherCAT m_EtherCAT;

        #region 各ポートのパラメータ（前回値保存用）

        // ジャッジフラグ
        private bool m_bPort0Link = false;                                  // ポート0のリンクジャッジフラグ
        /// <summary>
        /// Like the port 0 link flag above, every judge flag starts false to match the white
        /// bullets set in InitializeComponent, so a port reporting false on the first cycle needs
        /// no image change and one reporting true turns green.
        /// </summary>
        private bool m_bPort0Loop = false;                                  // ポート0のループジャッジフラグ
        private bool m_bPort0Comm = false;                                  // ポート0のコミュニケーションジャッジフラグ
        private bool m_bPort1Link = false;                                  // ポート1のリンクジャッジフラグ
        private bool m_bPort1Loop = false;                                  // ポート1のループジャッジフラグ
        private bool m_bPort1Comm = false;                                  // ポート1のコミュニケーションジャッジフラグ

        // エラーカウンタ
        private short m_bPort0Forwarded = short.MinValue;                   // 有効パケットを受信したがサポートされていないタイプを表す Forwarded Rx Error カウンタ値
        /// <summary>
        /// Like the port 0 Forwarded cache above, every counter cache starts at short.MinValue
        /// instead of 0, so a reported 0 still differs on the first cycle and gets written to its
        /// text box.
        /// </summary>
        private short m_bPort0Invalid = short.MinValue;                     // 無効な EtherCAT プリアンブルを持つ EtherCAT パケット受信数を表す EtherCAT Rx Error カウンタ値
        private short m_bPort0RxError = short.MinValue;                     // 受信エラー数（ニブルエラー，Native MII By CPU　CRC エラー，PDI エラー）を表す EtherCAT Processing Unit RX Error カウンタ値
        private short m_bPort0LostLink = short.MinValue;                    // 他ポートでのループがないままリンクアップする回数を表す Lost Link カウンタ
        private short m_bPort1Forwarded = short.MinValue;                   // 有効パケットを受信したがサポートされていないタイプを表す Forwarded Rx Error カウンタ値
        private short m_bPort1Invalid = short.MinValue;                     // 無効な EtherCAT プリアンブルを持つ EtherCAT パケット受信数を表す EtherCAT Rx Error カウンタ値
        private short m_bPort1RxError = short.MinValue;                     // 受信エラー数（ニブルエラー，Native MII By CPU　CRC エラー，PDI エラー）を表す EtherCAT Processing Unit RX Error カウンタ値
        private short m_bPort1LostLink = short.MinValue;                    // 他ポートでのループがないままリンクアップする回数を表す Lost Link カウンタ
        /// <summary>
        /// Caches PUEStatus_Error, which is shown in textBoxErrorCounter4.
        /// </summary>
        private short m_bEPUPUE = short.MinValue;                           // 受信エラー数（ニブルエラー，Native MII By CPU　CRC エラー，PDI エラー）を表す EtherCAT Processing Unit RX Error カウンタ値
        /// <summary>
        /// Caches PUEStatus_PDI, which is shown in textBoxErrorCounter5.
        /// </summary>
        private short m_bEPUPDIError = short.MinValue;                      // PDI Watchdog が設定時間内に更新されなかった回数を表す PDI ウォッチドッグエラー カウンタ値

        #endregion

        #region サブウィンドウドラムイベント

        /// <summary>
        /// サブフォーム EtherCATネットワークステータス ロードイベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void SubFormEtherCATNetworkStatus_Load(object sender, EventArgs e)
        {
            // Load only raises the module's update flag, so the first values appear on the next
            // CyclicUpdateViewData call after the form is shown.
            this.StartInitialLoading();
        }

        /// <summary>
        /// サブフォーム EtherCATネットワークステータス クローズ直前イベント
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void SubFormEtherCATNetworkStatus_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing the flag makes CyclicUpdateViewData skip all work from here on, even if the
            // parent keeps calling it while the form is closing.
            m_EtherCAT.bUpdateECATNetworkStatus = false;
        }

        #endregion

        #region ISubForm メンバーの実装

        /// <summary>
        /// 起動直後に一度だけ実施すする初期読込み処理の起動（別スレッドで行うので，ここでは形だけ）
        /// </summary>
        public void StartInitialLoading()
        {
            // Sets the shared flag that CyclicUpdateViewData checks together with IsConnected; no
            // device reading happens here.
            m_EtherCAT.bUpdateECATNetworkStatus = true;
        }

        /// <summary>
        /// 親フォームからのリクエストで周期的に呼び出される更新処理
        /// </summary>
        public void CyclicUpdateViewData()
        {
            // デバイスとの通信が確立しているときのみ処理する
            if (m_TargetDevice.IsConnected() && m_EtherCAT.bUpdateECATNetworkStatus)
            {
                #region パラメータ更新

                // Each block compares the cache with the module's current value and, only on a
                // change, stores the new value and updates one control, so unchanged values cause
                // no repaint; a true flag shows the green bullet and a false flag the white one.
                if (m_bPort0Link != m_EtherCAT.Port0Status.Link)
                {
                    m_bPort0Link = m_EtherCAT.Port0Status.Link;
                    pictureBoxPort0Link.Image = (m_bPort0Link ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }
                if (m_bPort0Loop != m_EtherCAT.Port0Status.Loop)
                {
                    m_bPort0Loop = m_EtherCAT.Port0Status.Loop;
                    pictureBoxPort0Loop.Image = (m_bPort0Loop ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }

                if (m_bPort0Comm != m_EtherCAT.Port0Status.Comm)
                {
                    m_bPort0Comm = m_EtherCAT.Port0Status.Comm;
                    pictureBoxPort0Comm.Image = (m_bPort0Comm ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }

                // Port 1 flags follow the same pattern as port 0, using their own three picture
                // boxes.
                if (m_bPort1Link != m_EtherCAT.Port1Status.Link)
                {
                    m_bPort1Link = m_EtherCAT.Port1Status.Link;
                    pictureBoxPort1Link.Image = (m_bPort1Link ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }
                if (m_bPort1Loop != m_EtherCAT.Port1Status.Loop)
                {
                    m_bPort1Loop = m_EtherCAT.Port1Status.Loop;
                    pictureBoxPort1Loop.Image = (m_bPort1Loop ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }

                if (m_bPort1Comm != m_EtherCAT.Port1Status.Comm)
                {
                    m_bPort1Comm = m_EtherCAT.Port1Status.Comm;
                    pictureBoxPort1Comm.Image = (m_bPort1Comm ? Resources.Image_bullet_green : Resources.Image_bullet_white);
                }

                // Port 0's four counters go to text boxes 0 to 3 in the order Fowarded, Invalid,
                // RxError, LinkLost, each shown as its decimal short value.
                if (m_bPort0Forwarded != m_EtherCAT.Port0Status.Fowarded)
                {
                    // Example: the cache holds -32768 and the module reports 0, so the text
                    // becomes "0"; if it is still 0 next cycle nothing is written, and a later 3
                    // rewrites it to "3".
                    m_bPort0Forwarded = m_EtherCAT.Port0Status.Fowarded;
                    textBoxErrorCounter0.Text = m_bPort0Forwarded.ToString();
                }

                if (m_bPort0Invalid != m_EtherCAT.Port0Status.Invalid)
                {
                    m_bPort0Invalid = m_EtherCAT.Port0Status.Invalid;
                    textBoxErrorCounter1.Text = m_bPort0Invalid.ToString();
                }

                if (m_bPort0RxError != m_EtherCAT.Port0Status.RxError)
                {
                    m_bPort0RxError = m_EtherCAT.Port0Status.RxError;
                    textBoxErrorCounter2.Text = m_bPort0RxError.ToString();
                }

                if (m_bPort0LostLink != m_EtherCAT.Port0Status.LinkLost)
                {
                    m_bPort0LostLink = m_EtherCAT.Port0Status.LinkLost;
                    textBoxErrorCounter3.Text = m_bPort0LostLink.ToString();
                }

                // The two processing-unit counters belong to no port and fill text boxes 4 and 5,
                // between the port 0 and port 1 groups.
                if (m_bEPUPUE != m_EtherCAT.PUEStatus_Error)
                {
                    m_bEPUPUE = m_EtherCAT.PUEStatus_Error;
                    textBoxErrorCounter4.Text = m_bEPUPUE.ToString();
                }

                if (m_bEPUPDIError != m_EtherCAT.PUEStatus_PDI)
                {
                    m_bEPUPDIError = m_EtherCAT.PUEStatus_PDI;
                    textBoxErrorCounter5.Text = m_bEPUPDIError.ToString();
                }

                // Port 1's four counters go to text boxes 6 to 9, in the same order as port 0.
                if (m_bPort1Forwarded != m_EtherCAT.Port1Status.Fowarded)
                {
                    m_bPort1Forwarded = m_EtherCAT.Port1Status.Fowarded;
                    textBoxErrorCounter6.Text = m_bPort1Forwarded.ToString();
                }

                if (m_bPort1Invalid != m_EtherCAT.Port1Status.Invalid)
                {
                    m_bPort1Invalid = m_EtherCAT.Port1Status.Invalid;
                    textBoxErrorCounter7.Text = m_bPort1Invalid.ToString();
                }

                if (m_bPort1RxError != m_EtherCAT.Port1Status.RxError)
                {
                    m_bPort1RxError = m_EtherCAT.Port1Status.RxError;
                    textBoxErrorCounter8.Text = m_bPort1RxError.ToString();
                }

                if (m_bPort1LostLink != m_EtherCAT.Port1Status.LinkLost)
                {
                    m_bPort1LostLink = m_EtherCAT.Port1Status.LinkLost;
                    textBoxErrorCounter9.Text = m_bPort1LostLink.ToString();
                }

                #endregion
            }
        }

        #endregion

        #region コンポーネント

        /// <summary>
        /// Container for non-control components; Dispose releases it only when it is non-null.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Labels hold only text applied from resources and are not touched after
        /// InitializeComponent.
        /// </summary>
        private Label labelErrorCounter9;
        private GroupBox groupBoxPortStatus;
        /// <summary>
        /// The six port picture boxes start with the white bullet and are switched only by
        /// CyclicUpdateViewData.
        /// </summary>
        private PictureBox pictureBoxPort1Comm;
        private PictureBox pictureBoxPort1Loop;
        private PictureBox pictureBoxPort1Link;
        private PictureBox pictureBoxPort0Comm;
        private PictureBox pictureBoxPort0Loop;
        private PictureBox pictureBoxPort0Link;
        private Label label3;
        private Label label2;
        private Label label1;
        private Label labelPort1;
        private Label labelPort0;
        /// <summary>
        /// All ten counter text boxes are ReadOnly, so their Text changes only through
        /// CyclicUpdateViewData.
        /// </summary>
        private TextBox textBoxErrorCounter9;
        private Label labelErrorCounter8;
        private Label labelErrorCounter7;
        private TextBox textBoxErrorCounter8;
        private TextBox textBoxErrorCounter7;
        private Label labelErrorCounter6;
        private TextBox textBoxErrorCounter6;
        private Label labelErrorCounter5;
        private TextBox textBoxErrorCounter5;
        private Label labelErrorCounter4;
        private TextBox textBoxErrorCounter4;
        private Label labelErrorCounter3;
        private TextBox textBoxErrorCounter3;
        private Label labelErrorCounter2;
        private TextBox textBoxErrorCounter2;
        private GroupBox groupBoxErrorCounter;
        private Label labelErrorCounter1;
        private TextBox textBoxErrorCounter1;
        private Label labelErrorCounter0;
        private TextBox textBoxErrorCounter0;
        /// <summary>
        /// Shows a fixed diagram image set once in InitializeComponent and never changed.
        /// </summary>
        private PictureBox pictureBoxECATDiagram;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true; a finalizer call with
            // false must not touch other managed objects.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Form dispose must still run in both cases so the form releases its window
            // handle and child controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// コンポーネントの初期化
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SubFormEtherCATNetworkStatus));
            this.labelErrorCounter9 = new Label();
            this.groupBoxPortStatus = new GroupBox();
            this.pictureBoxPort1Comm = new PictureBox();
            this.pictureBoxPort1Loop = new PictureBox();
            this.pictureBoxPort1Link = new PictureBox();
            this.pictureBoxPort0Comm = new PictureBox();
            this.pictureBoxPort0Loop = new PictureBox();
            this.pictureBoxPort0Link = new PictureBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.labelPort1 = new Label();
            this.labelPort0 = new Label();
            this.textBoxErrorCounter9 = new TextBox();
            this.labelErrorCounter8 = new Label();
            this.labelErrorCounter7 = new Label();
            this.textBoxErrorCounter8 = new TextBox();
            this.textBoxErrorCounter7 = new TextBox();
            this.labelErrorCounter6 = new Label();
            this.textBoxErrorCounter6 = new TextBox();
            this.labelErrorCounter5 = new Label();
            this.textBoxErrorCounter5 = new TextBox();
            this.labelErrorCounter4 = new Label();
            this.textBoxErrorCounter4 = new TextBox();
            this.labelErrorCounter3 = new Label();
            this.textBoxErrorCounter3 = new TextBox();
            this.labelErrorCounter2 = new Label();
            this.textBoxErrorCounter2 = new TextBox();
            this.groupBoxErrorCounter = new GroupBox();
            this.labelErrorCounter1 = new Label();
            this.textBoxErrorCounter1 = new TextBox();
            this.labelErrorCounter0 = new Label();
            this.textBoxErrorCounter0 = new TextBox();
            this.pictureBoxECATDiagram = new PictureBox();
            this.groupBoxPortStatus.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxPort1Comm)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxPort1Loop)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxPort1Link)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxPort0Comm)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxPort0Loop)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxPort0Link)).BeginInit();
            this.groupBoxErrorCounter.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxECATDiagram)).BeginInit();
            this.SuspendLayout();
            // 
            // labelErrorCounter9
            // 
            resources.ApplyResources(this.labelErrorCounter9, "labelErrorCounter9");
            this.labelErrorCounter9.Name = "labelErrorCounter9";
            // 
            // groupBoxPortStatus
            // 
            resources.ApplyResources(this.groupBoxPortStatus, "groupBoxPortStatus");
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort1Comm);
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort1Loop);
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort1Link);
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort0Comm);
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort0Loop);
            this.groupBoxPortStatus.Controls.Add(this.pictureBoxPort0Link);
            this.groupBoxPortStatus.Controls.Add(this.label3);
            this.groupBoxPortStatus.Controls.Add(this.label2);
            this.groupBoxPortStatus.Controls.Add(this.label1);
            this.groupBoxPortStatus.Controls.Add(this.labelPort1);
            this.groupBoxPortStatus.Controls.Add(this.labelPort0);
            this.groupBoxPortStatus.Name = "groupBoxPortStatus";
            this.groupBoxPortStatus.TabStop = false;
            // 
            // pictureBoxPort1Comm
            // 
            resources.ApplyResources(this.pictureBoxPort1Comm, "pictureBoxPort1Comm");
            this.pictureBoxPort1Comm.Image = Resources.Image_bullet_white;
            this.pictureBoxPort1Comm.Name = "pictureBoxPort1Comm";
            this.pictureBoxPort1Comm.TabStop = false;
            // 
            // pictureBoxPort1Loop
            // 
            resources.ApplyResources(this.pictureBoxPort1Loop, "pictureBoxPort1Loop");
            this.pictureBoxPort1Loop.Image = Resources.Image_bullet_white;
            this.pictureBoxPort1Loop.Name = "pictureBoxPort1Loop";
            this.pictureBoxPort1Loop.TabStop = false;
            // 
            // pictureBoxPort1Link
            // 
            resources.ApplyResources(this.pictureBoxPort1Link, "pictureBoxPort1Link");
            this.pictureBoxPort1Link.Image = Resources.Image_bullet_white;
            this.pictureBoxPort1Link.Name = "pictureBoxPort1Link";
            this.pictureBoxPort1Link.TabStop = false;
            // 
            // pictureBoxPort0Comm
            // 
            resources.ApplyResources(this.pictureBoxPort0Comm, "pictureBoxPort0Comm");
            this.pictureBoxPort0Comm.Image = Resources.Image_bullet_white;
            this.pictureBoxPort0Comm.Name = "pictureBoxPort0Comm";
            this.pictureBoxPort0Comm.TabStop = false;
            // 
            // pictureBoxPort0Loop
            // 
            resources.ApplyResources(this.pictureBoxPort0Loop, "pictureBoxPort0Loop");
            this.pictureBoxPort0Loop.Image = Resources.Image_bullet_white;
            this.pictureBoxPort0Loop.Name = "pictureBoxPort0Loop";
            this.pictureBoxPort0Loop.TabStop = false;
            // 
            // pictureBoxPort0Link
            // 
            resources.ApplyResources(this.pictureBoxPort0Link, "pictureBoxPort0Link");
            this.pictureBoxPort0Link.Image = Resources.Image_bullet_white;
            this.pictureBoxPort0Link.Name = "pictureBoxPort0Link";
            this.pictureBoxPort0Link.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelPort1
            // 
            resources.ApplyResources(this.labelPort1, "labelPort1");
            this.labelPort1.Name = "labelPort1";
            // 
            // labelPort0
            // 
            resources.ApplyResources(this.labelPort0, "labelPort0");
            this.labelPort0.Name = "labelPort0";
            // 
            // textBoxErrorCounter9
            // 
            resources.ApplyResources(this.textBoxErrorCounter9, "textBoxErrorCounter9");
            this.textBoxErrorCounter9.Name = "textBoxErrorCounter9";
            this.textBoxErrorCounter9.ReadOnly = true;
            // 
            // labelErrorCounter8
            // 
            resources.ApplyResources(this.labelErrorCounter8, "labelErrorCounter8");
            this.labelErrorCounter8.Name = "labelErrorCounter8";
            // 
            // labelErrorCounter7
            // 
            resources.ApplyResources(this.labelErrorCounter7, "labelErrorCounter7");
            this.labelErrorCounter7.Name = "labelErrorCounter7";
            // 
            // textBoxErrorCounter8
            // 
            resources.ApplyResources(this.textBoxErrorCounter8, "textBoxErrorCounter8");
            this.textBoxErrorCounter8.Name = "textBoxErrorCounter8";
            this.textBoxErrorCounter8.ReadOnly = true;
            // 
            // textBoxErrorCounter7
            // 
            resources.ApplyResources(this.textBoxErrorCounter7, "textBoxErrorCounter7");
            this.textBoxErrorCounter7.Name = "textBoxErrorCounter7";
            this.textBoxErrorCounter7.ReadOnly = true;
            // 
            // labelErrorCounter6
            // 
            resources.ApplyResources(this.labelErrorCounter6, "labelErrorCounter6");
            this.labelErrorCounter6.Name = "labelErrorCounter6";
            // 
            // textBoxErrorCounter6
            // 
            resources.ApplyResources(this.textBoxErrorCounter6, "textBoxErrorCounter6");
            this.textBoxErrorCounter6.Name = "textBoxErrorCounter6";
            this.textBoxErrorCounter6.ReadOnly = true;
            // 
            // labelErrorCounter5
            // 
            resources.ApplyResources(this.labelErrorCounter5, "labelErrorCounter5");
            this.labelErrorCounter5.Name = "labelErrorCounter5";
            // 
            // textBoxErrorCounter5
            // 
            resources.ApplyResources(this.textBoxErrorCounter5, "textBoxErrorCounter5");
            this.textBoxErrorCounter5.Name = "textBoxErrorCounter5";
            this.textBoxErrorCounter5.ReadOnly = true;
            // 
            // labelErrorCounter4
            // 
            resources.ApplyResources(this.labelErrorCounter4, "labelErrorCounter4");
            this.labelErrorCounter4.Name = "labelErrorCounter4";
            // 
            // textBoxErrorCounter4
            // 
            resources.ApplyResources(this.textBoxErrorCounter4, "textBoxErrorCounter4");
            this.textBoxErrorCounter4.Name = "textBoxErrorCounter4";
            this.textBoxErrorCounter4.ReadOnly = true;
            // 
            // labelErrorCounter3
            // 
            resources.ApplyResources(this.labelErrorCounter3, "labelErrorCounter3");
            this.labelErrorCounter3.Name = "labelErrorCounter3";
            // 
            // textBoxErrorCounter3
            // 
            resources.ApplyResources(this.textBoxErrorCounter3, "textBoxErrorCounter3");
            this.textBoxErrorCounter3.Name = "textBoxErrorCounter3";
            this.textBoxErrorCounter3.ReadOnly = true;
            // 
            // labelErrorCounter2
            // 
            resources.ApplyResources(this.labelErrorCounter2, "labelErrorCounter2");
            this.labelErrorCounter2.Name = "labelErrorCounter2";
            // 
            // textBoxErrorCounter2
            // 
            resources.ApplyResources(this.textBoxErrorCounter2, "textBoxErrorCounter2");
            this.textBoxErrorCounter2.Name = "textBoxErrorCounter2";
            this.textBoxErrorCounter2.ReadOnly = true;
            // 
            // groupBoxErrorCounter
            // 
            resources.ApplyResources(this.groupBoxErrorCounter, "groupBoxErrorCounter");
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter9);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter9);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter8);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter8);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter7);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter7);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter6);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter6);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter5);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter5);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter4);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter4);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter3);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter3);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter2);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter2);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter1);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter1);
            this.groupBoxErrorCounter.Controls.Add(this.labelErrorCounter0);
            this.groupBoxErrorCounter.Controls.Add(this.textBoxErrorCounter0);
            this.groupBoxErrorCounter.Name = "groupBoxErrorCounter";
            this.groupBoxErrorCounter.TabStop = false;
            // 
            // labelErrorCounter1
            // 
            resources.ApplyResources(this.labelErrorCounter1, "labelErrorCounter1");
            this.labelErrorCounter1.Name = "labelErrorCounter1";
            // 
            // textBoxErrorCounter1
            // 
            resources.ApplyResources(this.textBoxErrorCounter1, "textBoxErrorCounter1");
            this.textBoxErrorCounter1.Name = "textBoxErrorCounter1";
            this.textBoxErrorCounter1.ReadOnly = true;
            // 
            // labelErrorCounter0
            // 
            resources.ApplyResources(this.labelErrorCounter0, "labelErrorCounter0");
            this.labelErrorCounter0.Name = "labelErrorCounter0";
            // 
            // textBoxErrorCounter0
            // 
            resources.ApplyResources(this.textBoxErrorCounter0, "textBoxErrorCounter0");
            this.textBoxErrorCounter0.Name = "textBoxErrorCounter0";
            this.textBoxErrorCounter0.ReadOnly = true;
            // 
            // pictureBoxECATDiagram
            // 
            resources.ApplyResources(this.pictureBoxECATDiagram, "pictureBoxECATDiagram");
            this.pictureBoxECATDiagram.Image = Resources.Image_EtherCAT_Diagram;
            this.pictureBoxECATDiagram.Name = "pictureBoxECATDiagram";
            this.pictureBoxECATDiagram.TabStop = false;
            // 
            // SubFormEtherCATNetworkStatus
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBoxPortStatus);
            this.Controls.Add(this.groupBoxErrorCounter);
            this.Controls.Add(this.pictureBoxECATDiagram);
            this.MinimizeBox = false;
            this.Name = "SubFormEtherCATNetworkStatus";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new FormClosingEventHandler(this.SubFormEtherCATNetworkStatus_FormClosing);
            this.Load += new EventHandler(this.SubFormEtherCATNetworkStatus_Load);
            this.groupBoxPortStatus.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxPort1Comm)).EndInit();
            ((ISupportInitialize)(this.pictureBoxPort1Loop)).EndInit();
            ((ISupportInitialize)(this.pictureBoxPort1Link)).EndInit();
            ((ISupportInitialize)(this.pictureBoxPort0Comm)).EndInit();
            ((ISupportInitialize)(this.pictureBoxPort0Loop)).EndInit();
            ((ISupportInitialize)(this.pictureBoxPort0Link)).EndInit();
            this.groupBoxErrorCounter.ResumeLayout(false);
            this.groupBoxErrorCounter.PerformLayout();
            ((ISupportInitialize)(this.pictureBoxECATDiagram)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
