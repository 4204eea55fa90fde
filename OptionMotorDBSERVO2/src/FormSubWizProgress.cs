/*
 * Runs an encoder calibration on a servo drive and does the device work on a BackgroundWorker.
 * InitPage looks up the drive objects by name and starts WorkLoading, which runs four steps in
 * order: enable torque, move to StartPosition, switch on calibration mode and move to EndPosition,
 * then end calibration and store the feedback step size in the shared CalibrationData. A step
 * returns false on cancellation or failure, and MoveStop and EndCalibration are then sent. The
 * worker writes m_ResultMessage and m_ElapseTimeExpected, and CyclicUpdate and the completed
 * handler read them. That handler records Result and raises NextPageRequested unless the run was
 * cancelled.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using NetworkModule;
using USB_VCP;
using NLog;
using OptionMotorDBSERVO2.Properties;

namespace OptionMotorDBSERVO2
{
    public partial class FormSubWizProgress : Form, ISubWizard
    {
        private readonly DevicePOS m_TargetDevice;
        private readonly IVCPComm m_DrvComm;
        private readonly Logger m_Logger;

        /// <summary>
        /// A new worker is created on every InitPage call, and TryCancel and CyclicUpdate test it
        /// for null before use.
        /// </summary>
        public BackgroundWorker bgworker;          // Background Worker
        /// <summary>
        /// These are filled by name lookups in InitPage, and the step methods use their IDs, so
        /// InitPage must run before the worker starts.
        /// </summary>
        private ObjectInfo m_OBJ_START_SPD = null;
        private ObjectInfo m_OBJ_MOVE_SPD = null;
        private ObjectInfo m_OBJ_POS_ACCR = null;
        private ObjectInfo m_OBJ_POS_DECR = null;
        private ObjectInfo m_OBJ_TARGET_POS = null;
        private ObjectInfo m_OBJ_CUR_POS = null;

        /// <summary>
        /// Pause after torque enable succeeds, before the move to the start position begins.
        /// </summary>
        TimeSpan m_delayServoOn = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// The settle delays after steps 2 and 3 and the measuring delay are also added into the
        /// expected duration shown to the user.
        /// </summary>
        TimeSpan m_delayStartPos = TimeSpan.FromMilliseconds(500);
        TimeSpan m_delayEncMeasure = TimeSpan.FromMilliseconds(500);
        TimeSpan m_delayEndPos = TimeSpan.FromMilliseconds(1000);

        private CalibrationData m_CalibrationData = null;
        /// <summary>
        /// Set on the worker thread by the step that fails. It is reset to empty in InitPage, and
        /// the completed handler shows a dialog only when it is not empty.
        /// </summary>
        private String m_ResultMessage = null;

        DateTime m_TimeStart;
        /// <summary>
        /// This stays zero until step 2 computes it, so the counter shows "/ 000" until then.
        /// </summary>
        TimeSpan m_ElapseTimeExpected;

        public FormSubWizProgress(DevicePOS device)
        {
            InitializeComponent();

            m_TargetDevice = device;
            m_DrvComm = m_TargetDevice.Comm;
            m_Logger = LogManager.GetLogger("MotorDB");
            m_CalibrationData = CalibrationData.Instance;
        }

        public String Title => Resources.KEYWORD_PROGRESS_TITLE;
        public bool ShowPrevButton => false;
        public bool ShowNextButton => true;
        public bool ShowCancelButton => true;
        public string ButtonTextPrev => Resources.KEYWORD_BTN_PREV;
        public string ButtonTextNext => Resources.KEYWORD_BTN_NEXT;
        public string ButtonTextCancel => Resources.KEYWORD_BTN_CANCEL;

        public event EventHandler NextPageRequested;

        public void InitPage()
        {
            m_OBJ_START_SPD = m_TargetDevice.Objects.FindObject("OBJ_START_SPD");
            m_OBJ_MOVE_SPD = m_TargetDevice.Objects.FindObject("OBJ_MOVE_SPD");
            m_OBJ_POS_ACCR = m_TargetDevice.Objects.FindObject("OBJ_POS_ACCR");
            m_OBJ_POS_DECR = m_TargetDevice.Objects.FindObject("OBJ_POS_DECR");
            m_OBJ_TARGET_POS = m_TargetDevice.Objects.FindObject("OBJ_TARGET_POS");
            m_OBJ_CUR_POS = m_TargetDevice.Objects.FindObject("OBJ_CUR_POS");
            // The message must be empty at the start of every run, or a stale failure text from an
            // earlier run would be shown.
            m_ResultMessage = "";
            m_TimeStart = DateTime.Now;
            m_ElapseTimeExpected = TimeSpan.Zero;

            bgworker = new BackgroundWorker();
            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
            bgworker.DoWork += new DoWorkEventHandler(WorkLoading);
            bgworker.ProgressChanged += new ProgressChangedEventHandler(bgworker_ProgressChanged);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgworker_RunWorkerCompleted);

            // The comm object travels as e.Argument, which the step methods cast back to IVCPComm.
            bgworker.RunWorkerAsync(m_DrvComm);
        }

        public bool TryLeavePage()
        {
            ObjectInfo obj;

            // The stored encoder-count flag is written only if the drive exposes OBJ_USE_ENCCNT
            // and the value is nonzero. The write's result is not checked.
            if ((obj = m_TargetDevice.Objects.FindObject("OBJ_USE_ENCCNT")) != null)
            {
                if(m_CalibrationData.bUseEncCnt != 0) {
                    byte result;
                    m_TargetDevice.Comm.Command_WriteObject(obj.ID, m_CalibrationData.bUseEncCnt, out result);
                }
            }

            if (NextPageRequested != null)
            {
                NextPageRequested(this, null);
            }
            return true;
        }

        public bool TryCancel()
        {
            if (bgworker != null && bgworker.IsBusy)
            {
                // CancelAsync only sets CancellationPending. The worker notices it at its next
                // check between steps or inside a polling loop, so the drive may keep moving until
                // then.
                bgworker.CancelAsync();
            }

            return true;
        }

        public void CyclicUpdate()
        {
            if (bgworker != null && bgworker.IsBusy)
            {
                TimeSpan elapseTime = DateTime.Now - m_TimeStart;
                // Both values are truncated to whole seconds and padded to three digits. For
                // example, 7.9 s elapsed against 42.3 s expected shows "007 / 042 [s]".
                labelElapse.Text = string.Format("{0:D3} / {1:D3} [s]", (int)elapseTime.TotalSeconds, (int)m_ElapseTimeExpected.TotalSeconds);
            }
        }

        private void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Every ReportProgress call in this class passes either 0 or a percentage clamped to
            // 0..100, with a resource string as UserState.
            progressBarCalibration.Value = e.ProgressPercentage;
            labelProgressMessage.Text = (String)e.UserState;
        }

        private void bgworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run leaves CalibrationData.Result unchanged and does not advance the
            // wizard.
            if (e.Cancelled == true)
                return;

            // The short-circuit matters here: when e.Error is set, reading e.Result would throw,
            // so that read only happens after Error is known to be null.
            if (e.Error == null && (bool)e.Result == true)
            {
                // 성공적으로 캘리브레이션 완료
                m_CalibrationData.Result = true;
            }
            else
            {
                // 도중에 실패
                m_CalibrationData.Result = false;
                // The message can be empty, for example after cancellation or when step 2 fails to
                // read the status. In that case the failure is only logged.
                if (m_ResultMessage.Length > 0)
                {
                    MessageBox.Show(m_ResultMessage, Resources.MSGTITLE_ENCCALIBRATION_FAIL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            if (NextPageRequested != null)
            {
                // This is raised on both success and failure, so the wizard moves on to the page
                // that reports Result.
                NextPageRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Each step runs only if the previous one returned true, with a fixed pause after each. If
        /// any step fails, is cancelled or throws, bResult stays false and the drive is told to
        /// stop and leave calibration mode.
        /// </summary>
        private void WorkLoading(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker senderworker = sender as BackgroundWorker;
            IVCPComm vcpcomm = (IVCPComm)e.Argument;

            bool bResult = false;
            // Result is set to false first, so a run that ends early reports failure.
            if(e != null)
                e.Result = false;

            try
            {
                // 1. 서보 그미처마안 하기
                if (SubWorkServoEnable(sender, e) == true)
                {
                    Thread.Sleep(m_delayServoOn);

                    // 2. 영점 위치로 이동
                    if (SubWorkMoveStartPosition(sender, e) == true)
                    {
                        Thread.Sleep(m_delayStartPos);

                        // 3. 종점 위치로 이동, 측정값 저장
                        if (SubWorkMoveEndPosition(sender, e) == true)
                        {
                            Thread.Sleep(m_delayEndPos);

                            // 4. 결과 값을 읽어옴
                            if (SubWorkReadResult(sender, e) == true)
                            {
                                bResult = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches any exception from a step, including the comm layer or
                // TimeSpan.FromSeconds when MoveSpeed is zero. The exception text then becomes the
                // dialog message.
                bResult = false;
                m_ResultMessage = ex.Message;
                m_Logger.Fatal("CALIB-CRT Calibration error: {0}", ex.Message);
            }


            // 결과를 저장
            if (bResult == false)
            {
                // 캘리브레이션 실패
                SubWorkCancelCalibMode(sender, e);
            }

            if (e != null)
            {
                // Cancel is set only when a cancel was requested. The completed handler then
                // ignores Result, even though the cancel cleanup has already run.
                if (senderworker != null && senderworker.CancellationPending == true)
                {
                    e.Cancel = true;
                }

                e.Result = bResult;
            }
        }

        // 1. 서보 그미처마안 하기
        private bool SubWorkServoEnable(object sender, DoWorkEventArgs e)
        {
            // This local shadows the bgworker field. It is the sender passed by DoWork, which is
            // the same worker.
            BackgroundWorker bgworker = sender as BackgroundWorker;
            IVCPComm vcpcomm = (IVCPComm)e.Argument;
            int nStatus = 0;
            byte bResult;

            // Start of 1 step : enable servo
            bgworker.ReportProgress(0, Properties.Resources.MESSAGE_ENCCALIB_ENABLE);

            m_Logger.Warn("CALIB-DBG Enable Calibration Mode");

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 서보가 이미 먹었는지 체크 / 안먹어 있으면 서보 인에이블 
            m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus);
            // The first status read's return value is ignored. If that read fails, nStatus stays
            // 0, so the code takes the enable path. If TorqueOn is already set, the step skips
            // straight to the final cancel check.
            if ((nStatus & (int)NetworkModule.SERVOSTATUS.TorqueOn) == 0)
            {
                // Torque On 신호 주고

                // 비상 정지인지 체크
                if (bgworker != null && bgworker.CancellationPending == true)
                {
                    return false;
                }

                // 5초 후에도 Torqe On이 되지 않으면 실패
                DateTime timeFailed = DateTime.Now.AddSeconds(5);

                // The 5-second deadline is taken before this write, so the write's own duration
                // counts against it.
                if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.TorqueEnable, out bResult) == false)
                {
                    m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                    m_Logger.Fatal("CALIB-CRT Failed to Torque Enable! (result: {0})", bResult);
                    return false;
                }

                // The status is polled about every millisecond. The TorqueOn bit means success,
                // and either alarm bit means failure. A failed status read counts as neither, so
                // the loop keeps trying until the deadline.
                do
                {
                    // 비상 정지인지 체크
                    if (bgworker != null && bgworker.CancellationPending == true)
                    {
                        return false;
                    }

                    if (m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus) == true)
                    {
                        if ((nStatus & (int)NetworkModule.SERVOSTATUS.TorqueOn) != 0)
                        {
                            // 서보 레디 되서 나왓다
                            break;
                        }
                        else if ((nStatus & (int)NetworkModule.SERVOSTATUS.MechAlarm) != 0 || (nStatus & (int)NetworkModule.SERVOSTATUS.DriverAlarm) != 0)
                        {
                            // 알람이 났마. 기구적 알람이라고 출력
                            m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_ALARM;
                            m_Logger.Fatal("CALIB-CRT Alarm was detected!");
                            return false;
                        }
                    }

                    // For example, if the write is sent at 10:00:00.000, the step fails with the
                    // servo-on message once a poll runs after 10:00:05.000.
                    if (timeFailed < DateTime.Now)
                    {
                        // 시간 지난 다음에 전원 켜지지 않으면 실패, 제어 카드 에러
                        m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_SVON;
                        m_Logger.Fatal("CALIB-CRT Torque Enable time-out!");
                        return false;
                    }

                    Thread.Sleep(1);
                } while (true);
            }

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // End of 1 step : enable servo
            return true;
        }

        // 2. 영점 위치로 이동
        private bool SubWorkMoveStartPosition(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgworker = sender as BackgroundWorker;
            IVCPComm vcpcomm = (IVCPComm)e.Argument;
            int nStatus = 0;

            byte nResult;
            int nPosition = 0;

            // Start of 2 step : 시작 위치로 이동
            bgworker.ReportProgress(0, Properties.Resources.MESSAGE_ENCCALIB_STARTPOS);

            m_Logger.Warn("CALIB-DBG Moving to start position");

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 서보가 켜져 있는지 체크 / 꺼져 있으면 실패
            if (m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus) == true)
            {
                // The motion steps need torque on. Step 1 should already have ensured this, so
                // this check catches torque dropping during the pause.
                if ((nStatus & (int)NetworkModule.SERVOSTATUS.TorqueOn) == 0)
                {
                    m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_SVON;
                    m_Logger.Fatal("CALIB-CRT it's Torque Disabled!");
                    return false;
                }
            }
            else
            {
				// This path sets no m_ResultMessage, so the failure is only logged and no dialog
				// appears.
				m_Logger.Fatal("CALIB-CRT Failed to read status!");
				return false;
			}


            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            if (m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref nPosition) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to read position!");
                return false;
            }

            // The expected duration is the full travel time plus one acceleration time plus the
            // three delays. With Start 0, End 10000, MoveSpeed 1000 and AccTime 200, that is 10 +
            // 0.2 + 0.5 + 0.5 + 1.0 = 12.2 s.
            m_ElapseTimeExpected = TimeSpan.FromSeconds(
                Math.Abs(m_CalibrationData.EndPosition - m_CalibrationData.StartPosition) / (double)m_CalibrationData.MoveSpeed);
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(TimeSpan.FromMilliseconds(m_CalibrationData.AccTime));
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(m_delayStartPos);
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(m_delayEncMeasure);
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(m_delayEndPos);

            // When the axis already sits exactly at StartPosition, no move is issued and the
            // expected time leaves out a return leg.
            if (nPosition == m_CalibrationData.StartPosition)
            {
                // goto next step : seacrh end position
                return true;
            }

            // The return leg is added on top. In the example above, a current position of 5000
            // adds 5 + 0.2 s, giving 17.4 s.
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(TimeSpan.FromSeconds(Math.Abs(nPosition - m_CalibrationData.StartPosition) / (double)m_CalibrationData.MoveSpeed));
            m_ElapseTimeExpected = m_ElapseTimeExpected.Add(TimeSpan.FromMilliseconds(m_CalibrationData.AccTime));

            // 지시 시작

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 1. 동작모드 : 위치
            if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_MODE_OP.ID, (int)NetworkModule.DRVMODE_OP.Position, out nResult) == false)
            {
                // Each of the six parameter writes is checked in turn. Move is sent only after all
                // of them succeed, and any failed write ends the step with the communication-error
                // message.
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set Operation Mode to {0}! (result: {1})", (int)NetworkModule.DRVMODE_OP.Position, nResult);
                return false;
            }

            // 2. 목표 위치
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_TARGET_POS.ID, m_CalibrationData.StartPosition, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set target position to {0}! (result: {1})", m_CalibrationData.StartPosition, nResult);
                return false;
            }

            // 3. 최대 구동 속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_MOVE_SPD.ID, (int)m_CalibrationData.MoveSpeed, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set move speed to {0}! (result: {1})", m_CalibrationData.MoveSpeed, nResult);
                return false;
            }

            // 4. 구동 시작 속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_START_SPD.ID, 1, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set start speed to {0}! (result: {1})", 1, nResult);
                return false;
            }

            // 5. 구동 가속도
            int accdec = (int)(((float)m_CalibrationData.MoveSpeed * 1000) / m_CalibrationData.AccTime);

            // The same value is used for acceleration and deceleration. MoveSpeed 1000 with
            // AccTime 200 gives 1000 × 1000 / 200 = 5000.
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_ACCR.ID, accdec, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set accel. time to {0}! (result: {1})", accdec, nResult);
                return false;
            }

            // 6. 구동 감속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_DECR.ID, accdec, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set decel. time to {0}! (result: {1})", accdec, nResult);
                return false;
            }

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 4. 구동 명령
            if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.Move, out nResult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to call move command! (result: {0})", nResult);
                return false;
            }

            // 명령 잘 전달됬는지 잠시 있다가 확인
            Thread.Sleep(100);

            // This polls every 100 ms for as long as the Moving bit stays set, and only a
            // cancellation ends the wait early. A failed status read just loops again.
            do
            {
                if (bgworker != null && bgworker.CancellationPending == true)
                {
                    return false;
                }

                // 5. 이동 동안 대기
                if (m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus) == true)
                {
                    if ((nStatus & (int)NetworkModule.SERVOSTATUS.Moving) == 0)
                    {
                        break;
                    }
                }

                Thread.Sleep(100);
            } while (true);

            // The final position must equal StartPosition exactly. Any difference fails the step
            // with the position message.
            if (m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref nPosition) == true)
            {
                if (nPosition != m_CalibrationData.StartPosition)
                {
                    m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_POSITION;
                    m_Logger.Fatal("CALIB-CRT Failed to move to start position! Start position= {0}, Current Position= {1}", m_CalibrationData.StartPosition, nPosition);
                    return false;
                }
            }
            else
            {
                // Reaching this branch means the move ended but the position could not be read, so
                // the step fails as a communication error.
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to read current position!");
                return false;
            }

             // End of 2 step : 시작 위치로 이동
            return true;
        }

        // 3. 종점 위치로 이동
        private bool SubWorkMoveEndPosition(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgworker = sender as BackgroundWorker;
            IVCPComm vcpcomm = (IVCPComm)e.Argument;

            byte cmdresult;
            int nStatus = 0;
            int curpos = 0;

            // Start of 3 step : 종점 위치로 이동
            bgworker.ReportProgress(0, Properties.Resources.MESSAGE_ENCCALIB_ENDPOS);

            m_Logger.Warn("CALIB-DBG Calibrating...");

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 설정 모드 시작
            if (vcpcomm.CmdEx_MotorDBSetCalibration(0x3) == false)
            {
                // The drive enters calibration mode through the VCP extended command before the
                // move, and the m_delayEncMeasure pause follows. If this command fails, nothing
                // moves in this step.
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set Calibration Mode!");
                return false;
            }

            // 엔코더가 기록 저장될 시간 Delay
            Thread.Sleep(m_delayEncMeasure);

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 지시 시작

            // 1. 동작모드 : 위치
            if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_MODE_OP.ID, (int)NetworkModule.DRVMODE_OP.Position, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set Operation Mode to {0}! (result: {1})", (int)DRVMODE_OP.Position, cmdresult);
                return false;
            }

            // 2. 목표 위치
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_TARGET_POS.ID, m_CalibrationData.EndPosition, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set target position to {0}! (result: {1})", m_CalibrationData.EndPosition, cmdresult);
                return false;
            }

            // 3. 최대 구동 속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_MOVE_SPD.ID, (int)m_CalibrationData.MoveSpeed, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set move speed to {0}! (result: {1})", m_CalibrationData.MoveSpeed, cmdresult);
                return false;
            }

            // 4. 구동 시작 속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_START_SPD.ID, 1, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set start speed to {0}! (result: {1})", 1, cmdresult);
                return false;
            }

            // 5. 구동 가속도
            int accdec = (int)(((float)m_CalibrationData.MoveSpeed * 1000) / m_CalibrationData.AccTime);

            // This uses the same acceleration formula as step 2, so both moves ramp identically.
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_ACCR.ID, accdec, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set accel. time to {0}! (result: {1})", accdec, cmdresult);
                return false;
            }

            // 6. 구동 감속도
            if (m_TargetDevice.Comm.Command_WriteObject(m_OBJ_POS_DECR.ID, accdec, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to set decel. time to {0}! (result: {1})", accdec, cmdresult);
                return false;
            }

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 4. 구동 명령
            if (m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.Move, out cmdresult) == false)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to call move command! (result: {0})", cmdresult);
                return false;
            }

            // 명령 잘 전달됬는지 잠시 있다가 확인
            Thread.Sleep(100);

            // While moving, each 100 ms pass reads the position, checks the Moving bit and reports
            // progress along the StartPosition-to-EndPosition travel.
            do
            {
                // 비상 정지인지 체크
                if (bgworker != null && bgworker.CancellationPending == true)
                {
                    return false;
                }

                // The result is ignored, so curpos keeps the last successful read. When the loop
                // breaks, curpos is read again after the status showed Moving clear.
                m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref curpos);

                // 5. 이동 동안 대기
                if (m_TargetDevice.Comm.Command_ReadObject(m_TargetDevice.Objects.OBJ_STATUS.ID, ref nStatus) == true)
                {
                    if ((nStatus & (int)NetworkModule.SERVOSTATUS.Moving) == 0)
                    {
                        break;
                    }
                }

                // 위치 값 반영
                int precentage = 100 - (int)(Math.Abs(m_CalibrationData.EndPosition - curpos) * 100.0f
                    / Math.Abs(m_CalibrationData.EndPosition - m_CalibrationData.StartPosition));

                // Progress is 100 minus the remaining distance as a share of the full travel. With
                // Start 0, End 10000 and curpos 2500, that gives 100 − 75 = 25. A position behind
                // the start, such as −1000, gives −10, which is clamped to 0.
                if (precentage < 0)
                    precentage = 0;
                else if (precentage > 100)
                    precentage = 100;

                bgworker.ReportProgress(precentage, Properties.Resources.MESSAGE_ENCCALIB_ENDPOS);

                Thread.Sleep(100);
            } while (true);

            // The return value of this read is ignored. If it fails, curpos keeps the last value
            // read inside the loop.
            m_TargetDevice.Comm.Command_ReadObject(m_OBJ_CUR_POS.ID, ref curpos);


            // Reaching EndPosition exactly is required. An overshoot or undershoot fails the
            // calibration.
            if (curpos != m_CalibrationData.EndPosition)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_POSITION;
                m_Logger.Fatal("CALIB-CRT Failed to move to end position! End position= {0}, Current Position= {1}", m_CalibrationData.EndPosition, curpos);
                return false;
            }

            // End of 3 step : 종점 위치로 이동
            return true;
        }

        // 결과 값을 읽어 옴
        private bool SubWorkReadResult(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgworker = sender as BackgroundWorker;
            IVCPComm vcpcomm = (IVCPComm)e.Argument;

            // Start of 4 step : 측정 결과 획득
            bgworker.ReportProgress(0, Properties.Resources.MESSAGE_ENCCALIB_DISABLE);

            m_Logger.Warn("CALIB-DBG Disable Calibration Mode");

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 캘리브레이션 모드 끈다.
            byte bResult;
            // The EndCalibration result is not checked, so the step goes on to read the step size
            // either way.
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.EndCalibration, out bResult);

            // 비상 정지인지 체크
            if (bgworker != null && bgworker.CancellationPending == true)
            {
                return false;
            }

            // 잠시 기다림
            Thread.Sleep(100);

            int nFBStep;
            // m_DrvComm is the same object InitPage passed as e.Argument. Any result other than OK
            // fails the step as a communication error.
            if (NetworkModule.MotorDBSERVO2.LoadFBStepSizeFromDevice(m_DrvComm, out nFBStep) != DOWNLOAD_RESULT.OK)
            {
                m_ResultMessage = Properties.Resources.MESSAGE_ENCCALIB_FAIL_COMMERR;
                m_Logger.Fatal("CALIB-CRT Failed to read FBStepSize!");
                return false;
            }

            // The raw value is scaled by 65535, so a raw 65535 gives 1.0 and a raw 32768 gives
            // about 0.50001. The finish page displays this value.
            m_CalibrationData.FBStepSize_Result = (float)nFBStep / 65535.0f;

            // End of 4 step : 측정 결과 획득
            return true;
        }

        private bool SubWorkCancelCalibMode(object sender, DoWorkEventArgs e)
        {
            // WorkLoading calls this after any failure, including a cancellation. It runs outside
            // the try, so an exception here reaches the completed handler as e.Error.
            BackgroundWorker bgworker = sender as BackgroundWorker;

            bgworker.ReportProgress(0, Properties.Resources.MESSAGE_ENCCALIB_CANCEL);

            m_Logger.Error("CALIB-WRN Calibration cancelled.");

            // 캘리브레이션 모드 끈다.
            byte bResult;
            // Motion is stopped before calibration mode is ended. Both command results are
            // ignored, and the method returns true in all cases.
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.MoveStop, out bResult);
            m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (int)MOTORDBCMD.EndCalibration, out bResult);

            return true;
        }
    }
}
