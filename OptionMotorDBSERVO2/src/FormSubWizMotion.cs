/*
 * A motion step of a setup wizard that talks to one device over its object interface. InitPage
 * must run first, because it looks up the device objects the other methods use and fills empty
 * text boxes from the shared CalibrationData. CyclicUpdate polls the status object and enables
 * jogging only while bit 8 is set. Pressing a jog button writes the jog parameters and then a jog
 * command, and releasing it sends a stop. The mark buttons copy the current position into the left
 * and right boxes. TryLeavePage checks the inputs, stores them in CalibrationData and raises
 * NextPageRequested.
 */
using NetworkModule;
using NLog;
using System;
using System.Drawing;
using System.Windows.Forms;
using USB_VCP;

namespace OptionMotorDBSERVO2 {
    public partial class FormSubWizMotion : Form, ISubWizard {
        /// <summary>
        /// Command codes are written to OBJ_COMMAND. MODE_JOG is written to OBJ_MODE_OP as the last
        /// step of preparing a jog.
        /// </summary>
        private const int COMMAND_SERVO_ON = 37;
        private const int COMMAND_ALARM_RESET = 38;
        private const int COMMAND_JOG = 258;
        private const int COMMAND_MOTOR_STOP = 34;
        private const int MODE_JOG = 1;

        private readonly DevicePOS m_TargetDevice;
        private readonly Logger m_Logger;

        /// <summary>
        /// The last status value read by CyclicUpdate, so the UI is redrawn only when the status
        /// changes. InitPage resets it to 0 and sets the matching off state.
        /// </summary>
        private int m_AxisStatusBackup;

        /// <summary>
        /// These are assigned only in InitPage. Every handler and TryLeavePage reads them, so they
        /// depend on InitPage having run first.
        /// </summary>
        private ObjectInfo m_OBJ_START_SPD;
        private ObjectInfo m_OBJ_MOVE_SPD;
        private ObjectInfo m_OBJ_POS_ACCR;
        private ObjectInfo m_OBJ_POS_DECR;
        private ObjectInfo m_OBJ_TARGET_POS;
        private ObjectInfo m_OBJ_CUR_POS;

        /// <summary>
        /// A shared instance. InitPage reads speed and acceleration time from it, and TryLeavePage
        /// writes all four values back for later pages to use.
        /// </summary>
        private CalibrationData m_CalibrationData;

        public FormSubWizMotion(DevicePOS device) {
            InitializeComponent();

            // 장비 정보 저장.
            m_TargetDevice = device;

            m_Logger = LogManager.GetLogger("MotorDB");

            m_CalibrationData = CalibrationData.Instance;
        }

        public string Title {
            get {
                return Properties.Resources.KEYWORD_MOTION_TITLE;
            }
        }
        public bool ShowPrevButton {
            get {
                return true;
            }
        }
        public bool ShowNextButton {
            get {
                return true;
            }
        }
        public bool ShowCancelButton {
            get {
                return true;
            }
        }
        public string ButtonTextPrev {
            get {
                return Properties.Resources.KEYWORD_BTN_PREV;
            }
        }
        public string ButtonTextNext {
            get {
                return Properties.Resources.KEYWORD_BTN_NEXT;
            }
        }
        public string ButtonTextCancel {
            get {
                return Properties.Resources.KEYWORD_BTN_CANCEL;
            }
        }

        public event EventHandler NextPageRequested;

        /// <summary>
        /// Boxes are filled only when empty, so values typed on an earlier visit survive coming
        /// back to this page.
        /// </summary>
        public void InitPage() {
            m_OBJ_START_SPD = m_TargetDevice.Objects.FindObject("OBJ_START_SPD");
            m_OBJ_MOVE_SPD = m_TargetDevice.Objects.FindObject("OBJ_MOVE_SPD");
            m_OBJ_POS_ACCR = m_TargetDevice.Objects.FindObject("OBJ_POS_ACCR");
            m_OBJ_POS_DECR = m_TargetDevice.Objects.FindObject("OBJ_POS_DECR");
            m_OBJ_TARGET_POS = m_TargetDevice.Objects.FindObject("OBJ_TARGET_POS");
            m_OBJ_CUR_POS = m_TargetDevice.Objects.FindObject("OBJ_CUR_POS");

            // 보정 이력이 없을 때만.
            if (textBoxMoveSpeed.Text.Length <= 0) {
                textBoxMoveSpeed.Text = m_CalibrationData.MoveSpeed.ToString();
            }
            if (textBoxAccTime.Text.Length <= 0) {
                textBoxAccTime.Text = m_CalibrationData.AccTime.ToString();
            }

            // Jog speed and jog acceleration defaults are fixed literals. Calibration data does
            // not supply them.
            if (textBoxJogSpeed.Text.Length <= 0) {
                textBoxJogSpeed.Text = "10000";
            }
            if (textBoxJogAcc.Text.Length <= 0) {
                textBoxJogAcc.Text = "100";
            }

            // Jogging stays disabled until CyclicUpdate reads a status with bit 8 set.
            buttonNJog.Enabled = false;
            buttonPJog.Enabled = false;
            pictureBoxONOFF.Image = Properties.Resources.Image_SVOFF;
            m_AxisStatusBackup = 0;
        }
        /// <summary>
        /// Any failed check returns false without a message, so the page stays open. Two of the
        /// checks also move focus to the right-position box.
        /// </summary>
        public bool TryLeavePage() {
            int nLeftPos = 0;
            if ((textBoxLeftPos.Text.Length <= 0) || (int.TryParse(textBoxLeftPos.Text, out nLeftPos) == false)) {
                return false;
            }
            int nRightPos = 0;
            if ((textBoxRightPos.Text.Length <= 0) || (int.TryParse(textBoxRightPos.Text, out nRightPos) == false)) {
                return false;
            }
            uint nMoveSpeed = 0;
            if ((textBoxMoveSpeed.Text.Length <= 0) || (uint.TryParse(textBoxMoveSpeed.Text, out nMoveSpeed) == false)) {
                return false;
            }
            ushort nAccTime = 0;
            if ((textBoxAccTime.Text.Length <= 0) || (ushort.TryParse(textBoxAccTime.Text, out nAccTime) == false)) {
                return false;
            }
            // The difference is taken in long so that extreme inputs cannot overflow. For example,
            // left = int.MaxValue and right = -1 give 2147483648, which is rejected below. Equal
            // positions give 0 and are rejected as well.
            long nMin_Range = Math.Abs((long)nLeftPos - (long)nRightPos);
            if (nMin_Range == 0) {
                textBoxRightPos.Focus();
                return false;
            }
            if (nMin_Range > int.MaxValue) {
                textBoxRightPos.Focus();
                return false;
            }
            int nCurPos = 0;
            // The live position is read so the nearer point can be chosen as the start. A read
            // failure blocks leaving the page.
            if (m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref nCurPos) == false) {
                return false;
            }
            // Example: current 100, left 1000, right 0. The distances are 900 and 100, so the
            // values swap: StartPosition = 0 and EndPosition = 1000.
            if (Math.Abs(nCurPos - nLeftPos) > Math.Abs(nCurPos - nRightPos)) {
                // 정지한 위치에서 Left / Right 위치까지 거리가 큰 값이 작은 값이 되게 스왑.
                var nTemp = nLeftPos;
                nLeftPos = nRightPos;
                nRightPos = nTemp;
            }

            m_CalibrationData.StartPosition = nLeftPos;
            m_CalibrationData.EndPosition = nRightPos;
            m_CalibrationData.MoveSpeed = nMoveSpeed;
            m_CalibrationData.AccTime = nAccTime;

            // The event is raised before returning true, so subscribers see the updated
            // CalibrationData.
            if (NextPageRequested != null) {
                NextPageRequested(this, null);
            }

            return true;
        }
        public bool TryCancel() {
            return true;
        }
        /// <summary>
        /// If the status read fails, the UI keeps its last state. An unchanged status returns
        /// early, so only transitions repaint.
        /// </summary>
        public void CyclicUpdate() {
            int nStatus = 0;
            if (m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus) == false) {
                return;
            }
            if (m_AxisStatusBackup == nStatus) {
                return;
            }

            m_AxisStatusBackup = nStatus;

            Image pImage;
            bool bSVON;
            // Bit 8 of the status picks both the image and whether the two jog buttons are usable.
            if ((m_AxisStatusBackup & (1 << 8)) != 0) {
                pImage = Properties.Resources.Image_SVON;
                bSVON = true;
            } else {
                pImage = Properties.Resources.Image_SVOFF;
                bSVON = false;
            }
            // The image is assigned only when the reference differs from the one shown.
            if (pictureBoxONOFF.Image != pImage) {
                pictureBoxONOFF.Image = pImage;
            }
            buttonPJog.Enabled = bSVON;
            buttonNJog.Enabled = bSVON;
        }

        #region Motion_Button

        /// <summary>
        /// The current position is copied into the box as an integer string. A failed read leaves
        /// the box unchanged.
        /// </summary>
        private void buttonMarkLeftPos_Click(object sender, EventArgs e) {
            int nCurPos = 0;
            if (m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref nCurPos) == false) {
                return;
            }

            textBoxLeftPos.Text = nCurPos.ToString();
        }
        private void buttonMarkRightPos_Click(object sender, EventArgs e) {
            int nCurPos = 0;
            if (m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref nCurPos) == false) {
                return;
            }

            textBoxRightPos.Text = nCurPos.ToString();
        }

        /// <summary>
        /// The write result is ignored. The display follows the device through the status that
        /// CyclicUpdate polls.
        /// </summary>
        private void buttonON_Click(object sender, EventArgs e) {
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_SERVO_ON, out nResult);
        }
        private void buttonAlarmReset_Click(object sender, EventArgs e) {
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_ALARM_RESET, out nResult);
        }

        /// <summary>
        /// Space held on the focused button works like the left mouse button. Press prepares the
        /// objects and starts the jog, and release stops it. A validation or write failure skips
        /// the jog command.
        /// </summary>
        private void buttonNJog_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Space) {
                return;
            }
            if (UpdateObjects_Jog(true) == false) {
                return;
            }

            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_JOG, out nResult);
        }
        private void buttonNJog_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            if (UpdateObjects_Jog(true) == false) {
                return;
            }

            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_JOG, out nResult);
        }
        /// <summary>
        /// Stop is sent directly, without checking the inputs, so a release always tries to halt
        /// the motor.
        /// </summary>
        private void buttonNJog_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Space) {
                return;
            }
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_MOTOR_STOP, out nResult);
        }
        private void buttonNJog_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_MOTOR_STOP, out nResult);
        }

        /// <summary>
        /// The positive jog buttons mirror the negative ones, passing false so the target becomes
        /// the object's maximum.
        /// </summary>
        private void buttonPJog_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Space) {
                return;
            }
            if (UpdateObjects_Jog(false) == false) {
                return;
            }

            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_JOG, out nResult);
        }
        private void buttonPJog_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            if (UpdateObjects_Jog(false) == false) {
                return;
            }

            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_JOG, out nResult);
        }
        private void buttonPJog_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Space) {
                return;
            }
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_MOTOR_STOP, out nResult);
        }
        private void buttonPJog_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            byte nResult;
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, COMMAND_MOTOR_STOP, out nResult);
        }

        /// <summary>
        /// Writes happen in this order: target, speed, acceleration, deceleration, mode. The first
        /// failure returns false, and any values already written stay on the device.
        /// </summary>
        private bool UpdateObjects_Jog(bool bDEC) {
            uint nSpeed = 0;
            uint nAcc = 0;
            if (uint.TryParse(textBoxJogSpeed.Text, out nSpeed) == false) {
                textBoxJogSpeed.Focus();
                return false;
            }
            // For a uint this only rejects zero. It also keeps the division below from dividing by
            // zero.
            if (nSpeed <= 0) {
                textBoxJogSpeed.Focus();
                return false;
            }
            if (uint.TryParse(textBoxJogAcc.Text, out nAcc) == false) {
                textBoxJogAcc.Focus();
                return false;
            }
            if (nAcc <= 0) {
                textBoxJogAcc.Focus();
                return false;
            }

            byte nResult;
            // The jog runs toward an end of the target range: min + 1 for the negative direction,
            // max for the positive one.
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_TARGET_POS.ID, (bDEC) ? m_OBJ_TARGET_POS.min + 1 : m_OBJ_TARGET_POS.max, out nResult) == false) {
                return false;
            }

            // Axis Move Speed.
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_MOVE_SPD.ID, (int)nSpeed, out nResult) == false) {
                textBoxJogSpeed.Focus();
                return false;
            }
            // Axis Acceleration Rate / Deceleration Rate.
            long nRate = (long)((((long)nSpeed - m_OBJ_START_SPD.value) * 1000.0f) / nAcc);
            if (nRate < m_OBJ_POS_ACCR.min) {
                nAcc = (uint)m_OBJ_POS_ACCR.min;
            } else if (nRate > m_OBJ_POS_ACCR.max) {
                nAcc = (uint)m_OBJ_POS_ACCR.max;
            } else {
                nAcc = (uint)nRate;
            }
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_ACCR.ID, (int)nAcc, out nResult) == false) {
                textBoxJogAcc.Focus();
                return false;
            }
            // Deceleration gets the same clamped rate as acceleration.
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_DECR.ID, (int)nAcc, out nResult) == false) {
                textBoxJogAcc.Focus();
                return false;
            }

            // The mode switch is written last, so jog mode is set only after all motion parameters
            // were accepted.
            if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_MODE_OP.ID, MODE_JOG, out nResult) == false) {
                return false;
            }

            return true;
        }

        #endregion
    }
}
