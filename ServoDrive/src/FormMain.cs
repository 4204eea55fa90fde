/*
 * Connects a single drive on the chosen serial port and builds the menus, each drive entry paired
 * with a test of what it needs; UpdateMenuState reapplies those tests after connect and
 * disconnect. A 200 ms timer calls CyclicUpdateViewData on ISubForm children and moves the drive's
 * queued log messages into the bottom list. A disconnect may arrive on any thread and is passed to
 * CloseDevice on the UI thread, which drains the log, closes every child and clears the device.
 * Loader progress reaches the status strip the same way, and closing the window drops the
 * singleton subscriptions and closes the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using NetworkModule;
using OptionEtherCAT;
using OptionMotorDBSERVO2;
using USB_VCP;

namespace ServoDrive
{
    /// <summary>
    /// Main window: an MDI container that connects one drive through ManagerDevices, opens the
    /// option screens from its menu, calls CyclicUpdateViewData on every open ISubForm and shows
    /// the drive's log messages at the bottom.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Null while no drive is connected; every menu test, OnDevice and DrainLog check it first.
        /// </summary>
        private DevicePOS m_Device;
        // Menu entries that need a connected drive, each with what it needs of that drive; they are
        // enabled only while such a drive is connected.
        private readonly Dictionary<ToolStripItem, Func<DevicePOS, bool>> m_DeviceItems = new Dictionary<ToolStripItem, Func<DevicePOS, bool>>();

        /// <summary>
        /// The subscriptions are to process-wide singletons, so FormMain_FormClosed removes them
        /// again.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            ManagerDevices.Instance.DeviceDisconnected += ManagerDevices_DeviceDisconnected;
            DataLoadingManager.Instance.ProgressChanged += DataLoader_ProgressChanged;
            DataLoadingManager.Instance.WorkerCompleted += DataLoader_WorkerCompleted;
            // The port list is read once at start; the Refresh ports entry repeats it.
            RefreshPorts();
            UpdateMenuState();
        }

        #region Connection
        private void RefreshPorts()
        {
            // The first port is preselected so Connect works at once when one exists.
            comboPort.Items.Clear();
            foreach (string port in ManagerDevices.GetComPortNames())
                comboPort.Items.Add(port);
            if (comboPort.Items.Count > 0)
                comboPort.SelectedIndex = 0;
        }

        private void menuConnect_Click(object sender, EventArgs e)
        {
            string port = comboPort.Text;
            // An empty port list leaves the text empty, and Connect does nothing.
            if (port.Length == 0)
                return;

            Cursor = Cursors.WaitCursor;
            // Blocks the UI thread until the connect attempt ends; the wait cursor shows this.
            CONNECT_RESULT result = ManagerDevices.Instance.ConnectVCP(port);
            Cursor = Cursors.Default;
            if (result != CONNECT_RESULT.SUCCESS)
            {
                MessageBox.Show(this, ConnectResultMessage(result, port), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The DevicePOS constructor has already queued the object list and called
            // InitializeReadStatus, so polling and log collection can start now.
            m_Device = ManagerDevices.Instance.Device;
            ManagerDevices.Instance.StartReadStatus();
            ManagerDevices.Instance.StartLogCollector();
            UpdateMenuState();
        }

        /// <summary>
        /// Readable text for the known failures; any other result shows its enum name.
        /// </summary>
        private static string ConnectResultMessage(CONNECT_RESULT result, string port)
        {
            switch (result)
            {
                case CONNECT_RESULT.FAIL_CONNECT_PORT:
                    return string.Format("Cannot open port {0}.", port);
                case CONNECT_RESULT.FAIL_VERIFY_CONNECTION:
                    return string.Format("The device on {0} does not answer.", port);
                case CONNECT_RESULT.FAIL_READ_NETWORK_TYPE:
                    return "Cannot read the network type of the drive.";
                case CONNECT_RESULT.UNKNOWN_NETWORK:
                    return "The drive has a network type that is not supported.";
                case CONNECT_RESULT.NO_MODEL_DESC_FILE:
                    return "No model description file matches the drive.";
                default:
                    return result.ToString();
            }
        }

        /// <summary>
        /// Raised on whichever thread closed the link, before ManagerDevices forgets the device.
        /// </summary>
        private void ManagerDevices_DeviceDisconnected(object sender, EventArgs e)
        {
            // Read here, on the raising thread, because the manager forgets the device once the
            // event returns.
            DevicePOS device = ManagerDevices.Instance.Device;
            if (InvokeRequired)
                BeginInvoke(new Action(() => CloseDevice(device)));
            else
                CloseDevice(device);
        }

        private void CloseDevice(DevicePOS device)
        {
            // Runs while m_Device is still set, since DrainLog does nothing without it, so the
            // last messages still reach the log view.
            DrainLog();
            // Every child window is a screen of the one connected drive.
            foreach (Form child in MdiChildren)
                child.Close();
            // A device that is not the current one, such as a stale event after reconnecting,
            // leaves m_Device as it is.
            if (m_Device == device)
                m_Device = null;
            UpdateMenuState();
        }

        private void UpdateMenuState()
        {
            bool connected = m_Device != null;
            foreach (KeyValuePair<ToolStripItem, Func<DevicePOS, bool>> item in m_DeviceItems)
                item.Key.Enabled = connected && item.Value(m_Device);
            menuConnect.Enabled = !connected;
            comboPort.Enabled = !connected;
            // The title uses the combo text, which stays fixed while connected because the combo
            // is disabled.
            Text = connected ? string.Format("ServoDrive - {0} ({1})", m_Device.ModelDesc.ModelName, comboPort.Text) : "ServoDrive";
        }
        #endregion

        #region Screens
        /// <summary>
        /// Shows a screen of the connected drive as an MDI child; it is closed when the drive goes.
        /// A screen of that kind that is already open is brought to the front instead.
        /// </summary>
        private void ShowSubForm<T>(Func<T> create) where T : Form
        {
            // Keeps one window per screen type; create runs only when none is open.
            if (ActivateChild<T>())
                return;
            T form = create();
            form.MdiParent = this;
            form.Show();
        }

        /// <summary>
        /// Brings the open child of type T to the front; false when there is none.
        /// </summary>
        private bool ActivateChild<T>() where T : Form
        {
            T form = MdiChildren.OfType<T>().FirstOrDefault();
            form?.Activate();
            return form != null;
        }

        /// <summary>
        /// Runs a parameter file job once StorageEtherCATObjects holds the object list and the
        /// values read afresh from the drive, since the job works on what it holds.
        /// </summary>
        private static void WithDriveValues(DevicePOS device, Action<DevicePOS> job)
        {
            // The cast holds because every caller is behind the EtherCAT test.
            StorageEtherCATObjects objects = ((VCPComm_EtherCAT)device.Network).ECATObjects;
            // The steps are chained: the object list loads first, then values are reloaded and
            // queued, and the job runs only after the values arrive.
            objects.AddLoadingQueueObjectList(() =>
            {
                objects.ReloadObjectValue();
                objects.AddLoadingQueueObjectValue(() => job(device));
            });
        }

        private void ShowDialogForm(Form form)
        {
            // Disposes the dialog after it closes, so each menu click builds a new one.
            using (form)
                form.ShowDialog(this);
        }

        /// <summary>
        /// Wraps a job that needs the connected drive as a menu click handler.
        /// </summary>
        private EventHandler OnDevice(Action<DevicePOS> job)
        {
            return (sender, e) =>
            {
                // m_Device is read at click time, not when the menu was built, so the handler
                // follows reconnects.
                if (m_Device != null)
                    job(m_Device);
            };
        }
        #endregion

        #region Loading progress
        // Raised by the loader jobs' workers; a job queued off the UI thread reports on its own.
        private void DataLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Calls itself again on the UI thread, so only that thread touches the strip.
                BeginInvoke(new Action(() => DataLoader_ProgressChanged(sender, e)));
                return;
            }
            // A state that is not a string shows an empty label.
            statusLoading.Text = e.UserState as string;
            progressLoading.Value = e.ProgressPercentage;
            progressLoading.Visible = true;
        }

        private void DataLoader_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => DataLoader_WorkerCompleted(sender, e)));
                return;
            }
            statusLoading.Text = "";
            progressLoading.Visible = false;
        }
        #endregion

        #region Cyclic update and log
        /// <summary>
        /// Runs on the UI thread every 200 ms from startup, whether or not a drive is connected.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            foreach (Form child in MdiChildren)
            {
                // Children that are not ISubForm, such as the autotuning window, are not polled.
                if (child is ISubForm subform)
                    subform.CyclicUpdateViewData();
            }
            DrainLog();
        }

        /// <summary>
        /// Moves the log messages that the log collector queued into the log view.
        /// </summary>
        private void DrainLog()
        {
            // Returns before BeginUpdate when there is nothing to add, so the list is not redrawn
            // each tick.
            if (m_Device == null || m_Device.LogPacketQueue.IsEmpty)
                return;

            listBoxLog.BeginUpdate();
            LOGMSG_PACKET pkt;
            while (m_Device.LogPacketQueue.TryDequeue(out pkt))
                listBoxLog.Items.Add(string.Format("{0} {1} {2}", pkt.TranslatedTime, pkt.Level, pkt.TranslatedMessage));
            // Scrolls to the newest message after the batch is added.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
            listBoxLog.EndUpdate();
        }
        #endregion

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer stops first so no tick reaches the device while the manager is closing.
            timerUpdate.Stop();
            ManagerDevices.Instance.DeviceDisconnected -= ManagerDevices_DeviceDisconnected;
            DataLoadingManager.Instance.ProgressChanged -= DataLoader_ProgressChanged;
            DataLoadingManager.Instance.WorkerCompleted -= DataLoader_WorkerCompleted;
            ManagerDevices.Instance.Close();
        }

        #region Layout
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuDevice;
        private ToolStripComboBox comboPort;
        private ToolStripMenuItem menuConnect;
        private ListBox listBoxLog;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLoading;
        private ToolStripProgressBar progressLoading;
        private Splitter splitterLog;
        private Timer timerUpdate;
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private ToolStripMenuItem AddMenu(string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menuStrip.Items.Add(menu);
            return menu;
        }

        private ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            menu.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// Adds an entry for a job on the connected drive; available tells what the job needs of it.
        /// </summary>
        private void AddDeviceItem(ToolStripMenuItem menu, string text, Action<DevicePOS> job, Func<DevicePOS, bool> available = null)
        {
            // An entry without a test is enabled for any connected drive, as Disconnect and
            // Firmware update are.
            m_DeviceItems.Add(AddItem(menu, text, OnDevice(job)), available ?? (device => true));
        }

        /// <summary>
        /// The later-added control docks first: the menu takes the top, the status strip the very
        /// bottom, the log above it and the splitter above the log, with the MDI area filling the
        /// rest. Autotuning checks for an open window itself, because it opens through
        /// FormAutotuning.Open instead of ShowSubForm.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            menuStrip = new MenuStrip();
            listBoxLog = new ListBox();
            statusStrip = new StatusStrip();
            statusLoading = new ToolStripStatusLabel();
            progressLoading = new ToolStripProgressBar();
            splitterLog = new Splitter();
            timerUpdate = new Timer(components);
            SuspendLayout();

            menuDevice = AddMenu("&Device");
            comboPort = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            menuStrip.Items.Add(comboPort);
            AddItem(menuDevice, "&Refresh ports", (s, e) => RefreshPorts());
            menuConnect = AddItem(menuDevice, "&Connect", menuConnect_Click);
            AddDeviceItem(menuDevice, "D&isconnect", device => ManagerDevices.Instance.Close());
            menuDevice.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuDevice, "E&xit", (s, e) => Close());

            // Every screen casts device.Network to VCPComm_EtherCAT.
            Func<DevicePOS, bool> ethercat = device => device.Network is VCPComm_EtherCAT;
            ToolStripMenuItem menuEtherCAT = AddMenu("&EtherCAT");
            AddDeviceItem(menuEtherCAT, "&Monitor", device => ShowSubForm(() => new SubFormEtherCATMonitor(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "&Parameters", device => ShowSubForm(() => new SubFormEtherCATParameters(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "&Save parameters", SubFormEtherCATParameters.ParamSave, ethercat);
            AddDeviceItem(menuEtherCAT, "&Restore default parameters", SubFormEtherCATParameters.ParamSetToDefault, ethercat);
            AddDeviceItem(menuEtherCAT, "E&xport parameters...", device => WithDriveValues(device, SubFormEtherCATParameters.ParamExport), ethercat);
            AddDeviceItem(menuEtherCAT, "&Import parameters...", device => WithDriveValues(device, SubFormEtherCATParameters.ParamImport), ethercat);
            menuEtherCAT.DropDownItems.Add(new ToolStripSeparator());
            AddDeviceItem(menuEtherCAT, "&Object list", device => ShowSubForm(() => new SubFormEtherCATObjectList(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "&Diagnosis history", device => ShowSubForm(() => new SubFormDiagnosisHistory(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "&Network status", device => ShowSubForm(() => new SubFormEtherCATNetworkStatus(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "PDO &mapping", device => ShowDialogForm(new FormECATPDOMapping(device)), ethercat);
            AddDeviceItem(menuEtherCAT, "Packet &timing", device => ShowSubForm(() => new FormPacketTiming(device)), ethercat);
            menuEtherCAT.DropDownItems.Add(new ToolStripSeparator());
            AddDeviceItem(menuEtherCAT, "&Firmware update...", SubFormEtherCATParameters.FirmwareUpdate);
            AddItem(menuEtherCAT, "&EFW motor DB converter", (s, e) => ShowDialogForm(new FormEfwMotorDBConverter()));

            // The motor DB jobs need a model with the MotorDB feature.
            Func<DevicePOS, bool> motordb = device => device.MotorDB != null;
            ToolStripMenuItem menuMotorDB = AddMenu("&Motor DB");
            AddDeviceItem(menuMotorDB, "Motor DB &table", device => ShowSubForm(() => new SubFormMotorDBTable(device)), motordb);
            AddDeviceItem(menuMotorDB, "Motor DB &download...", SubFormMotorDBTable.MotorDBDownload, motordb);
            AddDeviceItem(menuMotorDB, "&Save motor DB", SubFormMotorDBTable.SaveMotorDB, motordb);
            menuMotorDB.DropDownItems.Add(new ToolStripSeparator());
            AddDeviceItem(menuMotorDB, "&Encoder resolution", SubFormMotorDBTable.MotorDBEncRes, motordb);
            AddDeviceItem(menuMotorDB, "Encoder &calibration", SubFormMotorDBTable.EncCalibration, motordb);
            AddDeviceItem(menuMotorDB, "Motor &info download...", SubFormMotorDBTable.MotorInfoDownload, motordb);

            ToolStripMenuItem menuTools = AddMenu("&Tools");
            AddDeviceItem(menuTools, "&Autotuning", device =>
            {
                if (!ActivateChild<FormAutotuning>())
                    FormAutotuning.Open(device, this);
            });

            listBoxLog.Dock = DockStyle.Bottom;
            listBoxLog.Height = 140;
            listBoxLog.IntegralHeight = false;
            listBoxLog.Font = new Font(FontFamily.GenericMonospace, 9F);
            splitterLog.Dock = DockStyle.Bottom;

            // Without a text or a visible bar the strip would shrink to nothing under Mono.
            statusStrip.AutoSize = false;
            progressLoading.Visible = false;
            statusStrip.Items.Add(statusLoading);
            statusStrip.Items.Add(progressLoading);

            timerUpdate.Interval = 200;
            timerUpdate.Tick += timerUpdate_Tick;
            timerUpdate.Start();

            ClientSize = new Size(1024, 720);
            Controls.Add(splitterLog);
            Controls.Add(listBoxLog);
            Controls.Add(statusStrip);
            Controls.Add(menuStrip);
            IsMdiContainer = true;
            MainMenuStrip = menuStrip;
            Name = "FormMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ServoDrive";
            FormClosed += FormMain_FormClosed;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
