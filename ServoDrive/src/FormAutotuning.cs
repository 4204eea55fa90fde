using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using AutotuningModule;
using AutotuningModule.AtCommand;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using NetworkModule;
using USB_VCP;

namespace ServoDrive
{
    /// <summary>
    /// MDI child that hosts the WPF autotuning screen (AutotuningModule) in an ElementHost and
    /// answers its view model's requests from the connected drive. Servo and alarm state come from
    /// the device's autotuning watch, which the status polling thread refreshes. The WPF parts are
    /// touched only in StartAutotuning, so that where WPF is missing (Mono) Open fails plainly.
    /// </summary>
    public class FormAutotuning : Form
    {
        private readonly DevicePOS m_Device;
        private AutotuningViewModel m_ViewModel;

        /// <summary>
        /// Opens the autotuning screen for the connected drive as a child of mdiParent. Without
        /// WPF the screen cannot be built; a message box says so and the program goes on.
        /// </summary>
        public static void Open(DevicePOS device, Form mdiParent)
        {
            var form = new FormAutotuning(device) { MdiParent = mdiParent };
            try
            {
                form.StartAutotuning();
                form.Show();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                device.IsUpdateAutotuningWatch = false;
                form.Dispose();
                MessageBox.Show(mdiParent, "Autotuning needs WPF (PresentationFramework), which this runtime does not provide.\n" + ex.Message,
                    "Autotuning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public FormAutotuning(DevicePOS device)
        {
            m_Device = device;
            InitializeComponent();

            // Status and error code are read by the polling thread while the screen is open.
            m_Device.AutotuningWatchList.Clear();
            m_Device.AutotuningWatchList.SetID(m_Device.Objects.OBJ_STATUS);
            m_Device.AutotuningWatchList.SetID(m_Device.Objects.OBJ_ERR_CODE);
            m_Device.IsUpdateAutotuningWatch = true;
        }

        /// <summary>
        /// Builds the view model and the control, hands them the dispatcher, the notification
        /// service and the culture and subscribes to the requests; the sequence starts once the
        /// window is shown, since its requests are marshalled to the window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartAutotuning()
        {
            var viewModel = new HostedAutotuningViewModel();
            var autotuning = new Autotuning { DataContext = viewModel };
            viewModel.Notifications = Interaction.GetBehaviors(autotuning).OfType<NotificationService>().FirstOrDefault();

            autotuning.SetDispatcher(autotuning.Dispatcher);
            autotuning.SetNotification();
            autotuning.SetCultureInfo(CultureInfo.CurrentUICulture.Name);

            viewModel.AtCommandEvent += ViewModel_AtCommandEvent;
            viewModel.SlaveStatusEvent += ViewModel_SlaveStatusEvent;
            viewModel.DriveParameterEvent += ViewModel_DriveParameterEvent;
            viewModel.ServoEnableEvent += ViewModel_ServoEnableEvent;
            viewModel.DriveAlarmEvent += ViewModel_DriveAlarmEvent;
            viewModel.CloseEvent += ViewModel_CloseEvent;
            viewModel.FormSizeEvent += ViewModel_FormSizeEvent;
            m_ViewModel = viewModel;

            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = autotuning });
            Shown += (sender, e) => autotuning.Start();
        }

        /// <summary>
        /// The view model as DevExpress' ViewModelSource would build it: NotificationService
        /// returns the service declared in Autotuning.xaml.
        /// </summary>
        private class HostedAutotuningViewModel : AutotuningViewModel
        {
            public INotificationService Notifications { get; set; }
            public override INotificationService NotificationService { get { return Notifications; } }
        }

        #region View model requests
        // All but CloseEvent and FormSizeEvent come from the view model's worker thread.

        private void ViewModel_AtCommandEvent(object sender, AtCommandBase e)
        {
            ushort recv1;
            uint recv2, recv3;
            if (m_Device.Comm.Command_Autotuning((byte)e.FunctionCode, e.Data1, e.Data2, out recv1, out recv2, out recv3))
            {
                e.Data1 = recv1;
                e.Data2 = recv2;
                e.Data3 = recv3;
                e.ReturnCode = 0;
            }
            else
            {
                e.ReturnCode = -1;
            }
        }

        private void ViewModel_SlaveStatusEvent(object sender, SlaveStatusEventArgs e)
        {
            int status = m_Device.Objects.OBJ_STATUS.value;
            e.IsConnected = m_Device.IsConnected();
            e.IsServoEnabled = (status & StorageObjectsList.OBJ_STATUS_TORQUE_EN) != 0;
            e.AlarmCode = ((status & StorageObjectsList.OBJ_STATUS_ALARM) != 0) ? m_Device.Objects.OBJ_ERR_CODE.value : 0;
            e.ReturnCode = 0;
        }

        private void ViewModel_DriveParameterEvent(object sender, DriveParameterEventArgs e)
        {
            ObjectInfo obj = m_Device.Objects.FindObject(e.ParamId);
            int value = 0;
            if (obj != null && m_Device.Comm.Command_ReadObject(obj.ID, ref value))
            {
                e.ParamVal = value;
                e.ReturnCode = 0;
            }
            else
            {
                e.ReturnCode = -1;
            }
        }

        private void ViewModel_ServoEnableEvent(object sender, ServoEnableEventArgs e)
        {
            int command = e.IsEnabled ? StorageObjectsList.OBJ_COMMAND_CMD_TORQUE_ENABLE : StorageObjectsList.OBJ_COMMAND_CMD_TORQUE_DISABLE;
            e.ReturnCode = WriteCommand(command) ? 0 : -1;
        }

        private void ViewModel_DriveAlarmEvent(object sender, DriveAlarmEventArgs e)
        {
            e.ReturnCode = WriteCommand(StorageObjectsList.OBJ_COMMAND_CMD_ALARM_RESET) ? 0 : -1;
        }

        private bool WriteCommand(int command)
        {
            byte result;
            return m_Device.Comm.Command_WriteObject(m_Device.Objects.OBJ_COMMAND.ID, command, out result) && result == 0;
        }

        private void ViewModel_CloseEvent(object sender, EventArgs e)
        {
            // The close sequence has ended and the loop is stopping; the view model no longer
            // holds the window open.
            // A lost connection raises it twice, the second time after the window may be gone.
            if (IsHandleCreated)
                BeginInvoke(new Action(Close));
        }

        private void ViewModel_FormSizeEvent(object sender, SizeEventArgs e)
        {
            if (IsHandleCreated)
                BeginInvoke(new Action(() => ClientSize = new Size(e.Width, e.Height)));
        }
        #endregion

        private void FormAutotuning_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the sequence runs the view model starts its own close and raises CloseEvent.
            if (m_ViewModel != null && !m_ViewModel.CanClose(e.CloseReason))
                e.Cancel = true;
        }

        private void FormAutotuning_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_ViewModel?.Stop();
            m_Device.IsUpdateAutotuningWatch = false;
        }

        #region Layout
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 633);
            Name = "FormAutotuning";
            Text = "Autotuning";
            FormClosing += FormAutotuning_FormClosing;
            FormClosed += FormAutotuning_FormClosed;
            ResumeLayout(false);
        }
        #endregion
    }
}
