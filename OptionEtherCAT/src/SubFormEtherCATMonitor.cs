/*
 * Shows the live monitor values of one EtherCAT device: the AL state, sync type, mode of
 * operation, error code, four 16-bit words and up to ten mode-specific monitored objects. Load
 * resets the change-detection caches, fills the word titles and, if connected, builds the object
 * rows for the current mode. The public CyclicUpdateViewData then copies the network's
 * MonitorStatus into the controls, and each Update method rewrites a control only when its value
 * differs from a cached backup. A mode change, whether from the network event or from the object
 * list finishing loading, goes through ChangeModeofOperation, which rebuilds the rows and clears
 * the state-machine cache so that the next cycle re-applies row enabling.
 */
using System;
using System.Windows.Forms;
using NetworkModule;
using USB_VCP;

namespace OptionEtherCAT
{
    public partial class SubFormEtherCATMonitor : Form, ISubForm
    {
        /// <summary>
        /// The device being monitored; its Network is cast to VCPComm_EtherCAT in the constructor,
        /// and that cast throws if the network is of another type.
        /// </summary>
        private readonly DevicePOS m_TargetDevice;
        private readonly VCPComm_EtherCAT m_EtherCAT;

        /// <summary>
        /// Last values written to the screen; Load sets each to a sentinel so the first cycle
        /// redraws everything.
        /// </summary>
        private byte alstatus_backup;
        private sbyte modeofop_backup;
        private sbyte modeofopdp_backup;
        private UInt16 errorcode_backup;
        /// <summary>
        /// Holds the previous cycle's ESM, since CyclicUpdateViewData writes it only after all
        /// updates, so the sync label and row enabling react only to a change between cycles.
        /// </summary>
        private byte ecat_state_machine_backup;
        /// <summary>
        /// These three arrays are parallel: index i in each refers to the same monitored-object
        /// row.
        /// </summary>
        private readonly PictureBox[] picRelatedObjects;
        private readonly Label[] labelRelatedObjects;
        private readonly TextBox[] textRelatedObjects;
        /// <summary>
        /// Last Value shown per row; a text box is rewritten only when its object's Value differs
        /// from this entry.
        /// </summary>
        private Int32[] valueRelatedObjects_backup;

        public SubFormEtherCATMonitor(DevicePOS device)
        {
            InitializeComponent();

            m_TargetDevice = device;
            m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;
            // The network object holds this handler until FormClosing removes it.
            m_EtherCAT.ModeOfOperationDisplayChanged += ModeOfOperationDisplayChanged;

            // The arrays are built in row order 0 to 9, which fixes which monitor object lands in
            // which row.
            this.picRelatedObjects = new[]
            {
                this.picReleateObject0, this.picReleateObject1, this.picReleateObject2, this.picReleateObject3, this.picReleateObject4,
                this.picReleateObject5, this.picReleateObject6, this.picReleateObject7, this.picReleateObject8, this.picReleateObject9,
            };
            this.labelRelatedObjects = new[]
            {
                this.labelReleateObject0, this.labelReleateObject1, this.labelReleateObject2, this.labelReleateObject3, this.labelReleateObject4,
                this.labelReleateObject5, this.labelReleateObject6, this.labelReleateObject7, this.labelReleateObject8, this.labelReleateObject9,
            };
            this.textRelatedObjects = new[]
            {
                this.textReleateObject0, this.textReleateObject1, this.textReleateObject2, this.textReleateObject3, this.textReleateObject4,
                this.textReleateObject5, this.textReleateObject6, this.textReleateObject7, this.textReleateObject8, this.textReleateObject9,
            };
            // All rows start hidden; ChangeModeofOperation shows only as many as the active mode
            // defines.
            foreach (var pic in this.picRelatedObjects) { pic.Visible = false; }
            foreach (var lbl in this.labelRelatedObjects) { lbl.Visible = false; }
            foreach (var txt in this.textRelatedObjects) { txt.Visible = false; }

            // Each full control and its mini twin form a pair: shrinking the full one shows the
            // mini one, and expanding the mini one shows the full one.
            this.uC16bitDataControlWord.Shrinked += UC16bitData_Shrinked;
            this.uC16bitDataStatusWord.Shrinked += UC16bitData_Shrinked;
            this.uC16bitDataDigitalInput.Shrinked += UC16bitData_Shrinked;
            this.uC16bitDataDigitalOutput.Shrinked += UC16bitData_Shrinked;
            this.uC16bitDataControlWordMini.Expanded += UC16bitData_Expanded;
            this.uC16bitDataStatusWordMini.Expanded += UC16bitData_Expanded;
            this.uC16bitDataDigitalInputMini.Expanded += UC16bitData_Expanded;
            this.uC16bitDataDigitalOutputMini.Expanded += UC16bitData_Expanded;

            // One cache slot per text box, seeded with Int32.MaxValue so the first real value
            // almost surely differs and gets written.
            this.valueRelatedObjects_backup = new Int32[this.textRelatedObjects.Length];
            for (int i = 0; i < this.textRelatedObjects.Length; i++) { this.valueRelatedObjects_backup[i] = Int32.MaxValue; }
            this.toolTipECAT.InitialDelay = 100;
        }
        private void SubFormEtherCATMonitor_Load(object sender, EventArgs e)
        {
            // 0xFF, 0x7F (127, the largest sbyte) and 0xFFFF serve as "nothing shown yet" markers
            // for the comparisons in the Update methods.
            this.alstatus_backup = 0xFF;
            this.modeofop_backup = 0x7F;
            this.modeofopdp_backup = 0x7F;
            this.errorcode_backup = 0xFFFF;
            this.ecat_state_machine_backup = 0xFF;

            // Starting layout: control and status words expanded, digital inputs and outputs
            // collapsed.
            this.uC16bitDataControlWord.Visible = true;
            this.uC16bitDataControlWordMini.Visible = false;
            this.uC16bitDataStatusWord.Visible = true;
            this.uC16bitDataStatusWordMini.Visible = false;
            this.uC16bitDataDigitalInput.Visible = false;
            this.uC16bitDataDigitalInputMini.Visible = true;
            this.uC16bitDataDigitalOutput.Visible = false;
            this.uC16bitDataDigitalOutputMini.Visible = true;

            // Titles and base bit names are set before StartInitialLoading, which may then overlay
            // mode-specific bit names.
            UpdateViewData();
            StartInitialLoading();
        }
        private void SubFormEtherCATMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_EtherCAT.ModeOfOperationDisplayChanged -= ModeOfOperationDisplayChanged;
        }
        /// <summary>
        /// The sender's identity picks the pair to swap; a sender that matches none of the four
        /// controls changes nothing.
        /// </summary>
        private void UC16bitData_Shrinked(object sender, EventArgs e)
        {
            if (sender == this.uC16bitDataControlWord) { this.uC16bitDataControlWord.Visible = false; this.uC16bitDataControlWordMini.Visible = true; return; }
            if (sender == this.uC16bitDataStatusWord) { this.uC16bitDataStatusWord.Visible = false; this.uC16bitDataStatusWordMini.Visible = true; return; }
            if (sender == this.uC16bitDataDigitalInput) { this.uC16bitDataDigitalInput.Visible = false; this.uC16bitDataDigitalInputMini.Visible = true; return; }
            if (sender == this.uC16bitDataDigitalOutput) { this.uC16bitDataDigitalOutput.Visible = false; this.uC16bitDataDigitalOutputMini.Visible = true; return; }
        }
        private void UC16bitData_Expanded(object sender, EventArgs e)
        {
            if (sender == this.uC16bitDataControlWordMini) { this.uC16bitDataControlWordMini.Visible = false; this.uC16bitDataControlWord.Visible = true; return; }
            if (sender == this.uC16bitDataStatusWordMini) { this.uC16bitDataStatusWordMini.Visible = false; this.uC16bitDataStatusWord.Visible = true; return; }
            if (sender == this.uC16bitDataDigitalInputMini) { this.uC16bitDataDigitalInputMini.Visible = false; this.uC16bitDataDigitalInput.Visible = true; return; }
            if (sender == this.uC16bitDataDigitalOutputMini) { this.uC16bitDataDigitalOutputMini.Visible = false; this.uC16bitDataDigitalOutput.Visible = true; return; }
        }

        private delegate void delModeOfOperationDisplayChanged(object sender, ECATModeOPArgs modearg);
        /// <summary>
        /// The event may be raised off the UI thread; Invoke marshals the call, waits for it, and
        /// re-enters this method on the UI thread, where the else branch runs.
        /// </summary>
        private void ModeOfOperationDisplayChanged(object sender, ECATModeOPArgs modearg)
        {
            if (this.InvokeRequired)
            {
                var d = new delModeOfOperationDisplayChanged(ModeOfOperationDisplayChanged);
                this.Invoke(d, new object[] { sender, modearg });
            }
            else
            {
                ChangeModeofOperation(modearg.mode);
            }
        }

        /// <summary>
        /// Does nothing when the device is disconnected; otherwise it shows the current mode at
        /// once and hands InitializeRelatedObjectsInfo to the object list's loading queue so names
        /// can be filled in later.
        /// </summary>
        public void StartInitialLoading()
        {
            if (m_TargetDevice.IsConnected())
            {
                ChangeModeofOperation(m_EtherCAT.CurrentECATModeOP);
                m_EtherCAT.ECATObjects.AddLoadingQueueObjectList(InitializeRelatedObjectsInfo);
            }
        }
        /// <summary>
        /// Both the full and the mini control of every pair are updated, so toggling between them
        /// always shows current bits.
        /// </summary>
        public void CyclicUpdateViewData()
        {
            if (m_TargetDevice.IsConnected())
            {
                UpdateECATStateMachine(m_EtherCAT.MonitorStatus.AlStatus);
                UpdateECATSynchronization(m_EtherCAT.Status_ESM, m_EtherCAT.Status_SyncType);
                UpdateModeofOperation(m_EtherCAT.Status_ESM, m_EtherCAT.MonitorStatus.ModeofOp, m_EtherCAT.MonitorStatus.ModeofDp);
                UpdateErrorCode(m_EtherCAT.Status_ESM, m_EtherCAT.MonitorStatus.ErrorCode);
                UpdateRelativeObjects(m_EtherCAT.Status_ESM, m_EtherCAT.MonitorStatus.Objects);
                this.uC16bitDataControlWord.UpdateStatus(m_EtherCAT.MonitorStatus.ControlWord, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataControlWordMini.UpdateStatus(m_EtherCAT.MonitorStatus.ControlWord, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataStatusWord.UpdateStatus(m_EtherCAT.MonitorStatus.StatusWord, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataStatusWordMini.UpdateStatus(m_EtherCAT.MonitorStatus.StatusWord, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataDigitalInput.UpdateStatus(m_EtherCAT.MonitorStatus.DigitalInput, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataDigitalInputMini.UpdateStatus(m_EtherCAT.MonitorStatus.DigitalInput, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataDigitalOutput.UpdateStatus(m_EtherCAT.MonitorStatus.DigitalOutput, m_EtherCAT.Status_ESM, false);
                this.uC16bitDataDigitalOutputMini.UpdateStatus(m_EtherCAT.MonitorStatus.DigitalOutput, m_EtherCAT.Status_ESM, false);
                // Written last on purpose: UpdateECATSynchronization and UpdateRelativeObjects
                // above compared against the previous cycle's ESM.
                this.ecat_state_machine_backup = m_EtherCAT.Status_ESM;
            }
        }
        /// <summary>
        /// Only the full controls get bit names here; passing null as the second argument leaves
        /// out mode-specific names, as ChangeModeofOperation does when no mode is given.
        /// </summary>
        private void UpdateViewData()
        {
            this.uC16bitDataControlWord.Set("Control Word", true, false);
            this.uC16bitDataControlWordMini.Set("Control Word", true, false);
            this.uC16bitDataControlWord.UpdateStatusName(m_EtherCAT.ControlWordBase, null);
            this.uC16bitDataStatusWord.Set("Status Word", false, false);
            this.uC16bitDataStatusWordMini.Set("Status Word", false, false);
            this.uC16bitDataStatusWord.UpdateStatusName(m_EtherCAT.StatusWordBase, null);
            this.uC16bitDataDigitalInput.Set("Digital Inputs", false, true);
            this.uC16bitDataDigitalInputMini.Set("Digital Inputs", false, true);
            this.uC16bitDataDigitalInput.UpdateStatusName(m_EtherCAT.DigitalInputsBase, null);
            this.uC16bitDataDigitalOutput.Set("Digital Outputs", true, true);
            this.uC16bitDataDigitalOutputMini.Set("Digital Outputs", true, true);
            this.uC16bitDataDigitalOutput.UpdateStatusName(m_EtherCAT.DigitalOutputsBase, null);
        }
        /// <summary>
        /// Returns without effect unless the object list has loaded. A monitor object's name is
        /// copied from the object list only when it is empty, but its length is copied whenever a
        /// match is found.
        /// </summary>
        private void InitializeRelatedObjectsInfo()
        {
            if (m_EtherCAT.ECATObjects.ListLoaded)
            {
                foreach (var mode in m_EtherCAT.SupportedECATModeOPList)
                {
                    foreach (var monobj in mode.MonitorObjects)
                    {
                        var findres = m_EtherCAT.ECATObjects.FindEtherCATObject(monobj.ID, monobj.Subindex);
                        if (findres != null)
                        {
                            if (monobj.Name.Length <= 0) { monobj.Name = findres.Name; }
                            monobj.nValueLength = findres.Length;
                        }
                    }
                }
                // Repaint the rows so the names just filled in are shown, if the screen is still open.
                if (this.IsDisposed) { return; }
                // BeginInvoke posts the repaint to the UI thread without waiting for it.
                if (this.InvokeRequired) { this.BeginInvoke(new Action(() => ChangeModeofOperation(m_EtherCAT.CurrentECATModeOP))); }
                else { ChangeModeofOperation(m_EtherCAT.CurrentECATModeOP); }
            }
        }
        /// <summary>
        /// The low nibble of AL status selects the state. Bit 0x10 turns the text red. Example:
        /// 0x14 gives nibble 4, so "Safe-Operational" on orange, in red text. A value such as 0x00
        /// falls to the default case and shows as "0x00".
        /// </summary>
        private void UpdateECATStateMachine(byte alstatus)
        {
            if (this.alstatus_backup != alstatus)
            {
                this.alstatus_backup = alstatus;
                switch (alstatus & 0x0F)
                {
                    case 0x01:
                        this.labelStateMachineValue.Text = "Init";
                        this.labelStateMachineValue.BackColor = System.Drawing.Color.Silver;
                        break;
                    case 0x02:
                        this.labelStateMachineValue.Text = "Pre-Operational";
                        this.labelStateMachineValue.BackColor = System.Drawing.Color.Yellow;
                        break;
                    case 0x04:
                        this.labelStateMachineValue.Text = "Safe-Operational";
                        this.labelStateMachineValue.BackColor = System.Drawing.Color.Orange;
                        break;
                    case 0x08:
                        this.labelStateMachineValue.Text = "Operational";
                        this.labelStateMachineValue.BackColor = System.Drawing.Color.PaleGreen;
                        break;
                    case 0x03:
                        this.labelStateMachineValue.Text = "Bootstrap";
                        this.labelStateMachineValue.BackColor = System.Drawing.Color.Aqua;
                        break;
                    default:
                        this.labelStateMachineValue.Text = $"0x{alstatus:X2}";
                        this.labelStateMachineValue.BackColor = System.Drawing.SystemColors.Control;
                        break;
                }
                this.labelStateMachineValue.ForeColor = ((alstatus & 0x10) != 0) ? System.Drawing.Color.Red : System.Drawing.SystemColors.ControlText;
            }
        }
        /// <summary>
        /// Recomputed only when the ESM changed since the last cycle. With the state values 1, 2,
        /// 3, 4 and 8, esm &gt;= 0x04 picks Safe-Operational and Operational. Sync type 2 maps to
        /// DC, 1 to SM event, and anything else to "No mode".
        /// </summary>
        private void UpdateECATSynchronization(byte esm, byte synctype)
        {
            if (this.ecat_state_machine_backup != esm)
            {
                if (esm >= 0x04)
                {
                    if (synctype == 2) { this.labelSync.Text = "DC Sync"; }
                    else if (synctype == 1) { this.labelSync.Text = "SM Event"; }
                    else { this.labelSync.Text = "No mode"; }
                }
                else
                {
                    this.labelSync.Text = "-";
                }
            }
        }
        /// <summary>
        /// Redraws when either mode changes. Names come from the supported-mode list, where a later
        /// entry with the same No overrides an earlier one. Example: mode 8 with display 8 shows
        /// "8"; mode 8 with display 9 shows "8 / 9", with both names in the tooltip.
        /// </summary>
        private void UpdateModeofOperation(byte esm, sbyte mode, sbyte modedp)
        {
            if (this.modeofop_backup != mode || this.modeofopdp_backup != modedp)
            {
                this.modeofop_backup = mode;
                this.modeofopdp_backup = modedp;
                string modename = null;
                string modedpname = null;
                foreach (var modeop in m_EtherCAT.SupportedECATModeOPList)
                {
                    if (mode == modeop.No) { modename = modeop.Name; }
                    if (modedp == modeop.No) { modedpname = modeop.Name; }
                }
                if (string.IsNullOrEmpty(modename)) { modename = "Not Supported Mode"; }
                if (string.IsNullOrEmpty(modedpname)) { modedpname = "Not Supported Mode"; }
                if (mode == modedp)
                {
                    this.labelModeOfOpValue.Text = mode.ToString();
                    this.toolTipECAT.SetToolTip(this.labelModeOfOpValue, modename);
                }
                else
                {
                    this.labelModeOfOpValue.Text = $"{mode} / {modedp}";
                    this.toolTipECAT.SetToolTip(this.labelModeOfOpValue, $"{modename} / {modedpname}");
                }
            }
        }
        /// <summary>
        /// Resetting the ESM cache to 0xFF makes the next cycle treat the state as changed, so
        /// labels of the new rows get their enabled state.
        /// </summary>
        private void ChangeModeofOperation(ECATModeOP modeTarget)
        {
            // The next cycle re-applies the enabled state of the rows for the new objects.
            this.ecat_state_machine_backup = 0xFF;
            foreach (var pic in this.picRelatedObjects) { pic.Visible = false; }
            foreach (var lbl in this.labelRelatedObjects) { lbl.Visible = false; }
            foreach (var txt in this.textRelatedObjects) { txt.Visible = false; }

            if (modeTarget != null)
            {
                this.uC16bitDataControlWord.UpdateStatusName(m_EtherCAT.ControlWordBase, modeTarget.NewControlWord);
                this.uC16bitDataStatusWord.UpdateStatusName(m_EtherCAT.StatusWordBase, modeTarget.NewStatusWord);
                var objects = modeTarget.MonitorObjects;
                if (objects != null)
                {
                    for (int i = 0; i < objects.Length; i++)
                    {
                        // Objects past the tenth have no row and are dropped.
                        if (i >= this.picRelatedObjects.Length || i >= this.labelRelatedObjects.Length) { break; }
                        // The icon tells command objects apart from status objects.
                        this.picRelatedObjects[i].Image = objects[i].isCmd ? Properties.Resources.Image_ObjectCommand : Properties.Resources.Image_ObjectStatus;
                        this.labelRelatedObjects[i].Text = objects[i].Name;
                        this.picRelatedObjects[i].Visible = this.labelRelatedObjects[i].Visible = this.textRelatedObjects[i].Visible = true;
                    }
                }
            }
            else
            {
                this.uC16bitDataControlWord.UpdateStatusName(m_EtherCAT.ControlWordBase, null);
                this.uC16bitDataStatusWord.UpdateStatusName(m_EtherCAT.StatusWordBase, null);
            }
        }
        /// <summary>
        /// Zero shows as plain "0" with no tooltip. 0x7500 is translated as message 500. A high
        /// byte of 0xFF translates the low byte, so 0xFF12 looks up message 0x12 (18). Any other
        /// nonzero code is shown in hex with no tooltip.
        /// </summary>
        private void UpdateErrorCode(byte esm, UInt16 errorcode)
        {
            if (this.errorcode_backup != errorcode)
            {
                this.errorcode_backup = errorcode;
                if (errorcode == 0)
                {
                    this.textBoxErrorCode.BackColor = System.Drawing.SystemColors.Control;
                    this.textBoxErrorCode.Text = "0";
                    this.toolTipECAT.SetToolTip(this.textBoxErrorCode, null);
                }
                else
                {
                    this.textBoxErrorCode.BackColor = System.Drawing.Color.Bisque;
                    this.textBoxErrorCode.Text = $"0x{errorcode:X4}";
                    string descerrcode = "";
                    if ((errorcode == 0x7500)) { descerrcode = $"(0x7500) {m_TargetDevice.LogTranslator.TranslateErrorCodeMessage(500)}"; }
                    else if ((errorcode & 0xFF00) == 0xFF00) { descerrcode = $"(0x{errorcode:X4}) {m_TargetDevice.LogTranslator.TranslateErrorCodeMessage(errorcode & 0xFF)}"; }
                    this.toolTipECAT.SetToolTip(this.textBoxErrorCode, descerrcode.Length > 0 ? descerrcode : null);
                }
            }
        }
        /// <summary>
        /// length caps the loop at ten rows even if more objects arrive. Text is rewritten only
        /// when Value changes, and it is formatted by the object's ToString.
        /// </summary>
        private void UpdateRelativeObjects(byte esm, ECATOBJECT_MONITOR[] objects)
        {
            if (objects != null)
            {
                int length = Math.Min(objects.Length, this.textRelatedObjects.Length);
                for (int i = 0; i < length; i++)
                {
                    if (this.valueRelatedObjects_backup[i] != objects[i].Value)
                    {
                        this.valueRelatedObjects_backup[i] = objects[i].Value;
                        this.textRelatedObjects[i].Text = objects[i].ToString();
                    }
                }
                if (this.ecat_state_machine_backup != esm)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // Command rows need bit 0x08 (Operational), while status rows need 0x04 or
                        // 0x08. Example: esm 0x04 enables status labels and disables command
                        // labels.
                        this.labelRelatedObjects[i].Enabled = objects[i].isCmd ? ((esm & 0x08) != 0) : ((esm & 0x0C) != 0);
                    }
                }
            }
        }
    }
}
