/*
 * Runs a servo auto-tuning screen. A background loop polls the drive, advances a step-numbered
 * sequence, and runs one drive command on each pass, while UI commands queue new sequences. Each
 * exchange with the drive is raised as an event (SlaveStatusEvent, AtCommandEvent,
 * ServoEnableEvent, DriveParameterEvent, DriveAlarmEvent), and the reply is read back from the
 * same argument object once the handlers return. On each pass RunOperationProcess refreshes
 * connection, servo, alarm and control status, and then RunOperation asks NextOperation for the
 * next command, based on the previous pass's RunStates result, and dispatches it to a Run* method
 * that reports a new result. Sequences change only through two locked slots: one written by the
 * loop itself, and one written by the UI and by finishing sequences, with the loop's slot taken
 * first. Gathered position and speed samples reach GraphViewModel through the Dispatcher, and
 * motion, gain and sampling settings can be saved to or loaded from an ini file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using Microsoft.Win32;
using Threading = System.Threading;
using AutotuningModule.AtCommand;
using AutotuningModule.ViewModel;

namespace AutotuningModule
{
    /// <summary>
    /// 오토튜닝 화면 ViewModel
    /// </summary>
    public class AutotuningViewModel : NotityPropertyBase
    {
        /// <summary>
        /// Drive 파라메터 중 펄스 한바퀴 분해능을 읽을 때 사용하는 파라메터 명칭
        /// </summary>
        public static readonly string SlaveParamNamePulsePerReveolution = "PULSEPERREVOLUTION";
        /// <summary>
        /// Drive 파라메터 중 최대 속도값을 읽을 때 사용하는 파라메터 명칭
        /// </summary>
        public static readonly string SlaveParamNameDriveSpeedMax = "DriveSpeedMax";
        /// <summary>
        /// Drive 파라메터 중 최소 속도값을 읽을 때 사용하는 파라메터 명칭
        /// </summary>
        public static readonly string SlaveParamNameDriveSpeedMin = "DriveSpeedMin";

        /// <summary>
        /// 단계별 진행 Delay
        /// </summary>
        private static readonly int CycleTimeDefault = 30;
        /// <summary>
        /// Each cycle time is the sleep in milliseconds at the top of a loop pass. CycleTimeLow
        /// paces multi-step sequences with a 50 ms sleep between steps, instead of the default 30
        /// ms.
        /// </summary>
        private static readonly int CycleTimeLow = 50;
        /// <summary>
        /// Zero still reaches Thread.Sleep(0), which only yields the rest of the time slice, so
        /// steps that send a start or stop command run with almost no pause.
        /// </summary>
        private static readonly int CycleTimeZero = 0;
        /// <summary>
        /// A negative value fails the 0 &lt;= OperationCycleTime check in RunOperationProcess, so
        /// no sleep happens at all. Sequences use it while reading result buffers, so each
        /// gathering pass follows the previous one with no pause.
        /// </summary>
        private static readonly int CycleTimeGathering = -1;

        // 종료 단계
        private static readonly int CloseStepInit = 0;
        /// <summary>
        /// Close step numbers leave gaps of ten so substeps can be written as base plus one or two.
        /// For example, the stop phase uses 10, 11 and 12, and the finish step is 40.
        /// </summary>
        private static readonly int CloseStepAtStop = CloseStepInit + 10;
        private static readonly int CloseStepAtDisable = CloseStepAtStop + 10;
        private static readonly int CloseStepSvDisable = CloseStepAtDisable + 10;
        private static readonly int CloseStepFinish = CloseStepSvDisable + 10;

        /// <summary>
        /// ini 설정 파일 이용 시 사용하는 Section 이름
        /// </summary>
        private static readonly string IniSectionTuneMotion = "TuningMotion";
        /// <summary>
        /// Section and key names must stay identical between SaveFile and LoadFile, because
        /// LoadFile applies nothing if any single read reports an error.
        /// </summary>
        private static readonly string IniSectionTestMotion = "TestMotion";
        private static readonly string IniSectionResult = "Result";
        private static readonly string IniSectionGrph = "Graph";

        /// <summary>
        /// ini 설정 파일 이용 시 사용하는 Key 이름
        /// </summary>
        private static readonly string IniKeyIncPos = "IncPos";
        /// <summary>
        /// IncPos, Speed and AccDec appear in both the tuning and the test motion sections, so each
        /// key holds two values depending on the section it is read from.
        /// </summary>
        private static readonly string IniKeySpeed = "Speed";
        private static readonly string IniKeyAccDec = "AccDec";
        private static readonly string IniKeyInertiaRatio = "InertiaRatio";
        private static readonly string IniKeyPosKp = "PosKp";
        private static readonly string IniKeyVelKp = "VelKp";
        private static readonly string IniKeyVelKi = "VelKi";
        private static readonly string IniKeyVelWn = "VelWn";
        /// <summary>
        /// The sampling period is stored as the enum's byte value, not in milliseconds.
        /// </summary>
        private static readonly string IniKeyDsp = "SamplingPeriod";

        /// <summary>
        /// 데이터 수집 주기를 표시하기 위한 단위
        /// </summary>
        private static readonly double ExecutionPeriod = 0.4;

        /// <summary>
        /// Backing field for the start button state. SetAutotunStartButtonEnabled recomputes it
        /// whenever connection, servo, alarm, readiness or auto-tuning status changes.
        /// </summary>
        private bool _bAutotunStartButtonEnabled;
        private bool _testRunChecked;
        /// <summary>
        /// Read only by the PrecautionsVisibility setter to scale the requested window size. It
        /// keeps its default value until SetDpiScale is called.
        /// </summary>
        private DpiScale _dpiScale;  // PixelsPerDip Value
        /// <summary>
        /// Set by SetSequenceClose. While true, ShowMessageBox returns the caller's default answer
        /// without showing anything, so a forced close is never held up by a prompt.
        /// </summary>
        private bool _forceClose;
        /// <summary>
        /// Shared CanExecute result for every RelayCommand in this class. Nothing here reassigns
        /// it, so the commands are always executable and each action checks state itself.
        /// </summary>
        private bool canExecute = true;

        /// <summary>
        /// 오토튜닝 화면 실행 대기 상태
        /// </summary>
        public bool AutotunStartButtonEnabled
        {
            get => _bAutotunStartButtonEnabled;
            set => SetProperty(ref _bAutotunStartButtonEnabled, value);
        }
        /// <summary>
        /// 추가 강성 설정 여부
        /// </summary>
        private bool _inertiaEstimationChecked = true;
        public bool IsInertiaEstimationChecked
        {
            get => _inertiaEstimationChecked;
            set => SetProperty(ref _inertiaEstimationChecked, value);
        }

        /// <summary>
        /// 속도 루프 강성 설정 여부
        /// </summary>
        private bool _gainTuningChecked = true;
        public bool IsGainTuningChecked
        {
            get => _gainTuningChecked;
            set => SetProperty(ref _gainTuningChecked, value);
        }

        /// <summary>
        /// 테스트동작 여부
        /// </summary>
        public bool IsTestRunChecked
        {
            get => _testRunChecked;
            set => SetProperty(ref _testRunChecked, value);
        }

        /// <summary>
        /// 오토튜닝 결과를 Drive에 저장해야 하는지 여부
        /// </summary>
        public bool IsSaveRequired { get; set; }

        /// <summary>
        /// UI 갱신에 사용하는 Dispatcher
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// 오토튜닝 모드 동작 동작에 사용되는 데이터
        /// </summary>
        public AtMotionData TuningMotionData { get; } = new AtMotionData();

        /// <summary>
        /// 테스트 모드 동작에 사용되는 데이터
        /// </summary>
        public AtMotionData TestMotionData { get; } = new AtMotionData();

        /// <summary>
        /// Drive에서 적용된 자동 튜닝 결과
        /// </summary>
        public AtConfigData ConfigData { get; set; } = new AtConfigData();

        /// <summary>
        /// 오토튜닝 데이터 수집 주기 관련 데이터
        /// </summary>
        public ControlValue<DataSamplingPeriodTypes> DataSamplingPeriod { get; set; }
          = new ControlValue<DataSamplingPeriodTypes>(DataSamplingPeriodTypes.Period0, DataSamplingPeriodTypes.Period0, DataSamplingPeriodTypes.Period4);

        /// <summary>
        /// 데이터 수집 주기를 float으로 반환한다. 단위는 ms.
        /// </summary>
        /// <returns></returns>
        public double GetDataSamplingPeriodValueMs()
        {
            // Uses RawValue, the value last read from or confirmed by the drive, not the Display
            // value the user edits. GetAutotuningResult uses this period to place samples on the
            // graph's time axis.
            return MyUtility.ConvertDataSamplingPeriodToMillisecond((byte)DataSamplingPeriod.RawValue, AutotuningViewModel.ExecutionPeriod);
        }
        /// <summary>
        /// 지정한 데이터 수집 주기값을 지정한다.
        /// </summary>
        public void SetDataSamplingPeriodRawValue(byte rawValue, bool withDisplay = false)
        {
            // The cast keeps any byte, even one outside the enum's named members; the clamping
            // below only affects Display.
            DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)rawValue;
            // Without withDisplay only RawValue changes, and the user's Display choice is left
            // untouched.
            if (withDisplay)
            {
                // The comparisons use enum order; for example, a raw value above Period4 displays as
                // Period4.
                if (DataSamplingPeriod.RawValue > DataSamplingPeriod.Maximum)
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.Maximum;
                }
                else if (DataSamplingPeriod.RawValue < DataSamplingPeriod.Minimum)
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.Minimum;
                }
                else
                {
                    DataSamplingPeriod.Display = DataSamplingPeriod.RawValue;
                }
            }
        }

        /// <summary>
        /// Raised by RequestClose, which runs on the UI thread for button actions and on the
        /// operation thread when the loop ends or the drive disconnects, so handlers may run on
        /// either thread.
        /// </summary>
        public event CloseEventHandler CloseEvent;
        /// <summary>
        /// Drop-down control의 OffsetY연동 방법의 어려움으로 Position 재조정 요청
        /// </summary>
        public event FormSizeEventHandler FormSizeEvent;

        /// <summary>
        /// 주기적으로 UI를 갱신하기 위하여 호출하여야 함.
        /// </summary>
        private void SetControlEnabled()
        {
            // Both helpers read the same status properties, so every setter that changes one of
            // those properties calls this to keep the button and the started flag consistent.
            SetAutotunStartButtonEnabled();
            SetAutotuningStarted();
        }

        /// <summary>
        /// HiDPI 환경 대응. View 업데이트용 Dpi값 설정
        /// </summary>
        public void SetDpiScale(DpiScale dpiScale)
        {
            _dpiScale = dpiScale;
        }

        /// <summary>
        /// 오토튜닝 버튼 기능 제할. Start, Stop, Hold, Resume
        /// </summary>
        private void SetAutotunStartButtonEnabled()
        {
            // All four conditions must hold. For example, a connected, enabled drive with alarm 0
            // still keeps the button disabled until the drive reports auto-tuning ready.
            AutotunStartButtonEnabled = IsConnected && IsServoEnabled && AlarmNo == 0 && IsAutotuningReady;
        }

        private void SetAutotuningStarted()
        {
            // Busy and Hold both count as started, so the tuning and test-run buttons act as stop
            // buttons while the drive is held as well as while it runs.
            IsStarted = IsConnected && IsServoEnabled && IsAutotuningReady && ((AtStatus == AtOperations.Busy) || (AtStatus == AtOperations.Hold));
        }

        /// <summary>
        /// Shows the box on a separate thread and returns at once, so neither the operation loop
        /// nor the UI caller waits for the user to dismiss it.
        /// </summary>
        private static void PopupMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Thread t = new Thread(() =>
            {
                MessageBox.Show(messageBoxText, caption, button, icon);
            });
            t.Start();
        }

        private MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            MessageBoxResult response = defaultResult;
            // During a forced close every prompt resolves to defaultResult, so callers get the
            // same answer as if the user had picked the default button.
            if (_forceClose)
            {
                return response;
            }

            // Outside a forced close, this blocks the calling thread until the user answers.
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        }

        private string _deviceText = string.Empty;
        public string DeviceText
        {
            get => _deviceText;
            set => SetProperty(ref _deviceText, value);
        }


        /// <summary>
        /// Drive와 연결 여부
        /// </summary>
        private bool _connected = true;
        public bool IsConnected
        {
            get => _connected;
            set
            {
                // SetProperty returns true only on a real change, so repeated identical polls
                // neither raise the change flag nor refresh the buttons.
                if (SetProperty(ref _connected, value))
                {
                    // VerifyDriveConnection on the operation loop consumes this flag; a change to
                    // disconnected turns that pass into Fatal and ends the loop.
                    IsConnectChanged = true;
                    SetControlEnabled();
                }
            }
        }
        /// <summary>
        /// IsConnected 상태 변경 여부
        /// </summary>
        public bool IsConnectChanged { get; private set; }

        /// <summary>
        /// 슬레이브(Drive)에게 연결 상태 및 알람 상태를 확인한다.
        /// </summary>
        public event SlaveStatusEventHandler SlaveStatusEvent;

        /// <summary>
        /// 슬레이브(Drive)에게 연결 상태, 서보 Enable 상태 및 알람 상태를 요청하고 결과를 반영한다.
        /// </summary>
        private bool GetSlaveStatus()
        {
            // The defaults describe a disconnected, disabled drive with no alarm. They are copied
            // into the properties only when a handler is subscribed, so with no subscriber the
            // current status stays as it is.
            SlaveStatusEventArgs eventArgs = new SlaveStatusEventArgs { ReturnCode = -1, IsConnected = false, IsServoEnabled = false, AlarmCode = 0 };
            if (SlaveStatusEvent != null)
            {
                // Handlers fill eventArgs in place. The three assignments below then push the
                // reply through the property setters, which raise change flags, refresh buttons
                // and may show toasts.
                SlaveStatusEvent?.Invoke(this, eventArgs);
                IsConnected = eventArgs.IsConnected;
                IsServoEnabled = eventArgs.IsServoEnabled;
                AlarmNo = eventArgs.AlarmCode;
            }
            // RunOperationProcess polls the control status on this pass only if this returns true.
            return !eventArgs.IsError;
        }

        /// <summary>
        /// Starts at 1 and changes only when ReadSlaveParameter reads this parameter successfully.
        /// GetAutotuningResult uses it to convert rpm speeds into pulses per second for the graph.
        /// </summary>
        public int PulsePerRevolution { get; private set; } = 1;
        private string _stepMessage = string.Empty;
        /// <summary>
        /// The last StepMessage that RunOperation logged. SetOperation clears it, so a failure text
        /// that repeats is logged again in a new sequence.
        /// </summary>
        private string _stepMessageBk = string.Empty;
        public string StepMessage
        {
            get => _stepMessage;
            private set => SetProperty(ref _stepMessage, value);
        }

        /// <summary>
        /// 알람코드
        /// </summary>
        private int _alarmNo;
        public int AlarmNo
        {
            get => _alarmNo;
            set
            {
                // Unchanged alarm numbers from repeated polls raise nothing.
                if (SetProperty(ref _alarmNo, value))
                {
                    // VerifyDriveAlarm consumes this flag and reports failure only while
                    // IsActivated is true and the new number is above zero.
                    IsAlarmChanged = true;
                    SetControlEnabled();
                    // The toast includes the new number, and it fires when the alarm clears to 0
                    // as well as when an alarm appears.
                    string message = string.Format(Properties.Resources.AT_TXT_AlarmChanged, _alarmNo);
                    // This setter can run on the operation thread through GetSlaveStatus, so the
                    // toast goes through ShowNotification2 and the Dispatcher.
                    ShowNotification2(message);
                }
            }
        }
        /// <summary>
        /// 알람 상태였는지 판단. No Alarm(0) 상태에서는 서보 Enable 활성화 상태여야만 한다
        /// </summary>
        public bool IsAlarm => (AlarmNo > 0);
        /// <summary>
        /// IsAlarm 상태 변경 여부
        /// </summary>
        public bool IsAlarmChanged { get; private set; }

        /// <summary>
        /// 슬레이브(Drive)에게 알람 리셋을 요청한다.
        /// </summary>
        private void RequestResetAlarm()
        {
            // Clearing IsActivated first makes VerifyDriveAlarm and VerifyDriveEnable ignore alarm
            // and servo changes from here on, because both report failure only while activated.
            IsActivated = false;
            DriveAlarmEvent?.Invoke(this, new DriveAlarmEventArgs { IsRequest = true });
        }
        /// <summary>
        /// 슬레이브(Drive)에게 알람 리셋을 요청했을 때 발시킨다.
        /// </summary>
        public event DriveAlarmEventHandler DriveAlarmEvent;

        /// <summary>
        /// 서보 Enable 상태. 파라메터 쓰기 및 특정 커맨드 실행 가능 상태 확인에 사용
        /// </summary>
        private bool _bServoEnabled;
        public bool IsServoEnabled
        {
            get => _bServoEnabled;
            set
            {
                if (SetProperty(ref _bServoEnabled, value))
                {
                    // VerifyDriveEnable consumes this flag and compares the new servo state with
                    // IsServoEnableRequested.
                    IsServoEnableChanged = true;
                    SetControlEnabled();
                }
            }
        }
        /// <summary>
        /// IsServoEnabled 상태 변경 여부
        /// </summary>
        public bool IsServoEnableChanged { get; private set; }
        /// <summary>
        /// 요청한 서보 Enable 상태
        /// </summary>
        public bool IsServoEnableRequested { get; private set; }

        /// <summary>
        /// 슬레이브(Drive)에게 서보 Enable를 요청한다. 서보 Enable는 적용하지 않은 서보 파라메터를 Drive에 적용하고 플레쉬롬에 저장한다.
        /// </summary>
        /// <param name="enable">true: 서보 Enable, false: 서보 Disable</param>
        private bool RequestServoEnable(bool enable)
        {
            // Handlers report the transport result in the args. This method does not wait for the
            // servo state to change; RunServoEnableResponse polls IsServoEnabled afterwards.
            ServoEnableEventArgs eventArgs = new ServoEnableEventArgs { ReturnCode = -1, IsRequest = true, IsEnabled = enable };
            ServoEnableEvent?.Invoke(this, eventArgs);

            return !eventArgs.IsError;
        }
        /// <summary>
        /// 슬레이브(Drive)에게 서보 Enable를 요청했을 때 발시킨다.
        /// 
        /// </summary>
        public event ServoEnableEventHandler ServoEnableEvent;

        /// <summary>
        /// 슬레이브(Drive)에 저장된 파라메터를 읽어온다.
        /// </summary>
        /// <returns></returns>
        private bool ReadSlaveParameter()
        {
            // 시스템 파라메터 추출
            bool response = true;
            int value;

            // Both parameters are read even if the first read fails, and the method returns false
            // if either failed. A failed read applies nothing, so PulsePerRevolution or the motion
            // tables' maximum speed keep their earlier values.
            if (ReadSlaveParameterPulsePerRevolution(out value))
            {
                PulsePerRevolution = value;
                // The same resolution goes to both motion tables and to the graph's rpm
                // conversion, so all three use one value.
                TuningMotionData.SetPulsePerRevolution(value);
                TestMotionData.SetPulsePerRevolution(value);
            }
            else
            {
                response = false;
            }

            if (ReadSlaveParameterDriveSpeedMax(out value))
            {
                TuningMotionData.SetDriveMaxSpeed(value);
                TestMotionData.SetDriveMaxSpeed(value);
            }
            else
            {
                response = false;
            }

            return response;
        }
        private bool ReadSlaveParameterPulsePerRevolution(out int paramVal)
        {
            bool result = RequestGetSlaveParameter(SlaveParamNamePulsePerReveolution, out paramVal, false);

            // StepMessage ends up holding only the outcome of the last read, because
            // ReadSlaveParameter runs the speed read right after this one.
            StepMessage = result ? "Slave Parameter(" + SlaveParamNamePulsePerReveolution + ") read" : "Slave Parameter(" + SlaveParamNamePulsePerReveolution + ") read failed";
            return result;

        }
        private bool ReadSlaveParameterDriveSpeedMax(out int paramVal)
        {
            bool result = RequestGetSlaveParameter(SlaveParamNameDriveSpeedMax, out paramVal, false);

            StepMessage = result ? "Slave parameter(" + SlaveParamNameDriveSpeedMax + ") read" : "Slave parameter(" + SlaveParamNameDriveSpeedMax + ") read failed";
            return result;
        }
        private bool RequestGetSlaveParameter(string paramId, out int paramVal, bool debugLogEnabled = false)
        {
            // ParamVal starts at zero, so paramVal comes back as zero when no handler fills it.
            DriveParameterEventArgs eventArgs = new DriveParameterEventArgs { IsRequest = false, ReturnCode = -1, ParamId = paramId, ParamVal = 0, IsDebugLogEnabled = debugLogEnabled };

            DriveParameterEvent?.Invoke(this, eventArgs);

            paramVal = eventArgs.ParamVal;
            return !eventArgs.IsError;
        }
        /// <summary>
        /// 슬레이브(Drive)에게 저장된 파라메터를 요청했을 때 발생한다.
        /// </summary>
        public event DriveParameterEventHandler DriveParameterEvent;

        /// <summary>
        /// 오토튜닝 활성화 상태. Drive의 오토튜닝 실행 가능 판단 변수
        /// </summary>
        private bool _bAutotuningReady = false;
        public bool IsAutotuningReady
        {
            get => _bAutotuningReady;
            set
            {
                if (SetProperty(ref _bAutotuningReady, value))
                {
                    SetControlEnabled();
                    // Readiness changes come from GetControlStatus or GetAutotuningResult on the
                    // operation thread, and each real change produces one toast.
                    string message = _bAutotuningReady ? "Auto tuning is ready." : "Auto tuning is not ready.";
                    ShowNotification2(message);
                }
            }
        }


        /// <summary>
        /// 오토튜닝 동작 중 Busy or Hold 상태
        /// </summary>
        private bool _bStarted;
        public bool IsStarted
        {
            get => _bStarted;
            private set => SetProperty(ref _bStarted, value);
        }

        /// <summary>
        /// 오토튜닝 실행 상태
        /// </summary>
        private AtOperations _eAutotuningStatus;
        public AtOperations AtStatus
        {
            get => _eAutotuningStatus;
            set
            {
                if (SetProperty(ref _eAutotuningStatus, value))
                {
                    // IsAutotuningStateIdle is updated here only when the status actually changes.
                    IsAutotuningStateIdle = (_eAutotuningStatus == AtOperations.Idle);
                    SetControlEnabled();
                }
            }
        }
        private bool _autotuningStateIdle = true;
        public bool IsAutotuningStateIdle
        {
            get => _autotuningStateIdle;
            set => SetProperty(ref _autotuningStateIdle, value);
        }

        /// <summary>
        /// 각종 오류 발생 시 SequenceMessageBox를 호출하면 이 버퍼에 내용을 적재하다가 ShowSequenceMessage 호출 시 메시지 박스를 표시한다.
        /// </summary>
        private string _sequenceMessage = string.Empty;

        private void ResetSequenceMessage()
        {
            _sequenceMessage = string.Empty;
        }

        private void SetSequenceMessage(string message, bool overwrite = false)
        {
            // The first message of a failure chain wins. Later calls are ignored until
            // ResetSequenceMessage runs or a caller asks to overwrite, so a recovery sequence that
            // fails afterwards does not hide the first cause.
            if (_sequenceMessage == string.Empty || overwrite)
            {
                _sequenceMessage = message;
            }
        }

        private void SetSequenceMessage(string message, int returnCode, bool overwrite = false)
        {
            if (returnCode != 0)
            {
                // A non-zero drive return code is appended on its own line after the message; a
                // return code of 0 adds nothing.
                message += string.Format("\nReturn code: {0}", returnCode);
            }
            SetSequenceMessage(message, overwrite);
        }

        private void ShowSequenceMessage()
        {
            // RunOperation calls this from the Standby command while the Standby sequence is
            // current, so queued failures appear only after the loop is back in Standby.
            if (_sequenceMessage != string.Empty)
            {
                // PopupMessageBox returns before the user closes the box, so the buffer is cleared
                // while the box may still be on screen.
                PopupMessageBox(_sequenceMessage, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                ResetSequenceMessage();
            }
        }

        /// <summary>
        /// 그래프 실시간 데이터 버퍼 - Deprecated
        /// </summary>
        public List<CAEGraphItem> GraphBuffer => GraphViewModel.RawBuffer;
        /// <summary>
        /// 명령 목록을 보낸 후의 결과 코드 - Deprecated
        /// </summary>
        public int CmdReturnCode { get; private set; }

        /// <summary>
        /// 테스트 동작을 할 것인지 여부. Drive에는 하나의 모션 명령을 사용하므로 구분의 필요성이 있음
        /// </summary>
        public bool IsTestRun { get; private set; }

        private ICommand _operationRequestCommand;
        public ICommand OperationRequestCommand
        {
            get
            {
                // Created on first access. The canExecute lambda reads the shared flag each time
                // WPF asks.
                if (_operationRequestCommand == null) _operationRequestCommand = new RelayCommand(OperationRequestAction, param => this.canExecute);
                return _operationRequestCommand;
            }
        }

        /// <summary>
        /// HMI에서 요청된 OperationRequested 내용 별 처리
        /// </summary>
        /// <param name="parameter"></param>
        private void OperationRequestAction(object parameter)
        {
            // The parameter must be a boxed OperationSequences from the view. Each case either
            // queues a sequence for the operation loop or hands off to a helper that chooses
            // between starting and stopping.
            OperationSequences eSequence = (OperationSequences)parameter;
            // Clearing the buffer here means the popup shown later reflects only failures that
            // follow this user action.
            ResetSequenceMessage();

            switch (eSequence)
            {
                case OperationSequences.Activate:
                    // Activation is the only request that asks for confirmation. Cancel is the
                    // default button, and declining queues nothing.
                    if (MessageBoxResult.OK == MessageBox.Show(Properties.Resources.AT_TXT_ActivationQuestion, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel))
                    {
                        SetOperationRequested(OperationSequences.Activate);
                    }
                    break;
                case OperationSequences.Deactivate:
                    SetOperationRequested(OperationSequences.Deactivate);
                    break;
                case OperationSequences.Initialize:
                    SetOperationRequested(OperationSequences.Initialize);
                    break;
                case OperationSequences.Tuning:
                    // Tuning, Hold and TestRun go through helpers that look at IsStarted or
                    // AtStatus to choose between starting and stopping.
                    SetControlTuning();
                    break;
                case OperationSequences.Hold:
                    SetControlHold();
                    break;
                case OperationSequences.TestRun:
                    SetControlTestRun();
                    break;
                case OperationSequences.Rollback:
                    // Rollback and Reset both enter the Rollback sequence; they differ only in the
                    // option that StartOperationRollback stores for RunOperationRollback.
                    StartOperationRollback(AtCommandRollback.Options.Rollback);
                    break;
                case OperationSequences.Reset:
                    StartOperationRollback(AtCommandRollback.Options.Reset);
                    break;
                case OperationSequences.Save:
                    SetOperationRequested(OperationSequences.Save);
                    break;
                default:
                    MessageBox.Show("Undefined operation command.", Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private ICommand _oneShotCommand;
        public ICommand OneShotCommand
        {
            get
            {
                if (_oneShotCommand == null) _oneShotCommand = new RelayCommand(OneShotAction, param => this.canExecute);
                return _oneShotCommand;
            }
        }

        /// <summary>
        /// HMI에서 요청된 OneShotCommand 내용 별 처리
        /// </summary>
        /// <param name="parameter"></param>
        private void OneShotAction(object parameter)
        {
            // Only AlarmReset has an action; other values do nothing.
            OneShotCommands eCmd = (OneShotCommands)parameter;
            switch (eCmd)
            {
                case OneShotCommands.AlarmReset:
                    RequestResetAlarm();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdControl"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandControl atCmdControl, bool debugLogEnabled = false)
        {
            // All overloads share one shape. The command object goes out through AtCommandEvent,
            // the handler writes the drive's reply into that same object, and CmdReturnCode keeps
            // the latest return code for the failure popups built by the sequence methods.
            atCmdControl.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdControl);
            CmdReturnCode = atCmdControl.ReturnCode;
            // With no subscriber the object keeps its initial fields, and the result depends only
            // on its own error state.
            return !atCmdControl.IsError;
        }
        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdMotion"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandMotion atCmdMotion, bool debugLogEnabled = false)
        {
            atCmdMotion.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdMotion);
            CmdReturnCode = atCmdMotion.ReturnCode;
            return !atCmdMotion.IsError;
        }
        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdConfig"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandConfig atCmdConfig, bool debugLogEnabled = false)
        {
            atCmdConfig.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdConfig);
            CmdReturnCode = atCmdConfig.ReturnCode;
            return !atCmdConfig.IsError;
        }
        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdBuffer"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandBuffer atCmdBuffer, bool debugLogEnabled = false)
        {
            atCmdBuffer.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdBuffer);
            CmdReturnCode = atCmdBuffer.ReturnCode;
            return !atCmdBuffer.IsError;
        }
        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdRollback"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandRollback atCmdRollback, bool debugLogEnabled = false)
        {
            atCmdRollback.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdRollback);
            CmdReturnCode = atCmdRollback.ReturnCode;
            return !atCmdRollback.IsError;
        }
        /// <summary>
        /// 오토튜닝 명령 전송 및 응답 내용 수신. 에러 발생 시 에러 메시지 박스 출력
        /// </summary>
        /// <param name="atCmdSave"></param>
        /// <returns></returns>
        private bool RequestAtCommand(ref AtCommandSave atCmdSave, bool debugLogEnabled = false)
        {
            atCmdSave.IsDebugLogEnabled = debugLogEnabled;
            AtCommandEvent?.Invoke(this, atCmdSave);
            CmdReturnCode = atCmdSave.ReturnCode;
            return !atCmdSave.IsError;
        }
        /// <summary>
        /// Drive측에 명령을 전달하는 이벤트. 외부 구현
        /// </summary>
        public event AtCommandEventHandler AtCommandEvent;
        /// <summary>
        /// 각종 제어 명령 전송 및 결과 수신
        /// </summary>
        /// <param name="eCommand"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool SetControl(AtCommandControl.ControlTypes eCommand, object obj = null)
        {
            // Hold and Resume return false without sending anything. Holding and resuming go
            // through SetControlHold(mode) and SetControlResume instead.
            bool result = false;
            switch (eCommand)
            {
                case AtCommandControl.ControlTypes.Enable:
                    // Enable and Disable send only AE with MAE; the other fields keep the values a
                    // new object starts with.
                    result = RequestControlEnable(true);
                    break;
                case AtCommandControl.ControlTypes.Disable:
                    result = RequestControlEnable(false);
                    break;
                case AtCommandControl.ControlTypes.Stop:
                    result = RequestControlStop();
                    break;
                case AtCommandControl.ControlTypes.TuningJS:
                    result = RequestControlTuning(true, false, false);
                    break;
                case AtCommandControl.ControlTypes.TuningAS:
                    result = RequestControlTuning(false, true, false);
                    break;
                case AtCommandControl.ControlTypes.TuningStart:
                    result = RequestControlTuning(true, true, false);
                    break;
                case AtCommandControl.ControlTypes.TuningTS:
                    result = RequestControlTuning(false, false, true);
                    break;
                case AtCommandControl.ControlTypes.Hold:
                case AtCommandControl.ControlTypes.Resume:
                    break;
                default:
                    // A value outside the listed cases throws NotSupportedException on the calling
                    // thread, which for RunOperation is the operation loop.
                    throw new NotSupportedException(eCommand.ToString());
            }
            return result;
        }

        private bool RequestControlEnable(bool enable)
        {
            bool result = false;
            AtCommandControl atCmdControl = new AtCommandControl
            {
                ReturnCode = -1,
                AE = enable,
                MAE = true
            };

            // Success needs a good transport result and a reply that echoes the requested AE with
            // MAE still set. For example, a request to enable that comes back with AE false counts
            // as failure.
            if (RequestAtCommand(ref atCmdControl) && atCmdControl.AE == enable && atCmdControl.MAE)
            {
                result = true;
            }

            return result;
        }

        private bool RequestControlStop()
        {
            bool result = false;
            AtCommandControl atCmdControl = new AtCommandControl
            {
                JS = false,
                AS = false,
                TS = false,
                AH = AtCommandControl.HoldModes.None,
                AR = false,
                MJS = true,
                MAS = true,
                MTS = true,
                MAH = true,
                MAR = true
            };

            // The reply must show JS, AS and TS all cleared with their M flags set. AH and AR are
            // sent but not checked in the reply.
            if (RequestAtCommand(ref atCmdControl)
              && atCmdControl.JS == false && atCmdControl.MJS == true
              && atCmdControl.AS == false && atCmdControl.MAS == true
              && atCmdControl.TS == false && atCmdControl.MTS == true)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The three flags are sent together and each must be echoed exactly. For example, the
        /// TuningStart case sends JS and AS true with TS false, and fails if the drive reports any
        /// other combination.
        /// </summary>
        private bool RequestControlTuning(bool inertiaEstimation, bool gainTuning, bool TestRun)
        {
            bool result = false;
            AtCommandControl atCmdControl = new AtCommandControl
            {
                JS = inertiaEstimation,
                AS = gainTuning,
                TS = TestRun,
                MJS = true,
                MAS = true,
                MTS = true
            };

            if (RequestAtCommand(ref atCmdControl)
              && atCmdControl.JS == inertiaEstimation && atCmdControl.MJS == true
              && atCmdControl.AS == gainTuning && atCmdControl.MAS == true
              && atCmdControl.TS == TestRun && atCmdControl.MTS == true)
            {
                result = true;
            }

            return result;
        }

        private bool SetControlHold(AtCommandControl.HoldModes mode)
        {
            bool result = false;
            AtCommandControl atCmdControl = new AtCommandControl
            {
                AH = mode,
                MAH = true
            };

            // Only AH and MAH are sent, and only they are checked in the reply.
            if (RequestAtCommand(ref atCmdControl)
              && atCmdControl.AH == mode
              && atCmdControl.MAH == true)
            {
                result = true;
            }

            return result;
        }

        private bool SetControlResume()
        {
            bool result = false;
            AtCommandControl atCmdControl = new AtCommandControl
            {
                AH = AtCommandControl.HoldModes.None,
                AR = true,
                MAH = true,
                MAR = true
            };

            // Resume sends AH None and AR true but succeeds on the AR echo alone; the hold mode in
            // the reply is not checked.
            if (RequestAtCommand(ref atCmdControl)
              && atCmdControl.AR == true
              && atCmdControl.MAR == true)
            {
                result = true;
            }

            return result;
        }

        private bool SetRollback(AtCommandRollback.Options rollbackOption)
        {
            bool result = false;
            var atCmdRollback = new AtCommandRollback
            {
                Option = rollbackOption
            };

            // Success also needs the reply to carry the same option back. It clears
            // IsSaveRequired, so closing no longer asks about unsaved results.
            if (RequestAtCommand(ref atCmdRollback) && atCmdRollback.Option == rollbackOption)
            {
                result = true;
                IsSaveRequired = false;
            }

            // Both outcomes raise a toast naming the option, for example "ROM Reset failed.".
            if (result)
            {
                ShowNotification2(string.Format("ROM {0} successful.", rollbackOption));
            }
            else
            {
                ShowNotification2(string.Format("ROM {0} failed.", rollbackOption));
            }

            return result;
        }

        private bool SetSave()
        {
            bool result = false;
            // No fields are set on the save command and none are checked in the reply; only the
            // transport result matters.
            var atCmdSave = new AtCommandSave();
            if (RequestAtCommand(ref atCmdSave))
            {
                result = true;
                // IsSaveRequired clears only when the save command succeeds.
                IsSaveRequired = false;
            }
            return result;
        }

        /// <summary>
        /// 오토튜닝 결과 수신. Data Gathering
        /// </summary>
        /// <returns></returns>
        private bool GetAutotuningResult(bool debugLogEnabled = false)
        {
            bool result = true;
            AtCommandBuffer atCmdBuffer = new AtCommandBuffer();

            // The assignment inside the condition stores the transport result. It is forced to
            // false below when the drive is not ready or reports Error, even though the request
            // itself worked.
            if (result = RequestAtCommand(ref atCmdBuffer, debugLogEnabled))
            {
                // 오토튜닝 설정 준비 상태 ~ 오류(초기화 필요) 표시 확인
                IsAutotuningReady = atCmdBuffer.IsReady;

                // 오토튜닝 진행 상태
                AtStatus = atCmdBuffer.Status;
                // Error code and buffer state are stored even when the reply is not ready or in
                // Error, so NextOperationGathering can turn the code into a message.
                BufferErrorCode = atCmdBuffer.ErrorCode;
                BufferState = atCmdBuffer.State;
                // Samples are taken only when the drive is ready and not in Error. Otherwise this
                // returns false, and RunResultGathering treats that as a gathering failure.
                if (atCmdBuffer.IsReady && (atCmdBuffer.Status != AtOperations.Error))
                {
                    // 결과 데이터 버퍼가 있는지 판단
                    if (atCmdBuffer.IsEmpty == false)
                    {
                        // The time axis is sample index times the period in milliseconds; for
                        // example, with a 0.8 ms period the fifth sample, index 4, is drawn at 3.2
                        // ms.
                        double period = GetDataSamplingPeriodValueMs();
                        // Each reply's positions are added to running totals, so they are treated
                        // as changes since the previous reply; replies of 10, 12 and 11 pulses
                        // plot as 10, 22 and 33. ClearOperationFlag zeroes the totals when a run
                        // starts.
                        _positionReference += atCmdBuffer.PositionReference;
                        _positionFeedback += atCmdBuffer.PositionFeedback;
                        // Speeds arrive in rpm and are converted to pulses per second with
                        // PulsePerRevolution, then truncated to int, so position and speed are
                        // both plotted in pulse units.
                        GraphBuffer.Add(new CAEGraphItem
                          (
                          GraphBuffer.Count,
                          GraphBuffer.Count * period,
                          new CAEItem(_positionReference, _positionFeedback),
                          new CAEItem((int)MyUtility.ConvertRpmToPps(PulsePerRevolution, atCmdBuffer.SpeedReference), (int)MyUtility.ConvertRpmToPps(PulsePerRevolution, atCmdBuffer.SpeedFeedback))
                          ));
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        private bool GetControlStatus(bool debugLogEnabled = false)
        {
            // Run every loop pass except during ResultGathering. It keeps IsAutotuningReady and
            // AtStatus current, which the auto-tuning enable and disable response steps poll.
            AtCommandControl atCmdControl = new AtCommandControl();
            bool result = RequestAtCommand(ref atCmdControl, debugLogEnabled);

            if (result)
            {
                IsAutotuningReady = atCmdControl.IsReady;
                // These setters can raise toasts and recompute button state from the operation
                // thread.
                AtStatus = atCmdControl.Status;
            }

            return result;
        }

        private void SetControlHold()
        {
            // The hold button toggles: while the drive reports Hold it queues Resume, otherwise
            // Hold.
            if (AtStatus == AtOperations.Hold)
            {
                SetOperationRequested(OperationSequences.Resume);
            }
            else
            {
                SetOperationRequested(OperationSequences.Hold);
            }
        }

        /// <summary>
        /// DataGathering 완료 시 다른 버튼 활성화되지 않도록 IsGraphLock을 False 처리
        /// </summary>
        private void SetControlTuning()
        {
            // The same button stops a running or held tuning, because IsStarted is true for both
            // Busy and Hold.
            if (IsStarted == true)
            {
                SetOperationRequested(OperationSequences.Stop);
            }
            else
            {
                // At least one of inertia estimation and gain tuning must be checked;
                // RunAutotuningStart throws if neither is checked when the command runs.
                if (IsInertiaEstimationChecked == true || IsGainTuningChecked == true)
                {
                    ClearGraph();
                    // The graph's period comes from Display, the user's pending choice, which
                    // RunMotionTuningWrite then sends to the drive.
                    GraphViewModel.SetSamplingPeriod(MyUtility.ConvertDataSamplingPeriodToMillisecond((byte)DataSamplingPeriod.Display, AutotuningViewModel.ExecutionPeriod));
                    // IsTestRun decides later, in the gathering sequence, whether the graph gets
                    // the test-run range.
                    IsTestRun = false;
                    SetOperationRequested(OperationSequences.Tuning);
                }
                else
                {
                    PopupMessageBox(Properties.Resources.AT_TXT_SelectAutotuningOption, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void SetControlTestRun()
        {
            if (IsStarted == true)
            {
                SetOperationRequested(OperationSequences.Stop);
            }
            else
            {
                ClearGraph();
                GraphViewModel.SetSamplingPeriod(MyUtility.ConvertDataSamplingPeriodToMillisecond((byte)DataSamplingPeriod.Display, AutotuningViewModel.ExecutionPeriod));
                IsTestRun = true;
                SetOperationRequested(OperationSequences.TestRun);
            }
        }

        /// <summary>
        /// Drive에서 모션 테이블을 읽어온다.
        /// </summary>
        /// <returns></returns>
        private bool ReadMotionData(bool isTestMotion, out byte dtSamp, out sbyte incPos, out ushort speed, out ushort accel)
        {
            // A read sends IsWrite false with only the table selector. The reply's four fields are
            // copied out, and on failure every out value is zero.
            var atCmdMotion = new AtCommandMotion
            {
                IsWrite = false,
                IsTestMotion = isTestMotion
            };

            bool response = RequestAtCommand(ref atCmdMotion);
            if (response)
            {
                dtSamp = atCmdMotion.DataSamplingPeriod;
                incPos = atCmdMotion.IncrementalPosition;
                speed = atCmdMotion.Speed;
                accel = atCmdMotion.AccDec;
                return response;
            }
            else
            {
                dtSamp = 0;
                incPos = 0;
                speed = 0;
                accel = 0;
                return response;
            }
        }
        /// <summary>
        /// Drive에 모션 테이블을 쓴다.
        /// </summary>
        /// <returns></returns>
        private bool WriteMotionData(bool isTestMotion, ref byte dtSamp, ref sbyte incPos, ref ushort speed, ref ushort accel)
        {
            // The drive's reply overwrites the ref arguments, so callers store what the drive
            // accepted rather than what was sent. On failure the ref values keep what was sent.
            var atCmdMotion = new AtCommandMotion
            {
                IsWrite = true,
                IsTestMotion = isTestMotion,
                DataSamplingPeriod = dtSamp,
                IncrementalPosition = incPos,
                Speed = speed,
                AccDec = accel
            };

            bool response = RequestAtCommand(ref atCmdMotion);
            if (response)
            {
                dtSamp = atCmdMotion.DataSamplingPeriod;
                incPos = atCmdMotion.IncrementalPosition;
                speed = atCmdMotion.Speed;
                accel = atCmdMotion.AccDec;
            }
            return response;
        }

        /// <summary>
        /// Drive에서 기본 모드 모드에서 동작하는 설정을 읽어온다.
        /// </summary>
        /// <returns></returns>
        private bool ReadConfigParameter(out byte inertiaRatio, out byte velWn)
        {
            // IsGain false selects the table that holds InertiaRatio and VelWn; ReadConfigGain
            // reads VelKp from the same table.
            var atCmdConfig = new AtCommandConfig
            {
                IsWrite = false,
                IsGain = false
            };

            bool response = RequestAtCommand(ref atCmdConfig);
            if (response)
            {
                inertiaRatio = atCmdConfig.InertiaRatio;
                velWn = atCmdConfig.VelWn;
                return response;
            }
            else
            {
                inertiaRatio = 0;
                velWn = 0;
                return response;
            }
        }

        private bool ReadConfigGain(out ushort posKp, out uint velKp, out uint velKi)
        {
            // Sends two requests on one command object: IsGain false supplies VelKp, and IsGain
            // true supplies PosKp and VelKi. A failure zeroes only that request's values and makes
            // the result false, and the second request is still sent after a first failure.
            bool response = true;
            var atCmdConfig = new AtCommandConfig
            {
                IsWrite = false,
                IsGain = false
            };

            if (RequestAtCommand(ref atCmdConfig))
            {
                velKp = atCmdConfig.VelKp;
            }
            else
            {
                response = false;
                velKp = 0;
            }

            // Reusing the object means the second request also carries the fields of the first
            // reply.
            atCmdConfig.IsGain = true;
            if (RequestAtCommand(ref atCmdConfig))
            {
                posKp = atCmdConfig.PosKp;
                velKi = atCmdConfig.VelKi;
            }
            else
            {
                response = false;
                posKp = 0;
                velKi = 0;
            }

            return response;
        }

        /// <summary>
        /// Drive에 기본 모드 모드에서 동작하는 설정을 쓴다.
        /// </summary>
        /// <returns></returns>
        private bool WriteConfigParameter(ref byte inertiaRatio, ref byte velWn)
        {
            bool response = true;
            // Writes the non-gain table. The drive's echo replaces the caller's values, so
            // ConfigData stores what the drive accepted; on failure the ref values stay as sent.
            var atCmdConfig = new AtCommandConfig
            {
                IsWrite = true,
                IsGain = false,
                VelWn = velWn,
                InertiaRatio = inertiaRatio,
                VelKp = 0,
            };

            if (RequestAtCommand(ref atCmdConfig))
            {
                response = true;
                inertiaRatio = atCmdConfig.InertiaRatio;
                velWn = atCmdConfig.VelWn;
            }
            else
            {
                response = false;
            }
            return response;
        }

        private bool WriteConfigGain(ref ushort posKp, ref uint velKp, ref uint velKi)
        {
            // Mirrors ReadConfigGain: VelKp goes out in the IsGain false request, and PosKp with
            // VelKi in the IsGain true request on the same object. Each successful reply updates
            // its own ref values, and either failure makes the result false.
            bool response = true;
            var atCmdConfig = new AtCommandConfig
            {
                IsWrite = true,
                IsGain = false,
                VelWn = 0,
                InertiaRatio = 0,
                VelKp = velKp,
            };

            if (RequestAtCommand(ref atCmdConfig))
            {
                velKp = atCmdConfig.VelKp;
            }
            else
            {
                response = false;
            }

            // The object is reused with IsGain switched, so the second request also carries the
            // fields of the first reply.
            atCmdConfig.IsGain = true;
            atCmdConfig.PosKp = posKp;
            atCmdConfig.VelKi = velKi;
            if (RequestAtCommand(ref atCmdConfig))
            {
                posKp = atCmdConfig.PosKp;
                velKi = atCmdConfig.VelKi;
            }
            else
            {
                response = false;
            }

            return response;
        }

        /// <summary>
        /// 오토튜닝 프로세스 실행 여부. false가 되면 프로세스 루프가 종료된다.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// 오토튜닝 진행 Delay용. 단위는 msec
        /// </summary>
        private int _operationCycleTime = CycleTimeDefault;
        /// <summary>
        /// Read once per loop pass before the sleep, so a change made by a sequence step takes
        /// effect from the next pass. Setting it raises no change notification.
        /// </summary>
        public int OperationCycleTime
        {
            get => _operationCycleTime;
            private set { _operationCycleTime = value; }
        }

        /// <summary>
        /// 현재 실행 중인 명령
        /// </summary>
        public OperationCommands OperationCommand { get; private set; }
        /// <summary>
        /// 현재 실행 중인 시퀀스
        /// </summary>
        public OperationSequences OperationSequence { get; private set; }
        /// <summary>
        /// 현재 시퀀스의 진행 단계
        /// </summary>
        public int OperationStep { get; private set; }

        private uint _operationWrokingCount;
        public uint OperationWrokingCount
        {
            get => _operationWrokingCount;
            set => SetProperty(ref _operationWrokingCount, value);
        }

        private uint _operationFailCount;
        public uint OperationFailCount
        {
            get => _operationFailCount;
            set => SetProperty(ref _operationFailCount, value);
        }

        /// <summary>
        /// 오토튜닝 활성화(Activate) 완료 여부
        /// </summary>
        private bool _activated;
        /// <summary>
        /// Set true only at the final step of Activate. It is cleared at Activate's start and on
        /// its failures, by Deactivate, by Close and by RequestResetAlarm. VerifyDriveAlarm and
        /// VerifyDriveEnable report problems only while it is true.
        /// </summary>
        public bool IsActivated
        {
            get => _activated;
            private set => SetProperty(ref _activated, value);
        }

        /// <summary>
        /// 오토튜닝 초기화 완료 여부
        /// </summary>
        private bool _initialized;
        public bool IsInitialized
        {
            get => _initialized;
            set => SetProperty(ref _initialized, value);
        }

        /// <summary>
        /// 결과 데이터 버퍼의 에러 코드
        /// </summary>
        public byte BufferErrorCode { get; private set; }

        private AtCommandBuffer.BufferState _bufferState;
        /// <summary>
        /// Set from each buffer reply. RunResultGathering treats a run as finished only when this
        /// is Empty.
        /// </summary>
        public AtCommandBuffer.BufferState BufferState
        {
            get => _bufferState;
            set => SetProperty(ref _bufferState, value);
        }

        private bool _bufferOverflowed;
        public bool IsBufferOverflowed
        {
            get => _bufferOverflowed;
            set
            {
                // The toast fires only on a change from false to true, so ClearOperationFlag's
                // reset to false is silent.
                if (SetProperty(ref _bufferOverflowed, value) && _bufferOverflowed)
                {
                    ShowNotification2("Buffer overflowed.");
                }
            }
        }

        /// <summary>
        /// Running totals of position reference and feedback, built by GetAutotuningResult from
        /// each buffer reply.
        /// </summary>
        private int _positionReference;
        private int _positionFeedback;

        private void ClearOperationFlag()
        {
            // Called when each tuning or test run starts, so overflow warnings and position totals
            // begin fresh; Resume does not call it, so those carry over.
            BufferState = AtCommandBuffer.BufferState.Empty;
            IsBufferOverflowed = false;
            _positionReference = 0;
            _positionFeedback = 0;
        }

        /// <summary>
        /// One timer shared by the servo and auto-tuning enable waits and the WaitTime command.
        /// Each user restarts it when its wait begins and resets it when done, so only one wait can
        /// be timed at a time.
        /// </summary>
        private Stopwatch _operationTimer = new Stopwatch();

        /// <summary>
        /// 오토튜닝 프로세스가 시작하는 함수. UI가 닫히면 루핑이 종료된다.
        /// </summary>
        private void RunOperationProcess()
        {
            // The run state carries from one pass to the next. RunOperation leaves the last
            // command's result in it, and the next NextOperation call chooses the following step
            // from it.
            RunStates runState = RunStates.Idle;

            while (IsRunning)
            {
                // CycleTimeGathering is negative, so gathering passes skip the sleep.
                if (0 <= OperationCycleTime)
                {
                    Threading.Thread.Sleep(OperationCycleTime);
                }

                // Status is polled before each sequence step, so the property setters raise change
                // flags that VeryfyDriveStatus checks later in the same pass.
                if (GetSlaveStatus())
                {
                    if (IsConnected == true)
                    {
                        // During ResultGathering, GetAutotuningResult already updates readiness
                        // and status, so the separate control poll is skipped.
                        if (OperationCommand != OperationCommands.ResultGathering)
                        {
                            GetControlStatus(false);
                        }
                    }
                }


                // Exceptions thrown inside RunOperation, such as an Idle state after a command or
                // an unknown sequence, are not caught by this loop.
                RunOperation(ref runState);
            }

            // Reached once Stop or a disconnection has cleared IsRunning; CloseEvent is raised
            // after the last pass has finished.
            RequestClose();
        }
        /// <summary>
        /// 오토튜닝 프로세스를 시작하는 함수
        /// </summary>
        private void StartOperationProcess(OperationSequences initSequence = OperationSequences.Standby)
        {
            // The initial sequence is set directly rather than through the request slots, because
            // the thread that reads those slots has not started yet.
            SetOperation(initSequence, OperationCommands.Standby);
            IsRunning = true;
            // As a background thread, the loop does not keep the process alive if the application
            // exits while it is still running.
            _operationThread = new Thread(RunOperationProcess) { IsBackground = true };
            _operationThread.Start();
        }
        /// <summary>
        /// 오토튜닝 프로세스가 중단되는 함수
        /// </summary>
        private void StopOperationProcess()
        {
            IsRunning = false;
        }
        /// <summary>
        /// RunOperationProcess를 실행하는 쓰레드
        /// </summary>
        private Thread _operationThread;

        public CAEGraphViewModel GraphViewModel
        {
            get => _caeGraphViewModel;
            set => SetProperty(ref _caeGraphViewModel, value);
        }

        /// <summary>
        /// Backing field for GraphViewModel; GraphBuffer and the graph helpers all reach the graph
        /// through that property.
        /// </summary>
        private CAEGraphViewModel _caeGraphViewModel = new CAEGraphViewModel();

        /// <summary>
        /// Undefined in both fields of a Next or Requested pair means nothing is pending;
        /// SetOperationWithNext and SetOperationWithUser check both fields.
        /// </summary>
        public OperationCommands OperationCommandNext { get; private set; } = OperationCommands.Undefined;
        public OperationCommands OperationCommandRequested { get; private set; } = OperationCommands.Undefined;
        /// <summary>
        /// Two locks are used because the Next pair is written only by the loop, while the
        /// Requested pair is written from the UI thread as well as by the loop. Each lock guards
        /// only its own pair.
        /// </summary>
        private object _operationNextLock = new object();
        private object _operationUserLock = new object();

        public OperationSequences OperationSequenceNext { get; private set; } = OperationSequences.Undefined;
        public OperationSequences OperationSequenceRequested { get; private set; } = OperationSequences.Undefined;

        /// <summary>
        /// 오토튜닝 명령 시간 초과인지 판단
        /// </summary>
        private readonly long AtEnableTimeout = 1000;
        /// <summary>
        /// 오토튜닝 명령 시간 초과인지 판단
        /// </summary>
        private readonly long AtDisableTimeout = 1000;
        /// <summary>
        /// Drive 서보 Enable 명령 실행 시간 초과인지 판단
        /// </summary>
        private readonly long ServoEnableTimeout = 5000;
        /// <summary>
        /// Drive에 쓰기 명령을 보낼 때, EEP 저장 후 Drive 재기동 시간이 소요되므로 필요한 시간.
        /// </summary>
        private readonly long ServoEnableWaitTime = 200;
        #region RunOperation()
        /// <summary>
        /// Each pass first lets NextOperation advance or switch the sequence, which sets
        /// OperationCommand and resets runState to Idle, and then runs that command, which must
        /// move runState off Idle. A Busy result leaves OperationCommand as it is, so the same
        /// command runs again on the next pass, and a step that assigns no command also reruns the
        /// previous one.
        /// </summary>
        private bool RunOperation(ref RunStates runState)
        {
            bool result = false;
            // When NextOperation fails, for example on an unknown step number, no command runs and
            // the pass is marked Error; the current sequence handles that on the next pass.
            if (NextOperation(ref runState))
            {
                switch (OperationCommand)
                {
                    case OperationCommands.Standby:
                        // Standby always succeeds, so a step that only updates the indicator still
                        // yields Done and advances on the next pass.
                        result = true;
                        runState = RunStates.Done;

                        // Queued failure messages are shown only once the loop is back in the
                        // Standby sequence, not during a recovery sequence.
                        if (OperationSequence == OperationSequences.Standby)
                        {
                            ShowSequenceMessage();
                        }
                        break;
                    case OperationCommands.SlaveParameterRead:
                        result = RunSlaveParameterRead(ref runState);
                        break;
                    case OperationCommands.ConfigParameterRead:
                        result = RunConfigParameterRead(ref runState);
                        break;
                    case OperationCommands.ConfigGainRead:
                        result = RunConfigGainRead(ref runState);
                        break;
                    case OperationCommands.ConfigWrite:
                        result = RunConfigWrite(ref runState);
                        break;
                    case OperationCommands.ConfigParameterWrite:
                        result = RunConfigParameterWrite(ref runState, false);
                        break;
                    case OperationCommands.ConfigParameterOverwrite:
                        result = RunConfigParameterWrite(ref runState, true);
                        break;
                    case OperationCommands.ConfigGainWrite:
                        result = RunConfigGainWrite(ref runState);
                        break;
                    case OperationCommands.MotionTuningRead:
                        result = RunMotionDataRead(ref runState, false);
                        break;
                    case OperationCommands.MotionTestRead:
                        result = RunMotionDataRead(ref runState, true);
                        break;
                    case OperationCommands.MotionTuningWrite:
                        result = RunMotionDataWrite(ref runState, false);
                        break;
                    case OperationCommands.MotionTestWrite:
                        result = RunMotionDataWrite(ref runState, true);
                        break;
                    case OperationCommands.ServoEnableRequest:
                        // The requested servo state comes from IsServoEnableRequested, which the
                        // sequence step sets just before choosing this command.
                        result = RunServoEnableRequest(ref runState, IsServoEnableRequested);
                        break;
                    case OperationCommands.ServoEnableResponse:
                        result = RunServoEnableResponse(ref runState, IsServoEnableRequested, ServoEnableTimeout);
                        break;
                    case OperationCommands.AutotuningEnableRequest:
                        result = RunAutotuningEnableRequest(ref runState);
                        break;
                    case OperationCommands.AutotuningEnableResponse:
                        result = RunAutotuningEnableResponse(ref runState, AtEnableTimeout);
                        break;
                    case OperationCommands.AutotuningDisableRequest:
                        result = RunAutotuningDisableRequest(ref runState);
                        break;
                    case OperationCommands.AutotuningDisableResponse:
                        result = RunAutotuningDisableResponse(ref runState, AtDisableTimeout);
                        break;
                    case OperationCommands.TuningStart:
                        result = RunAutotuningStart(ref runState);
                        break;
                    case OperationCommands.TestRunStart:
                        result = RunTestRunStart(ref runState);
                        break;
                    case OperationCommands.ResultGathering:
                        result = RunResultGathering(ref runState);
                        break;
                    case OperationCommands.Stop:
                        result = RunAutotuningStop(ref runState);
                        break;
                    case OperationCommands.Hold:
                        result = RunAutotuningHold(ref runState);
                        break;
                    case OperationCommands.Resume:
                        result = RunAutotuningResume(ref runState);
                        break;
                    case OperationCommands.Rollback:
                        result = RunOperationRollback(ref runState);
                        break;
                    case OperationCommands.RollbackComplete:
                        result = RunOperationRollbackComplete(ref runState);
                        break;
                    case OperationCommands.Save:
                        result = RunOperationSave(ref runState);
                        break;
                    case OperationCommands.WatiTime:
                        result = RunOperationWaitTime(ref runState);
                        break;
                    case OperationCommands.UI_Rollback:
                        result = RunOperationUIRollabel(ref runState);
                        break;
                    // Undefined and unlisted commands are Fatal, and the current sequence takes
                    // its Fatal branch on the next pass.
                    case OperationCommands.Undefined:
                        result = false;
                        runState = RunStates.Fatal;
                        break;
                    default:
                        result = false;
                        runState = RunStates.Fatal;
                        break;
                }
            }
            else
            {
                result = false;
                runState = RunStates.Error;
            }

            // A failure is logged only when its step text differs from the last one logged, so a
            // state that keeps failing every pass writes one entry.
            if (!result && !_stepMessageBk.Equals(this.StepMessage))
            {
                AddLogMessage(this.StepMessage, LogLevelError);
                _stepMessageBk = this.StepMessage;
            }

            // Every Run* method must set runState. An Idle value here means the command reported
            // no result, and the exception is not caught by the loop.
            if (runState == RunStates.Idle)
            {
                throw new ArgumentException(string.Format("An idle state was detected in the command: {0}", OperationCommand));
            }

            return result;
        }

        /// <summary>
        /// A pending queued sequence always takes priority over advancing the current one. When one
        /// is taken the step becomes 0 and its Standby command runs on this pass, so the new
        /// sequence's own method first sees Done at step 0 on the following pass.
        /// </summary>
        private bool NextOperation(ref RunStates runState)
        {
            bool result;

            if (SetOperation())
            {
                result = true;
                runState = RunStates.Idle;
            }
            else if (OperationSequences.Standby == OperationSequence)
            {
                result = NextOperationStandby(ref runState);
            }
            else if (OperationSequences.Initialize == OperationSequence)
            {
                result = NextOperationInitialize(ref runState);
            }
            else if (OperationSequences.Activate == OperationSequence)
            {
                result = NextOperationActivate(ref runState);
            }
            else if (OperationSequences.Deactivate == OperationSequence)
            {
                result = NextOperationDeactivate(ref runState);
            }
            else if (OperationSequences.Tuning == OperationSequence)
            {
                result = NextOperationTuning(ref runState);
            }
            else if (OperationSequences.TestRun == OperationSequence)
            {
                result = NextOperationTestRun(ref runState);
            }
            else if (OperationSequences.Gathering == OperationSequence)
            {
                result = NextOperationGathering(ref runState);
            }
            else if (OperationSequences.Stop == OperationSequence)
            {
                result = NextOperationStop(ref runState);
            }
            else if (OperationSequences.Hold == OperationSequence)
            {
                result = NextOperationHold(ref runState);
            }
            else if (OperationSequences.Resume == OperationSequence)
            {
                result = NextOperationResume(ref runState);
            }
            else if (OperationSequences.Rollback == OperationSequence || OperationSequences.Reset == OperationSequence)
            {
                // Rollback and Reset share one sequence method; the stored option tells them
                // apart.
                result = NextOperationRollback(ref runState);
            }
            else if (OperationSequences.Save == OperationSequence)
            {
                result = NextOperationSave(ref runState);
            }
            else if (OperationSequences.Close == OperationSequence)
            {
                result = NextOperationClose(ref runState);
            }
            else
            {
                result = false;
                // An unhandled sequence value throws, and the exception leaves
                // RunOperationProcess.
                throw new ArgumentOutOfRangeException(string.Format("OperationSequence: {0}", OperationSequence));
            }
            return result;
        }

        private const int StepInit = 0;
        private const int StepActiveStart = StepInit; // 0
        private const int StepActiveCfgWrite = StepActiveStart + 10; // 10, 11
        private const int StepActiveServoOn = StepActiveCfgWrite + 10; // 20, 21
        private const int StepActiveAtEnable = StepActiveServoOn + 10; // 30, 31
        private const int StepActiveCfgRead = StepActiveAtEnable + 10; // 40, 41, 42, 43
        private const int StepActiveFinish = StepActiveCfgRead + 10; // 50, 51

        /// <summary>
        /// Sequence methods share one pattern: VeryfyDriveStatus can raise runState to Error or
        /// Fatal, Idle and Busy wait, Done advances the step and names the next command, and
        /// Timeout, Error or Fatal hand over to a recovery sequence. Activation writes the tuning
        /// configuration, enables the servo, enables auto-tuning, then reads back both
        /// configuration tables and both motion tables. Timeout, Error and Fatal results request
        /// Deactivate.
        /// </summary>
        private bool NextOperationActivate(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            // Drive status problems found on this pass override the command's own result; for
            // example, a Done result while activated becomes Error if a new alarm appeared.
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepActiveStart)
                {
                    IsActivated = false;
                    // CycleTimeLow paces this multi-step sequence, and each exit path restores
                    // CycleTimeDefault.
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Activation process started...";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationCommand = OperationCommands.Standby;
                    // Step 0 only shows the indicator and runs Standby, then jumps to 10, the
                    // first phase number.
                    OperationStep = StepActiveCfgWrite;
                }
                else if (OperationStep == StepActiveCfgWrite)
                {
                    ProcessWaitingIndicatorText = "Writing auto-tuning data...";
                    // Overwrite sends InertiaRatio and VelWn even if they are unchanged, so the
                    // drive starts from the values shown in the UI.
                    OperationCommand = OperationCommands.ConfigParameterOverwrite;
                    OperationStep = StepActiveServoOn;
                }
                else if (OperationStep == StepActiveServoOn)
                {
                    ProcessWaitingIndicatorText = "Servo enabling...";
                    // RunServoEnableRequest and VerifyDriveEnable both compare against this
                    // requested state, so it must be set before the request command runs.
                    IsServoEnableRequested = true;
                    OperationCommand = OperationCommands.ServoEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveServoOn + 1)
                {
                    // Polled every pass until IsServoEnabled matches the request, or Timeout after
                    // ServoEnableTimeout of 5000 ms.
                    OperationCommand = OperationCommands.ServoEnableResponse;
                    OperationStep = StepActiveAtEnable;
                }
                else if (OperationStep == StepActiveAtEnable)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning enabling...";
                    OperationCommand = OperationCommands.AutotuningEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveAtEnable + 1)
                {
                    // Polls IsAutotuningReady, which GetControlStatus refreshes each pass, for up
                    // to AtEnableTimeout of 1000 ms.
                    OperationCommand = OperationCommands.AutotuningEnableResponse;
                    OperationStep = StepActiveCfgRead;
                }
                else if (OperationStep == StepActiveCfgRead)
                {
                    ProcessWaitingIndicatorText = "Reading auto tuning data(1)...";
                    OperationCommand = OperationCommands.ConfigParameterRead;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveCfgRead + 1)
                {
                    ProcessWaitingIndicatorText = "Reading auto tuning data(2)...";
                    OperationCommand = OperationCommands.ConfigGainRead;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveCfgRead + 2)
                {
                    ProcessWaitingIndicatorText = "Reading auto tuning data(3)...";
                    OperationCommand = OperationCommands.MotionTuningRead;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveCfgRead + 3)
                {
                    ProcessWaitingIndicatorText = "Reading auto tuning data(4)...";
                    OperationCommand = OperationCommands.MotionTestRead;
                    OperationStep = StepActiveFinish;
                }
                else if (OperationStep == StepActiveFinish)
                {
                    // IsActivated becomes true only after every read succeeded, which arms the
                    // alarm and servo checks in VeryfyDriveStatus.
                    IsActivated = true;
                    ProcessWaitingIndicatorText = "Activation process completed...";
                    OperationCommand = OperationCommands.Standby;
                    OperationStep++;
                }
                else if (OperationStep == StepActiveFinish + 1)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    // Control returns through the request slot, and the loop applies it on the
                    // next pass.
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    // An unknown step makes NextOperation return false, so RunOperation marks the
                    // pass Error, and on the next pass this method's Error branch requests
                    // Deactivate.
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                // A failed activation always goes on to Deactivate, which stops motion and
                // disables auto-tuning and the servo.
                SetOperationRequested(OperationSequences.Deactivate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Deactivate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Deactivate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;

                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            // proceedMessage is set only on failure paths. The popup keeps the first failure with
            // CmdReturnCode from the latest drive command, and the toast shows this specific
            // reason.
            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningActivateFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningActivateFailed, proceedMessage));
            }

            // Reset to Idle so the command about to run must report its own result; RunOperation
            // throws if it does not.
            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// Closing stops a running or held tuning and reads its remaining data, disables
        /// auto-tuning if activated, disables the servo if enabled, and finally calls Stop, which
        /// ends the loop so that RunOperationProcess raises CloseEvent. A phase whose condition is
        /// not met jumps straight to the next phase number.
        /// </summary>
        private bool NextOperationClose(ref RunStates runState)
        {
            bool result = true;

            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == CloseStepInit)
                {
                    OperationCycleTime = CycleTimeDefault;
                    ProcessWaitingIndicatorText = "Closing process started";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationStep = CloseStepAtStop; // 10
                }
                else if (OperationStep == CloseStepAtStop)
                {
                    // IsStarted covers Busy and Hold, so a held tuning is also stopped before
                    // closing.
                    if (IsStarted == true)
                    {
                        ProcessWaitingIndicatorText = "Auto-tuning stop requested";
                        OperationCommand = OperationCommands.Stop;
                        OperationStep++;
                    }
                    else
                    {
                        OperationStep = CloseStepAtDisable;
                    }
                }
                else if (OperationStep == CloseStepAtStop + 1)
                {
                    // With CycleTimeZero, gathering passes follow each other closely while the
                    // remaining buffer is read, until the drive reports Idle or Hold with an empty
                    // buffer.
                    OperationCycleTime = CycleTimeZero;
                    OperationCommand = OperationCommands.ResultGathering;
                    OperationStep++;
                }
                else if (OperationStep == CloseStepAtStop + 2)
                {
                    OperationCycleTime = CycleTimeDefault;
                    ProcessWaitingIndicatorText = "Auto-tuning stopped";
                    OperationStep = CloseStepAtDisable;
                }
                else if (OperationStep == CloseStepAtDisable)
                {
                    OperationCycleTime = CycleTimeDefault;

                    // Auto-tuning is disabled only if activation had completed.
                    if (IsActivated == true)
                    {
                        ProcessWaitingIndicatorText = "Auto-tuning disable requested";
                        OperationCommand = OperationCommands.AutotuningDisableRequest;
                        OperationStep++;
                    }
                    else
                    {
                        OperationStep = CloseStepFinish;
                    }
                }
                else if (OperationStep == CloseStepAtDisable + 1)
                {
                    OperationCommand = OperationCommands.AutotuningDisableResponse;
                    OperationStep++;
                }
                else if (OperationStep == CloseStepAtDisable + 2)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning disabled";
                    OperationStep = CloseStepSvDisable;
                }
                else if (OperationStep == CloseStepSvDisable)
                {
                    IsActivated = false;

                    // The servo is disabled only if it is currently enabled.
                    if (IsServoEnabled == true)
                    {
                        ProcessWaitingIndicatorText = "Drive disable requested";
                        IsServoEnableRequested = false;
                        OperationCommand = OperationCommands.ServoEnableRequest;
                        OperationStep++;
                    }
                    else
                    {
                        OperationStep = CloseStepFinish;
                    }
                }
                else if (OperationStep == CloseStepSvDisable + 1)
                {
                    OperationCommand = OperationCommands.ServoEnableResponse;
                    OperationStep++;
                }
                else if (OperationStep == CloseStepSvDisable + 2)
                {
                    ProcessWaitingIndicatorText = "Drive disabled";
                    OperationStep = CloseStepFinish;
                }
                else if (OperationStep == CloseStepFinish)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);

                    // Stop clears IsRunning, so this is the last pass; the loop then exits and
                    // raises CloseEvent.
                    Stop();
                }
                else // 에러. 강제 종료 옵션
                {
                    // Reached on an unknown step. The user chooses between forcing the loop to end
                    // and staying open with the loop back in Standby.
                    if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.AT_TXT_ClosingErrorAndForced, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        Stop();
                    }
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);

                    IsProcessWaitingIndicatorVisible = false;
                }
            }
            else // 에러. 강제 종료 옵션
            {
                // A Timeout, Error or Fatal result while closing asks the same question; answering
                // No leaves the loop running in Standby.
                if (MessageBoxResult.Yes == MessageBox.Show(Properties.Resources.AT_TXT_ClosingErrorAndForced, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    Stop();
                }
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);

                IsProcessWaitingIndicatorVisible = false;
            }

            runState = RunStates.Idle;
            return result;
        }

        private const int StepDeactStart = StepInit; // 0
        private const int StepDeactAtDisable = StepDeactStart + 10; // 10, 11
        private const int StepDeactServoOff = StepDeactAtDisable + 10; // 20, 21
        private const int StepDeactFinish = StepDeactServoOff + 10; // 30, 31
        /// <summary>
        /// Deactivation stops motion, disables auto-tuning, disables the servo and unlocks the
        /// graph. Unlike Activate, its failure branches fall back to Standby instead of handing
        /// over to another recovery sequence.
        /// </summary>
        private bool NextOperationDeactivate(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;

            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepDeactStart)
                {
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Deactivation process started";
                    IsProcessWaitingIndicatorVisible = true;
                    // The first step already sends Stop, so a running tuning ends before
                    // auto-tuning is disabled.
                    OperationCommand = OperationCommands.Stop;
                    OperationStep = StepDeactAtDisable;
                }
                else if (OperationStep == StepDeactAtDisable)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning disabling...";
                    OperationCommand = OperationCommands.AutotuningDisableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepDeactAtDisable + 1)
                {
                    OperationCommand = OperationCommands.AutotuningDisableResponse;
                    OperationStep = StepDeactServoOff;
                }
                else if (OperationStep == StepDeactServoOff)
                {
                    // IsActivated is cleared before the servo request, so VerifyDriveAlarm and
                    // VerifyDriveEnable stop reporting failures from here on.
                    IsActivated = false;
                    ProcessWaitingIndicatorText = "Servo disabling...";
                    IsServoEnableRequested = false;
                    OperationCommand = OperationCommands.ServoEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepDeactServoOff + 1)
                {
                    OperationCommand = OperationCommands.ServoEnableResponse;
                    OperationStep = StepDeactFinish;
                }
                else if (OperationStep == StepDeactFinish)
                {
                    IsActivated = false;
                    ProcessWaitingIndicatorText = "Deactivation process completed";
                    SetGraphLock(false);
                    OperationCommand = OperationCommands.Standby;
                    OperationStep++;
                }
                else if (OperationStep == StepDeactFinish + 1)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                IsActivated = false;
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningDeactivateFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningDeactivateFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        private const int StepGatheringStart = StepInit; // 0
        private const int StepGatheringCfgRead = StepGatheringStart + 10; // 10, 11
        private const int StepGatheringFinish = StepGatheringCfgRead + 10; // 20, 21

        /// <summary>
        /// Gathering follows Tuning, TestRun and Resume. It reads result buffers until the drive
        /// finishes or holds, rereads the tuned configuration, and unlocks the graph. Failures
        /// request the Stop sequence, and a drive-side error code is turned into its resource text
        /// for the popup.
        /// </summary>
        private bool NextOperationGathering(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;

            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepGatheringStart)
                {
                    // With a negative cycle time, the loop does not sleep during gathering.
                    OperationCycleTime = CycleTimeGathering;
                    ProcessWaitingIndicatorText = "Running";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationCommand = OperationCommands.Standby;
                    OperationStep++;
                }
                else if (OperationStep == StepGatheringStart + 1)
                {
                    // ResultGathering returns Busy while the drive runs or data remains, so this
                    // command repeats every pass until Done or Error; OperationStep is already 10
                    // while it repeats.
                    OperationCommand = OperationCommands.ResultGathering;
                    OperationStep = StepGatheringCfgRead;
                }
                else if (OperationStep == StepGatheringCfgRead)
                {
                    // After gathering, the configuration is read again so ConfigData shows the
                    // values the drive now holds.
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Parameter reading(1)...";
                    OperationCommand = OperationCommands.ConfigParameterRead;
                    OperationStep++;
                }
                else if (OperationStep == StepGatheringCfgRead + 1)
                {
                    ProcessWaitingIndicatorText = "Parameter reading(2)...";
                    OperationCommand = OperationCommands.ConfigGainRead;
                    OperationStep = StepGatheringFinish;
                }
                else if (OperationStep == StepGatheringFinish)
                {
                    ProcessWaitingIndicatorText = "Data Gathering completed";
                    SetGraphLock(false);
                    OperationCommand = OperationCommands.Standby;
                    OperationStep++;
                }
                else if (OperationStep == StepGatheringFinish + 1)
                {
                    // Only test runs change the graph range here.
                    if (IsTestRun == true)
                    {
                        SetGraphTestRange();
                    }
                    OperationStep++;
                }
                else if (OperationStep == StepGatheringFinish + 2)
                {
                    IsStarted = false;
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                // Gathering failures go through Stop, which sends the stop command, reads the
                // remaining data and rereads the configuration.
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // When the drive itself reports Error, the buffer error code selects a resource
                // title and description; a code without a case keeps the generic error text. The
                // popup then carries this text instead of the return code.
                if (AtStatus == AtOperations.Error)
                {
                    if (BufferErrorCode == 0x0001)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_1, Properties.Resources.AT_TXT_ErrorCode_1_Desc);
                    }
                    else if (BufferErrorCode == 0x0002)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_2, Properties.Resources.AT_TXT_ErrorCode_2_Desc);
                    }
                    else if (BufferErrorCode == 0x0003)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_3, Properties.Resources.AT_TXT_ErrorCode_3_Desc);
                    }
                    else if (BufferErrorCode == 0x0004)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_4, Properties.Resources.AT_TXT_ErrorCode_4_Desc);
                    }
                    else if (BufferErrorCode == 0x000B)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_11, Properties.Resources.AT_TXT_ErrorCode_11_Desc);
                    }
                    else if (BufferErrorCode == 0x000C)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_12, Properties.Resources.AT_TXT_ErrorCode_12_Desc);
                    }
                    else if (BufferErrorCode == 0x000D)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_13, Properties.Resources.AT_TXT_ErrorCode_13_Desc);
                    }
                    else if (BufferErrorCode == 0x000E)
                    {
                        proceedMessage = string.Format("{0}\n{1}", Properties.Resources.AT_TXT_ErrorCode_14, Properties.Resources.AT_TXT_ErrorCode_14_Desc);
                    }

                    // The popup text here includes no return code.
                    SetSequenceMessage(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningGatheringFailed, proceedMessage));
                }
                else
                {
                    // Error 로그 기록
                    SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningGatheringFailed, CmdReturnCode);
                }
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningGatheringFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }


        private const int StepTestStart = 0;
        private const int StepTestCfgWrite = StepTestStart + 10;
        private const int StepTestMotionWrite = StepTestCfgWrite + 10;
        private const int StepTestRun = StepTestMotionWrite + 10;
        private const int StepTestFinish = StepTestRun + 10;

        /// <summary>
        /// Hold sends the hold command, reads the remaining data, then returns to Standby with the
        /// graph unlocked. The step counter goes up after every Done pass, so the steps are
        /// consecutive numbers from 0.
        /// </summary>
        private bool NextOperationHold(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepInit)
                {
                    OperationCycleTime = CycleTimeZero;
                    ProcessWaitingIndicatorText = "Hold process started";
                    IsProcessWaitingIndicatorVisible = true;
                    // RunAutotuningHold always sends hold mode Mode1.
                    OperationCommand = OperationCommands.Hold;
                }
                else if (OperationStep == StepInit + 1)
                {
                    // RunResultGathering reports Done once the drive is in Hold with an empty
                    // buffer, which ends this step's repetition.
                    OperationCycleTime = CycleTimeGathering;
                    ProcessWaitingIndicatorText = "Organizing remaining data...";
                    OperationCommand = OperationCommands.ResultGathering;
                }
                else if (OperationStep == StepInit + 2)
                {
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Hold mode";
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == StepInit + 3)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    SetGraphLock(false);
                    OperationCommand = OperationCommands.Standby;
                    // The drive stays held while the loop is in Standby; the hold button then
                    // queues Resume, because AtStatus is Hold.
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
                // The step advances after each Done pass, so each branch above runs once in order.
                OperationStep++;
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                // A failed hold is escalated to the Stop sequence.
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;

                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningHoldFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningHoldFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// Initialization reads the drive parameters, both configuration tables and both motion
        /// tables, then replaces the precautions text. The first Standby pass after Start queues it
        /// through the Next slot when IsInitialized is false. On failure IsInitialized stays false
        /// and the precautions show the not-available text.
        /// </summary>
        private bool NextOperationInitialize(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == 0)
                {
                    IsInitialized = false;
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Initialization process started";
                    IsProcessWaitingIndicatorVisible = true;
                    // While IsInitialized is false, PrecautionsUserConfirmAction closes the screen
                    // instead of hiding the notice.
                    PrecautionsSubTitle = Properties.Resources.AT_TXT_Precautions_Initializing;
                    PrecautionsContents = string.Empty;
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == 1)
                {
                    ProcessWaitingIndicatorText = "Drive parameters reading...";
                    OperationCommand = OperationCommands.SlaveParameterRead;
                }
                else if (OperationStep == 2)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(1)...";
                    OperationCommand = OperationCommands.ConfigParameterRead;
                }
                else if (OperationStep == 3)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(2)...";
                    OperationCommand = OperationCommands.ConfigGainRead;
                }
                else if (OperationStep == 4)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(3)...";
                    OperationCommand = OperationCommands.MotionTuningRead;
                }
                else if (OperationStep == 5)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(4)...";
                    OperationCommand = OperationCommands.MotionTestRead;
                }
                else if (OperationStep == 6)
                {
                    ProcessWaitingIndicatorText = "Initialization process completed";
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == 7)
                {
                    IsInitialized = true;
                    PrecautionsSubTitle = Properties.Resources.AT_TXT_PrecautionsText_0;
                    PrecautionsContents = Properties.Resources.AT_TXT_PrecautionsText_1;
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == 8)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
                OperationStep++;
            }
            else if (runState == RunStates.Timeout)
            {
                IsInitialized = false;
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                PrecautionsSubTitle = Properties.Resources.AT_TXT_AutotuningNotAvailable;
                PrecautionsContents = Properties.Resources.AT_TXT_Precautions_InitializeError;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                IsInitialized = false;
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                PrecautionsSubTitle = Properties.Resources.AT_TXT_AutotuningNotAvailable;
                PrecautionsContents = Properties.Resources.AT_TXT_Precautions_InitializeError;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                IsInitialized = false;
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                PrecautionsSubTitle = Properties.Resources.AT_TXT_AutotuningNotAvailable;
                PrecautionsContents = Properties.Resources.AT_TXT_Precautions_InitializeError;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;

                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningInitializeFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningInitializeFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }


        private bool NextOperationResume(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == 0)
                {
                    OperationCycleTime = CycleTimeZero;
                    ProcessWaitingIndicatorText = "Resume process started";
                    IsProcessWaitingIndicatorVisible = true;
                    // The graph is locked again because the Hold sequence unlocked it when it
                    // finished.
                    SetGraphLock(true);
                    OperationCommand = OperationCommands.Resume;
                }
                else if (OperationStep == 1)
                {
                    ProcessWaitingIndicatorText = "Resumed";
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    // Gathering continues on the same graph, because Resume neither clears the
                    // graph nor calls ClearOperationFlag; position totals and the overflow state
                    // carry over.
                    SetOperationRequested(OperationSequences.Gathering);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
                OperationStep++;
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningResumeFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningResumeFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        private const int StepRollbackStart = 0;
        private const int StepRollbackUI = StepRollbackStart + 10;
        private const int StepRollbackRun = StepRollbackUI + 10;
        private const int StepRollbackCfgRead = StepRollbackRun + 10;
        private const int StepRollbackFinish = StepRollbackCfgRead + 10;

        /// <summary>
        /// Handles both Rollback and Reset, using the option stored by StartOperationRollback. The
        /// UI_Rollback step switches ConfigData out of manual mode before the drive command, and
        /// both configuration tables are read afterwards so the UI shows the values the drive now
        /// holds.
        /// </summary>
        private bool NextOperationRollback(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepRollbackStart)
                {
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Rollback process started";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationStep = StepRollbackUI;
                }
                else if (OperationStep == StepRollbackUI)
                {
                    OperationCommand = OperationCommands.UI_Rollback;
                    OperationStep = StepRollbackRun;
                }
                else if (OperationStep == StepRollbackRun)
                {
                    // RunOperationRollback sends the stored option, Rollback or Reset.
                    OperationCommand = OperationCommands.Rollback;
                    OperationStep = StepRollbackCfgRead;
                }
                else if (OperationStep == StepRollbackCfgRead)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(1)...";
                    OperationCommand = OperationCommands.ConfigParameterRead;
                    OperationStep++;
                }
                else if (OperationStep == StepRollbackCfgRead + 1)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning data reading(2)...";
                    OperationCommand = OperationCommands.ConfigGainRead;
                    OperationStep = StepRollbackFinish;
                }
                else if (OperationStep == StepRollbackFinish)
                {
                    ProcessWaitingIndicatorText = "Rollback process completed";
                    // RollbackComplete clears IsSaveRequired and the stored option, so a later
                    // rollback needs a new request.
                    OperationCommand = OperationCommands.RollbackComplete;
                    OperationStep++;
                }
                else if (OperationStep == StepRollbackFinish + 1)
                {
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Standby);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningRollbackFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningRollbackFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }


        private const int StepSaveStart = 0;
        private const int StepSaveCfgWrite = StepSaveStart + 10;
        private const int StepSaveAtDisable = StepSaveCfgWrite + 10;
        private const int StepSaveServoOff = StepSaveAtDisable + 10;
        private const int StepSaveSave = StepSaveServoOff + 10;
        private const int StepSaveServoOn = StepSaveSave + 10;
        private const int StepSaveAtEnable = StepSaveServoOn + 10;
        private const int StepSaveFinish = StepSaveAtEnable + 10;

        /// <summary>
        /// Saving writes both configuration tables, disables auto-tuning and the servo, waits
        /// ServoEnableWaitTime, sends the save command, then enables the servo and auto-tuning
        /// again. Timeout, Error and Fatal results request Activate, which rewrites the
        /// configuration and enables servo and auto-tuning again.
        /// </summary>
        private bool NextOperationSave(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;

            VeryfyDriveStatus(ref runState);

            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepSaveStart)
                {
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Save process started";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationCommand = OperationCommands.Standby;
                    OperationStep = StepSaveCfgWrite;
                }
                else if (OperationStep == StepSaveCfgWrite)
                {
                    ProcessWaitingIndicatorText = "Data writing(1)...";
                    // Overwrite sends the parameter table even if it is unchanged.
                    OperationCommand = OperationCommands.ConfigParameterOverwrite;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveCfgWrite + 1)
                {
                    ProcessWaitingIndicatorText = "Data writing(2)...";
                    OperationCommand = OperationCommands.ConfigGainWrite;
                    OperationStep = StepSaveAtDisable;
                }
                else if (OperationStep == StepSaveAtDisable)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning disabling...";
                    OperationCommand = OperationCommands.AutotuningDisableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveAtDisable + 1)
                {
                    OperationCommand = OperationCommands.AutotuningDisableResponse;
                    OperationStep = StepSaveServoOff;
                }
                else if (OperationStep == StepSaveServoOff)
                {
                    ProcessWaitingIndicatorText = "Servo disabling...";
                    IsServoEnableRequested = false;
                    OperationCommand = OperationCommands.ServoEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveServoOff + 1)
                {
                    OperationCommand = OperationCommands.ServoEnableResponse;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveServoOff + 2)
                {
                    // RunServoEnableResponse reset the timer, so the first WaitTime pass restarts
                    // it and a later pass finishes once 200 ms have passed.
                    OperationCommand = OperationCommands.WatiTime;
                    _waitTimeRequested = ServoEnableWaitTime;
                    OperationStep = StepSaveSave;
                }
                else if (OperationStep == StepSaveSave)
                {
                    ProcessWaitingIndicatorText = "Saving...";
                    // The save command goes out only after auto-tuning and the servo are off and
                    // the wait has passed.
                    OperationCommand = OperationCommands.Save;
                    OperationStep = StepSaveServoOn;
                }
                else if (OperationStep == StepSaveServoOn)
                {
                    ProcessWaitingIndicatorText = "Servo enabling...";
                    IsServoEnableRequested = true;
                    OperationCommand = OperationCommands.ServoEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveServoOn + 1)
                {
                    OperationCommand = OperationCommands.ServoEnableResponse;
                    OperationStep = StepSaveAtEnable;
                }
                else if (OperationStep == StepSaveAtEnable)
                {
                    ProcessWaitingIndicatorText = "Auto-tuning enabling...";
                    OperationCommand = OperationCommands.AutotuningEnableRequest;
                    OperationStep++;
                }
                else if (OperationStep == StepSaveAtEnable + 1)
                {
                    OperationCommand = OperationCommands.AutotuningEnableResponse;
                    OperationStep = StepSaveFinish;
                }
                else if (OperationStep == StepSaveFinish)
                {
                    OperationCycleTime = CycleTimeDefault;
                    ProcessWaitingIndicatorText = "Save process completed";
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                // Save failures hand over to Activate to bring the servo and auto-tuning back.
                SetOperationRequested(OperationSequences.Activate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Activate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Activate);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;

                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningSaveFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningSaveFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// Standby is the idle sequence. On the first pass after start, while runState still holds
        /// the loop's initial Idle, it queues Initialize if IsInitialized is false; after that each
        /// pass simply reruns the Standby command at the default cycle time. Failures only raise a
        /// toast and do not change the sequence.
        /// </summary>
        private bool NextOperationStandby(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle)
            {
                if (IsInitialized == false)
                {
                    // Initialize is queued in the loop's own Next slot, so it is applied before
                    // any user request made at the same time.
                    SetOperationNext(OperationSequences.Initialize);
                }
            }
            else if (runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;

                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningStandbyError, proceedMessage));
            }

            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// Stop sends the stop command, reads the remaining data, rereads the configuration,
        /// unlocks the graph, and returns to Standby, or to Deactivate if the servo has turned off
        /// in the meantime.
        /// </summary>
        private bool NextOperationStop(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepInit)
                {
                    // CycleTimeZero means the stop command goes out with almost no pause.
                    OperationCycleTime = CycleTimeZero;
                    ProcessWaitingIndicatorText = "Stop process started";
                    IsProcessWaitingIndicatorVisible = true;
                    OperationCommand = OperationCommands.Stop;
                }
                else if (OperationStep == StepInit + 1)
                {
                    ProcessWaitingIndicatorText = "Organizing remaining data...";
                    OperationCycleTime = CycleTimeGathering;
                    OperationCommand = OperationCommands.ResultGathering;
                }
                else if (OperationStep == StepInit + 2)
                {
                    ProcessWaitingIndicatorText = "Parameter reading(1)...";
                    OperationCycleTime = CycleTimeLow;
                    OperationCommand = OperationCommands.ConfigParameterRead;
                }
                else if (OperationStep == StepInit + 3)
                {
                    ProcessWaitingIndicatorText = "Parameter reading(2)...";
                    OperationCommand = OperationCommands.ConfigGainRead;
                }
                else if (OperationStep == StepInit + 4)
                {
                    ProcessWaitingIndicatorText = "Stop process completed";
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == StepInit + 5)
                {
                    IsStarted = false;
                    OperationCycleTime = CycleTimeDefault;
                    IsProcessWaitingIndicatorVisible = false;
                    SetGraphLock(false);
                    OperationCommand = OperationCommands.Standby;
                    // If the servo has turned off during the run, the sequence continues into
                    // Deactivate instead of staying activated.
                    if (IsServoEnabled == true)
                    {
                        SetOperationRequested(OperationSequences.Standby);
                    }
                    else
                    {
                        SetOperationRequested(OperationSequences.Deactivate);
                    }
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
                OperationStep++;
            }
            else if (runState == RunStates.Timeout)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                if (IsServoEnabled == true)
                {
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    SetOperationRequested(OperationSequences.Deactivate);
                }
                SetGraphLock(false);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                if (IsServoEnabled == true)
                {
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    SetOperationRequested(OperationSequences.Deactivate);
                }
                SetGraphLock(false);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                IsStarted = false;
                OperationCycleTime = CycleTimeDefault;
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCommand = OperationCommands.Standby;
                if (IsServoEnabled == true)
                {
                    SetOperationRequested(OperationSequences.Standby);
                }
                else
                {
                    SetOperationRequested(OperationSequences.Deactivate);
                }
                SetGraphLock(false);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningStopFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningStopFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// A test run writes only the gain table and the test motion table before starting, so
        /// InertiaRatio and VelWn are not written. Like Tuning, it hands over to Gathering.
        /// </summary>
        private bool NextOperationTestRun(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepTestStart)
                {
                    // IsStarted is set directly, so the test-run button becomes a stop button
                    // before the drive reports Busy.
                    IsStarted = true;
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Test run process starting";
                    IsProcessWaitingIndicatorVisible = true;
                    SetGraphLock(true);
                    ClearGraph();
                    OperationCommand = OperationCommands.Standby;
                    OperationStep = StepTestCfgWrite;
                }
                else if (OperationStep == StepTestCfgWrite)
                {
                    ProcessWaitingIndicatorText = "Data writing(1)...";
                    // ConfigGainWrite always writes, unlike the ConfigWrite step in Tuning, which
                    // skips an unchanged parameter table.
                    OperationCommand = OperationCommands.ConfigGainWrite;
                    OperationStep = StepTestMotionWrite;
                }
                else if (OperationStep == StepTestMotionWrite)
                {
                    ProcessWaitingIndicatorText = "Data writing(2)...";
                    OperationCommand = OperationCommands.MotionTestWrite;
                    OperationStep = StepTestRun;
                }
                else if (OperationStep == StepTestRun)
                {
                    ProcessWaitingIndicatorText = "Tuning starting(1)...";
                    // CycleTimeZero lets the start command follow the previous write step with
                    // almost no pause.
                    OperationCycleTime = CycleTimeZero;
                    OperationCommand = OperationCommands.TestRunStart;
                    OperationStep = StepTestFinish;
                }
                else if (OperationStep == StepTestFinish)
                {
                    OperationCycleTime = CycleTimeGathering;
                    ProcessWaitingIndicatorText = "Test run started";
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Gathering);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                // Error 로그 기록
                SetSequenceMessage(Properties.Resources.AT_TXT_TestRunStartFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_TestRunStartFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }

        /// <summary>
        /// Tuning writes the configuration (the gain table in manual mode, otherwise the parameter
        /// table if it changed) and the tuning motion table, starts tuning with the checked
        /// options, and hands over to Gathering. OperationStep goes up after every Done pass, so
        /// steps 0 to 4 run in order.
        /// </summary>
        private bool NextOperationTuning(ref RunStates runState)
        {
            bool result = true;
            string proceedMessage = string.Empty;
            VeryfyDriveStatus(ref runState);
            if (runState == RunStates.Idle || runState == RunStates.Busy)
            { }
            else if (runState == RunStates.Done)
            {
                if (OperationStep == StepInit)
                {
                    IsStarted = true;
                    OperationCycleTime = CycleTimeLow;
                    ProcessWaitingIndicatorText = "Tuning process started";
                    IsProcessWaitingIndicatorVisible = true;
                    SetGraphLock(true);
                    ClearGraph();
                    OperationCommand = OperationCommands.Standby;
                }
                else if (OperationStep == StepInit + 1)
                {
                    ProcessWaitingIndicatorText = "Data writing(1)...";
                    // ConfigWrite chooses the gain or the parameter table from
                    // ConfigData.IsManual.
                    OperationCommand = OperationCommands.ConfigWrite;
                }
                else if (OperationStep == StepInit + 2)
                {
                    ProcessWaitingIndicatorText = "Data writing(2)...";
                    OperationCommand = OperationCommands.MotionTuningWrite;
                }
                else if (OperationStep == StepInit + 3)
                {
                    ProcessWaitingIndicatorText = "Tuning starting(1)...";
                    OperationCycleTime = CycleTimeZero;
                    // RunAutotuningStart reads the checkboxes when this command runs, not when the
                    // user pressed start.
                    OperationCommand = OperationCommands.TuningStart;
                }
                else if (OperationStep == StepInit + 4)
                {
                    OperationCycleTime = CycleTimeGathering;
                    ProcessWaitingIndicatorText = "Tuning started";
                    IsProcessWaitingIndicatorVisible = false;
                    OperationCommand = OperationCommands.Standby;
                    SetOperationRequested(OperationSequences.Gathering);
                }
                else
                {
                    result = false;
                    OperationCycleTime = CycleTimeDefault;
                    OperationCommand = OperationCommands.Standby;
                    proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_WrongStep, OperationStep);
                    ProcessWaitingIndicatorText = proceedMessage;
                }
                OperationStep++;
            }
            else if (runState == RunStates.Timeout)
            {
                proceedMessage = Properties.Resources.AT_TXT_Timeout;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Error)
            {
                proceedMessage = Properties.Resources.AT_TXT_Error;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else if (runState == RunStates.Fatal)
            {
                proceedMessage = Properties.Resources.AT_TXT_Fatal;
                ProcessWaitingIndicatorText = proceedMessage;
                OperationCycleTime = CycleTimeDefault;
                OperationCommand = OperationCommands.Standby;
                SetOperationRequested(OperationSequences.Stop);
                IsProcessWaitingIndicatorVisible = false;
            }
            else
            {
                result = false;
                proceedMessage = string.Format("{0}({1})", Properties.Resources.AT_TXT_Exception, runState);
            }

            if (proceedMessage != string.Empty)
            {
                SetSequenceMessage(Properties.Resources.AT_TXT_AutotuningStartFailed, CmdReturnCode);
                ShowNotification2(string.Format("{0}\n{1}", Properties.Resources.AT_TXT_AutotuningStartFailed, proceedMessage));

            }

            runState = RunStates.Idle;
            return result;
        }
        #endregion RunOperation()

        #region OperationCommands
        /// <summary>
        /// On success the request overloads restart the shared timer, so the response step measures
        /// its timeout from the moment the drive accepted the command.
        /// </summary>
        private bool RunAutotuningEnableRequest(ref RunStates runState)
        {
            return RunAutotuningEnableRequest(ref runState, true);
        }
        private bool RunAutotuningEnableRequest(ref RunStates runState, bool enable)
        {
            bool response = false;
            if (RequestControlEnable(enable))
            {
                response = true;
                runState = RunStates.Done;
                _operationTimer.Restart();
                StepMessage = enable ? "Auto-tuning enable requested" : "Autotuning disable requested";
            }
            else
            {
                response = false;
                runState = RunStates.Error;
                // On failure the timer is reset, so a later wait does not see a stale elapsed
                // time.
                _operationTimer.Reset();
                StepMessage = enable ? "Auto-tuning enable request failed" : "Autotuning disable request failed";
            }
            return response;
        }
        private bool RunAutotuningEnableResponse(ref RunStates runState, long timeoutMilliseconds)
        {
            return RunAutotuningEnableResponse(ref runState, true, timeoutMilliseconds);
        }
        private bool RunAutotuningEnableResponse(ref RunStates runState, bool enable, long timeoutMilliseconds)
        {
            bool response = false;
            // The wait ends when IsAutotuningReady matches the request, and the timer started by
            // the request decides between Busy and Timeout. For example, with a 1000 ms limit a
            // timer at 400 ms gives Busy and at 1000 ms gives Timeout. A limit of zero or less
            // turns a mismatch straight into Error.
            if (IsAutotuningReady == enable)
            {
                response = true;
                runState = RunStates.Done;
                _operationTimer.Reset();
                StepMessage = enable ? "Auto-tunig enabled" : "Auto-tunig disabled";
            }
            else
            {
                if (0 < timeoutMilliseconds)
                {
                    if (_operationTimer.ElapsedMilliseconds < timeoutMilliseconds)
                    {
                        response = true;
                        runState = RunStates.Busy;
                    }
                    else
                    {
                        response = true;
                        runState = RunStates.Timeout;
                        _operationTimer.Reset();
                        StepMessage = enable ? "Auto-tuning enable timeout" : "Auto-tuning disable timeout";
                    }
                }
                else
                {
                    response = true;
                    runState = RunStates.Error;
                    _operationTimer.Reset();
                    StepMessage = enable ? "Auto-tunig enable failed" : "Auto-tunig disable failed";
                }
            }
            return response;
        }
        private bool RunAutotuningDisableRequest(ref RunStates runState)
        {
            return RunAutotuningEnableRequest(ref runState, false);
        }
        private bool RunAutotuningDisableResponse(ref RunStates runState, long timeoutMilliseconds)
        {
            return RunAutotuningEnableResponse(ref runState, false, timeoutMilliseconds);
        }

        /// <summary>
        /// A successful hold request reports Done, which lets the Hold sequence move on to reading
        /// the remaining data.
        /// </summary>
        private bool RunAutotuningHold(ref RunStates runState)
        {
            bool response = false;

            if (SetControlHold(AtCommandControl.HoldModes.Mode1))
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Tuning hold requested" : "Tuning hold request failed";

            // Delay A 시작
            StartMeasuringExecutionTime();
            return response;
        }

        /// <summary>
        /// Maps the gathered drive state to a run state. Idle with an empty buffer ends a run and
        /// marks results unsaved if a tuning option is checked, Hold with an empty buffer ends a
        /// hold, Error or lost readiness fails, and anything else keeps gathering.
        /// </summary>
        private bool RunResultGathering(ref RunStates runState)
        {
            bool response = false;

            if (GetAutotuningResult(false))
            {
                response = true;
                // 완료처리
                if (AtStatus == AtOperations.Idle && (AtCommandBuffer.BufferState.Empty == BufferState))
                {
                    runState = RunStates.Done;
                    if ((IsInertiaEstimationChecked == true) || (IsGainTuningChecked == true))
                    {
                        // IsSaveRequired makes SetSequenceClose ask before closing without saving.
                        IsSaveRequired = true;
                    }
                }
                else if (AtStatus == AtOperations.Hold && (AtCommandBuffer.BufferState.Empty == BufferState))
                {
                    // Hold with an empty buffer also counts as finished; the Hold sequence needs
                    // this to leave its drain step.
                    runState = RunStates.Done;
                }
                else if (AtStatus == AtOperations.Error || IsAutotuningReady == false)
                {
                    runState = RunStates.Error;
                }
                else
                {
                    runState = RunStates.Busy;
                    // The overflow warning appears at most once per run, because
                    // IsBufferOverflowed stays true until ClearOperationFlag at the next start.
                    if (BufferState == AtCommandBuffer.BufferState.Overflow && IsBufferOverflowed == false)
                    {
                        PopupMessageBox("그래프 데이터 수집 중 오류가 발생했습니다. 그래프 데이터 확인을 원하시면 Sampling Period 간격을 키우고 다시 시도하시기 바랍니다. (오토튜닝 동작은 정상적으로 완료됩니다.)", Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        IsBufferOverflowed = true;
                    }
                }
            }
            else
            {
                response = false;
                runState = RunStates.Error;
                StepMessage = "Result data gathering failed.";
            }

            // Delay B 종료. 프로세스 멈춤 발생 시 프로파일링
            CountMeasuringExecutionTime(!response || (runState == RunStates.Done));

            return response;
        }

        private bool RunAutotuningResume(ref RunStates runState)
        {
            bool response = false;

            if (SetControlResume())
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Tuning resume requested" : "Tuning resume request failed";

            // Delay A 시작
            StartMeasuringExecutionTime();

            return response;
        }

        /// <summary>
        /// ClearOperationFlag runs first, so the new run starts with fresh totals and overflow
        /// state. The checkboxes select one control type: both checked sends TuningStart, only
        /// inertia estimation sends TuningJS, only gain tuning sends TuningAS.
        /// </summary>
        private bool RunAutotuningStart(ref RunStates runState)
        {
            bool response = false;

            ClearOperationFlag();
            AtCommandControl.ControlTypes controlType = AtCommandControl.ControlTypes.Stop;

            if (IsInertiaEstimationChecked && IsGainTuningChecked)
            {
                controlType = AtCommandControl.ControlTypes.TuningStart;
            }
            else if (IsInertiaEstimationChecked)
            {
                controlType = AtCommandControl.ControlTypes.TuningJS;
            }
            else if (IsGainTuningChecked)
            {
                controlType = AtCommandControl.ControlTypes.TuningAS;
            }
            else
            {
                // SetControlTuning does not queue Tuning when neither option is checked, so this
                // throw is reached if both are cleared after the request was queued; the loop does
                // not catch it.
                throw new ArgumentException();
            }

            // SetControl sends the command and requires the drive to echo the requested flags.
            if (SetControl(controlType))
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StartMeasuringExecutionTime();

            StepMessage = response ? "Tuning is running" : "Tuning failed to start.";

            return response;
        }

        /// <summary>
        /// Success means the drive echoed JS, AS and TS all cleared, as RequestControlStop checks.
        /// </summary>
        private bool RunAutotuningStop(ref RunStates runState)
        {
            bool response = false;

            if (SetControl(AtCommandControl.ControlTypes.Stop))
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Tuning stop requested" : "Tuning stop request failed";
            return response;
        }

        /// <summary>
        /// Test runs always send TuningTS, whatever the checkboxes say.
        /// </summary>
        private bool RunTestRunStart(ref RunStates runState)
        {
            bool response = false;

            ClearOperationFlag();

            if (SetControl(AtCommandControl.ControlTypes.TuningTS))
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StartMeasuringExecutionTime();

            StepMessage = response ? "Test run is running" : "Test run failed to start.";

            return response;
        }

        private bool RunServoEnableRequest(ref RunStates runState, bool enable)
        {
            bool response = true;

            // If the servo is already in the requested state, no event is raised and the step
            // still counts as Done, so the response step then succeeds at once.
            if (IsServoEnabled != enable)
            {
                response = RequestServoEnable(enable);
                StepMessage = response ? (enable ? "Servo enable requested" : "Servo disable requested")
                                       : (enable ? "Servo enable request failed" : "Servo disable request failed");
            }
            else
            {
                StepMessage = enable ? "Servo is already enabled." : "The servo is already disabled.";
            }

            if (response)
            {
                runState = RunStates.Done;
                // The timer restarts on every successful request, including the already-in-state
                // case, so RunServoEnableResponse measures its timeout from here.
                _operationTimer.Restart();
            }
            else
            {
                runState = RunStates.Error;
                _operationTimer.Reset();
            }

            return response;
        }

        private bool RunServoEnableResponse(ref RunStates runState, bool enable, long timeoutMilliseconds)
        {
            bool response = true;

            if (IsServoEnabled == enable)
            {
                runState = RunStates.Done;
                _operationTimer.Reset();
                StepMessage = enable ? "Servo enabled" : "Servo disabled";
            }
            else
            {
                if (0 < timeoutMilliseconds)
                {
                    // Unlike the auto-tuning response, this one starts a stopped timer itself, so
                    // its timeout still runs if the timer had been reset.
                    if (_operationTimer.IsRunning == false)
                    {
                        _operationTimer.Restart();
                    }
                    if (_operationTimer.ElapsedMilliseconds < timeoutMilliseconds)
                    {
                        runState = RunStates.Busy;
                    }
                    else
                    {
                        runState = RunStates.Timeout;
                        _operationTimer.Reset();
                        StepMessage = enable ? "Servo enable timeout" : "Servo disable timeout";
                    }
                }
                else
                {
                    runState = RunStates.Error;
                    _operationTimer.Reset();
                    StepMessage = enable ? "Servo enable failed" : "Servo disable failed";
                }
            }

            return response;
        }


        private bool RunConfigParameterRead(ref RunStates runState)
        {
            bool response = false;

            byte inertiaRatio, velWn;
            if (ReadConfigParameter(out inertiaRatio, out velWn))
            {
                response = true;
                runState = RunStates.Done;
                // Reads pass true as the second argument and writes pass false;
                // RunConfigParameterWrite checks IsChanged on these items to decide whether to
                // write.
                ConfigData.SetInertiaRatioValue(inertiaRatio, true);
                ConfigData.SetVelWnValue(velWn, true);
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Config parameter read" : "Config patameter read failed";
            return response;
        }
        private bool RunConfigGainRead(ref RunStates runState)
        {
            bool response = false;

            ushort posKp;
            uint velKp, velKi;
            if (ReadConfigGain(out posKp, out velKp, out velKi))
            {
                response = true;
                runState = RunStates.Done;
                ConfigData.SetPosKpValue(posKp, true);
                ConfigData.SetVelKpValue(velKp, true);
                ConfigData.SetVelKiValue(velKi, true);
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Config gain read" : "Config gain read failed";
            return response;
        }

        /// <summary>
        /// if config is manual, writes velKps. else writes config parameter.
        /// </summary>
        /// <param name="runState"></param>
        /// <returns></returns>
        private bool RunConfigWrite(ref RunStates runState)
        {

            bool result;
            // Manual mode writes the gain table; otherwise only the parameter table is written,
            // and only if InertiaRatio or VelWn changed.
            if (ConfigData.IsManual == true)
            {
                result = RunConfigGainWrite(ref runState);
            }
            else
            {

                result = RunConfigParameterWrite(ref runState, false);
            }
            return result;

        }
        /// <summary>
        /// 오토튜닝 결과를 돌려 받으면 결과가 변경 된 경우에만 쓰기를 진행한다. 쓰기는 Ram->Drive 명령이므로 최대 3개까지 제어로 파라메터가 저장된다.
        /// </summary>
        private bool RunConfigParameterWrite(ref RunStates runState, bool overwrite = false)
        {
            bool response = true;

            // Writes only when forced or when either value changed, so a tuning run skips an
            // unchanged parameter table. Activate and Save force the write.
            if (overwrite || ConfigData.InertiaRatio.IsChanged || ConfigData.VelWn.IsChanged)
            {
                // Display values are sent, and after success the drive's echo is stored back with
                // false as the second argument.
                byte inertiaRatio = (byte)ConfigData.InertiaRatio.Display;
                byte VelWn = ConfigData.VelWn.Display;
                response = WriteConfigParameter(ref inertiaRatio, ref VelWn);

                if (response)
                {
                    runState = RunStates.Done;
                    ConfigData.SetInertiaRatioValue(inertiaRatio, false);
                    ConfigData.SetVelWnValue(VelWn, false);
                    StepMessage = "Config parameter: write success";
                }
                else
                {
                    runState = RunStates.Error;
                    StepMessage = "Config parameter: write failed";
                }
            }
            else
            {
                runState = RunStates.Done;
                StepMessage = "Config parameter: No changes";
            }

            return response;
        }

        private bool RunConfigGainWrite(ref RunStates runState)
        {
            bool response = false;

            // The gains are always written, changed or not, and the drive's echo replaces
            // ConfigData's values.
            ushort posKp = (ushort)ConfigData.PosKp.Display;
            uint velKp = (uint)ConfigData.VelKp.Display;
            uint velKi = (uint)ConfigData.VelKi.Display;

            if (WriteConfigGain(ref posKp, ref velKp, ref velKi))
            {
                response = true;
                runState = RunStates.Done;
                ConfigData.SetPosKpValue(posKp, false);
                ConfigData.SetVelKpValue(velKp, false);
                ConfigData.SetVelKiValue(velKi, false);
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Config gain wrote" : "Config gain write failed";
            return response;
        }

        private bool RunMotionDataRead(ref RunStates runState, bool isTestMotion)
        {
            bool response = false;

            byte dtSamp;
            sbyte incPos;
            ushort speed;
            ushort accel;
            if (ReadMotionData(isTestMotion, out dtSamp, out incPos, out speed, out accel))
            {
                response = true;
                runState = RunStates.Done;

                // UsrCvtVal 값만 갱신하지말고 Min~Max 범위 내에 들어가도록 조작
                if (isTestMotion)
                {
                    // Both branches set the sampling period from the reply, so whichever table is
                    // read last decides the period shown; in Initialize and Activate that is the
                    // test table.
                    SetDataSamplingPeriodRawValue(dtSamp, true);
                    TestMotionData.PosMotionItem.RawVal = incPos;
                    TestMotionData.VelMotionItem.SpdRawVal = speed;
                    TestMotionData.VelMotionItem.AccRawVal = accel;
                    StepMessage = "Test";
                }
                else
                {
                    SetDataSamplingPeriodRawValue(dtSamp, true);
                    TuningMotionData.PosMotionItem.RawVal = incPos;
                    TuningMotionData.VelMotionItem.SpdRawVal = speed;
                    TuningMotionData.VelMotionItem.AccRawVal = accel;
                    StepMessage = "Tuning";
                }
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            // Completes the prefix set above, giving for example "Tuning motion data read".
            StepMessage += response ? " motion data read" : " motion data read failed";
            return response;
        }

        private bool RunMotionDataWrite(ref RunStates runState, bool isTestMotion)
        {
            bool response = false;

            // The write helpers set their own StepMessage, which is replaced here by the prefix
            // and the suffix.
            if (isTestMotion)
            {
                response = RunMotionTestWrite(ref runState);
                StepMessage = "Test";
            }
            else
            {
                response = RunMotionTuningWrite(ref runState);
                StepMessage = "Tuning";
            }

            StepMessage += response ? " motion data wrote" : " motion data write failed";
            return response;
        }
        private bool RunMotionTuningWrite(ref RunStates runState)
        {
            bool response = false;

            // UsrVal 값만 갱신하지말고 Min~Max 범위 내에 들어가도록 조작
            byte dataSamplingPeriod = (byte)(DataSamplingPeriod.Display);
            sbyte incPos = (sbyte)(TuningMotionData.PosMotionItem.UsrCvt);
            ushort speed = (ushort)(TuningMotionData.VelMotionItem.SpdUsrCvt);
            ushort accel = (ushort)(TuningMotionData.VelMotionItem.AccUsrCvt);
            if (WriteMotionData(false, ref dataSamplingPeriod, ref incPos, ref speed, ref accel))
            {
                response = true;
                runState = RunStates.Done;
                DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)dataSamplingPeriod; // 변경의 여지가 있음.
                TuningMotionData.PosMotionItem.RawVal = incPos;
                TuningMotionData.VelMotionItem.SpdRawVal = speed;
                TuningMotionData.VelMotionItem.AccRawVal = accel;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Tuning motion data wrote" : "Tuning motion data write failed";
            return response;
        }

        private bool RunMotionTestWrite(ref RunStates runState)
        {
            bool response = false;

            // UsrVal 값만 갱신하지말고 Min~Max 범위 내에 들어가도록 조작
            byte dataSamplingPeriod = (byte)(DataSamplingPeriod.Display);
            sbyte incPos = (sbyte)(TestMotionData.PosMotionItem.UsrCvt);
            ushort speed = (ushort)(TestMotionData.VelMotionItem.SpdUsrCvt);
            ushort accel = (ushort)(TestMotionData.VelMotionItem.AccUsrCvt);
            // Same as the tuning write, but for the test table with IsTestMotion true.
            if (WriteMotionData(true, ref dataSamplingPeriod, ref incPos, ref speed, ref accel))
            {
                response = true;
                runState = RunStates.Done;
                DataSamplingPeriod.RawValue = (DataSamplingPeriodTypes)dataSamplingPeriod; // 변경의 여지가 있음.
                TestMotionData.PosMotionItem.RawVal = incPos;
                TestMotionData.VelMotionItem.SpdRawVal = speed;
                TestMotionData.VelMotionItem.AccRawVal = accel;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Tuning motion data wrote" : "Tuning motion data write failed";
            return response;
        }

        private AtCommandRollback.Options _rollbackOptionRequested = AtCommandRollback.Options.Undefined;

        /// <summary>
        /// Undefined is stored but queues nothing.
        /// </summary>
        private void StartOperationRollback(AtCommandRollback.Options rollbackOption)
        {
            _rollbackOptionRequested = rollbackOption;
            if (rollbackOption != AtCommandRollback.Options.Undefined)
            {
                SetOperationRequested(OperationSequences.Rollback);
            }
        }

        private bool RunOperationRollback(ref RunStates runState)
        {
            bool response = false;

            // The option stored by StartOperationRollback is sent unchanged.
            if (SetRollback(_rollbackOptionRequested))
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }
            
            StepMessage = response ? _rollbackOptionRequested.ToString() + " requested": _rollbackOptionRequested.ToString() + " request failed";
            return response;
        }

        private bool RunOperationRollbackComplete(ref RunStates runState)
        {
            bool response = true;
            runState = RunStates.Done;

            StepMessage = response ? _rollbackOptionRequested.ToString() + " completed" : _rollbackOptionRequested.ToString() + " failed";

            // Rollback and Reset both clear IsSaveRequired, and the stored option is cleared below
            // for the next request.
            if (AtCommandRollback.Options.Rollback == _rollbackOptionRequested)
            {
                IsSaveRequired = false;
            }
            else if (AtCommandRollback.Options.Reset == _rollbackOptionRequested)
            {
                IsSaveRequired = false;
            }

            _rollbackOptionRequested = AtCommandRollback.Options.Undefined;

            return response;
        }

        private bool RunOperationSave(ref RunStates runState)
        {
            bool response = false;

            if (SetSave())
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }

            StepMessage = response ? "Saved" : "Save failed";
            return response;
        }

        /// <summary>
        /// The first pass only starts the timer and reports Busy. Later passes report Done once
        /// _waitTimeRequested milliseconds have passed, 200 in the Save sequence, and reset the
        /// timer for its next user.
        /// </summary>
        private bool RunOperationWaitTime(ref RunStates runState)
        {
            bool response = true;


            if (_operationTimer.IsRunning)
            {
                if (_operationTimer.ElapsedMilliseconds >= _waitTimeRequested)
                {
                    runState = RunStates.Done;
                    _operationTimer.Reset();
                }
                else
                {
                    runState = RunStates.Busy;
                }
            }
            else
            {
                runState = RunStates.Busy;
                _operationTimer.Restart();
            }

            return response;
        }

        private long _waitTimeRequested = 0;

        private bool RunSlaveParameterRead(ref RunStates runState)
        {
            bool response = false;

            // Fails if either drive parameter read failed; ReadSlaveParameter has already put the
            // reason in StepMessage.
            if (ReadSlaveParameter())
            {
                response = true;
                runState = RunStates.Done;
            }
            else
            {
                response = false;
                runState = RunStates.Error;
            }
            return response;
        }

        private bool RunOperationUIRollabel(ref RunStates runState)
        {
            // Clearing manual mode makes RunConfigWrite write the parameter table on the next
            // tuning instead of the gains.
            ConfigData.IsManual = false;
            runState = RunStates.Done;
            return true;
        }
        #endregion OperationCommands

        #region Operation State Control
        private bool SetOperation()
        {
            bool response = false;

            // The loop's Next slot is checked first. A user request pending at the same time stays
            // in its slot and is applied on the following pass, replacing the sequence just taken.
            if (SetOperationWithNext())
            {
                response = true;
            }
            else if (SetOperationWithUser())
            {
                response = true;
            }

            return response;
        }
        private void SetOperation(OperationSequences sequence, OperationCommands command = OperationCommands.Standby)
        {
            // An Undefined sequence leaves the sequence and its step count as they are, so only
            // the command changes.
            if (sequence != OperationSequences.Undefined)
            {
                this.OperationSequence = sequence;
                this.OperationStep = 0;
                // Clearing the log marker lets the first failure of the new sequence be logged
                // even if its text matches the previous one.
                _stepMessageBk = string.Empty;
            }
            if (command != OperationCommands.Undefined)
            {
                this.OperationCommand = command;
            }
        }
        /// <summary>
        /// OperationCommand 내부 실행용. Thread간 영향을 피하기 위해 OperationCommandNext값을 읽어서 OperationCommand에 넣고 기존 값을 지운다. 값을 옮기는 중간에는 OperationCommandNext 값의 변경을 잠근다.
        /// </summary>
        private bool SetOperationWithNext()
        {
            bool response = false;

            // The pair is read and cleared under one lock, so a writer cannot slip a new value in
            // between.
            lock (_operationNextLock)
            {
                if (OperationSequenceNext != OperationSequences.Undefined || OperationCommandNext != OperationCommands.Undefined)
                {
                    SetOperation(OperationSequenceNext, OperationCommandNext);
                    OperationSequenceNext = OperationSequences.Undefined;
                    OperationCommandNext = OperationCommands.Undefined;
                    response = true;
                }
            }

            return response;
        }
        /// <summary>
        /// OperationCommand 사용자 요청용. Thread간 영향을 피하기 위해 OperationCommandRequested값을 읽어서 OperationCommand에 넣고 기존 값을 지운다. 값을 옮기는 중간에는 OperationCommandRequested 값의 변경을 잠근다.
        /// </summary>
        private bool SetOperationWithUser()
        {
            bool response = false;

            lock (_operationUserLock)
            {
                if (OperationSequenceRequested != OperationSequences.Undefined || OperationCommandRequested != OperationCommands.Undefined)
                {
                    SetOperation(OperationSequenceRequested, OperationCommandRequested);
                    OperationSequenceRequested = OperationSequences.Undefined;
                    OperationCommandRequested = OperationCommands.Undefined;
                    response = true;
                }
            }

            return response;
        }
        private void SetOperationNext(OperationSequences sequence, OperationCommands command = OperationCommands.Standby)
        {
            lock (_operationNextLock)
            {
                // Sequence and command are written together under the lock, so the reader never
                // sees half of a request.
                OperationSequenceNext = sequence;
                OperationCommandNext = command;
            }
        }
        /// <summary>
        /// UI에서 OperationCommand를 요청하는 함수
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="command"></param>
        private void SetOperationRequested(OperationSequences sequence, OperationCommands command = OperationCommands.Standby)
        {
            lock (_operationUserLock)
            {
                // A later request overwrites an earlier one that is still pending; only the last
                // one is applied.
                OperationSequenceRequested = sequence;
                OperationCommandRequested = command;
            }
        }
        #endregion Operation State Control

        #region RunState Control
        /// <summary>
        /// Only raises severity, using the declaration order of RunStates. For example, Busy
        /// becomes Error, but Fatal is never lowered to Error.
        /// </summary>
        private void SetRunState(ref RunStates runState, RunStates newState)
        {
            if (runState < newState)
            {
                runState = newState;
            }
        }

        private bool VeryfyDriveStatus(ref RunStates runState)
        {
            bool result = true;

            // A change to disconnected ends everything: the state becomes Fatal, Stop clears
            // IsRunning, and CloseEvent is raised here as well as again when the loop exits after
            // this pass.
            if (VerifyDriveConnection() == false)
            {
                result = false;
                SetRunState(ref runState, RunStates.Fatal);
                Stop();
                RequestClose();
            }
            else
            {
                // Both checks run, and either one failing raises the state to Error.
                if (VerifyDriveAlarm() == false)
                {
                    result = false;
                    SetRunState(ref runState, RunStates.Error);
                }
                if (VerifyDriveEnable() == false)
                {
                    result = false;
                    SetRunState(ref runState, RunStates.Error);
                }
            }

            return result;
        }

        private bool VerifyDriveConnection()
        {
            bool result = true;

            // Each change flag is consumed by the first check that sees it, so a change is
            // reported on one pass only.
            if (IsConnectChanged == true)
            {
                IsConnectChanged = false;
                result = IsConnected;
            }
            return result;
        }

        private bool VerifyDriveEnable()
        {
            bool result = true;

            if (IsServoEnableChanged == true)
            {
                IsServoEnableChanged = false;
                // A servo change counts as a failure only while activated, and only if the new
                // state differs from the requested one; an expected change passes.
                if (IsActivated == true && IsServoEnabled != IsServoEnableRequested)
                {
                    result = false;
                }
            }
            return result;
        }

        private bool VerifyDriveAlarm()
        {
            bool result = true;

            if (IsAlarmChanged == true)
            {
                IsAlarmChanged = false;
                // A new non-zero alarm while activated fails; a change to zero passes.
                if (IsActivated == true && IsAlarm == true)
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion RunState Control

        #region Graph
        private ICommand _graphTypeSelectCommand;
        public ICommand GraphTypeSelectCommand
        {
            get
            {
                if (_graphTypeSelectCommand == null) _graphTypeSelectCommand = new RelayCommand(SelectGraphTypeAction, param => this.canExecute);
                return _graphTypeSelectCommand;
            }
        }


        private void SetGraphLock(bool enable)
        {
            // Graph calls run synchronously on the UI thread. Dispatcher must be set before the
            // loop starts, and the operation thread waits until the UI thread has run the action.
            Dispatcher.Invoke(new Action(() =>
            {
                GraphViewModel.SetGraphLock(enable);
            }));
        }

        private void SelectGraphTypeAction(object parameter)
        {
            // Runs on the UI thread, so the indicator is raised and lowered within one synchronous
            // call.
            IsProcessWaitingIndicatorVisible = true;
            GraphTypes type = (GraphTypes)parameter;
            SetGraphType(type);
            IsProcessWaitingIndicatorVisible = false;
        }

        private void ClearGraph()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                GraphViewModel.Clear();
            }));
        }
        private void SetGraphType(GraphTypes eType)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                GraphViewModel.SetGraphType(eType);
            }));
        }
        private void SetGraphTestRange()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                GraphViewModel.SetGraphTestRange();
            }));
        }

        #endregion Graph

        #region Start / Stop

        public void Start()
        {
            GetSlaveStatus(); // IsConnected와 IsServoEnable를 결과에 맞게 갱신
            IsServoEnableRequested = IsServoEnabled; // StepInit에서 초기 서보 Enable 상태와 현재 서보 상태를 비교하기 위함.
            // The loop thread starts in the Standby sequence, whose first pass queues Initialize
            // while IsInitialized is false.
            StartOperationProcess(OperationSequences.Standby);
            GraphViewModel.Start(true);
        }

        /// <summary>
        /// The loop checks IsRunning only at the top of each pass, so the current pass finishes
        /// before RunOperationProcess raises CloseEvent.
        /// </summary>
        public void Stop()
        {
            GraphViewModel.Stop();
            IsRunning = false;
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null) _closeCommand = new RelayCommand(CloseAction, param => this.canExecute);
                return _closeCommand;
            }
        }

        /// <summary>
        /// UI상 X버튼 or PopupMessageBox 동작과 ModuleProcess.Stop() 함수를 구분하기 위함.
        /// </summary>
        private void CloseAction(object parameter)
        {
            // Only raises CloseEvent; it does not touch IsRunning or the current sequence.
            RequestClose();
        }

        #endregion Start / Stop

        #region Close

        /// <summary>
        /// 종료를 위한 멈춤 시퀀스 진입 허용 시 true
        /// </summary>
        /// <param name="forceClose"></param>
        /// <returns></returns>
        private bool SetSequenceClose(bool forceClose = false)
        {
            bool response = false;
            // Stored before any prompt below, so ShowMessageBox already knows whether to stay
            // silent.
            _forceClose = forceClose;
            if (IsRunning == true)
            {
                // A second close request during closing only shows a notice and returns false.
                if (OperationSequence == OperationSequences.Close)
                {
                    ShowMessageBox(Properties.Resources.AT_TXT_Closing, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
                else if (forceClose)
                {
                    response = true;
                }
                else if (OperationSequences.Standby == OperationSequence)
                {
                    // In Standby the user is asked only when tuning results are unsaved, with No
                    // as the default answer.
                    if (IsSaveRequired)
                    {
                        if (MessageBoxResult.Yes == ShowMessageBox(Properties.Resources.AT_TXT_CloseWithoutSaving, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                        {
                            response = true;
                        }
                    }
                    else
                    {
                        response = true;
                    }
                }
                else
                {
                    // Outside Standby a sequence is in progress, so the user confirms interrupting
                    // it.
                    if (MessageBoxResult.Yes == ShowMessageBox(Properties.Resources.AT_TXT_CloseConfirm, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        response = true;
                    }
                }
            }
            if (response)
            {
                // The Close sequence is queued through the user slot, and the loop starts it on
                // its next pass.
                SetOperationRequested(OperationSequences.Close, OperationCommands.Standby);
            }
            return response;
        }

        public bool CanClose(System.Windows.Forms.CloseReason closeReason)
        {
            bool response = true;

            // While the loop runs, closing is always refused here. The Close sequence later ends
            // the loop, after which IsRunning is false and this returns true.
            if (IsRunning == true)
            {
                response = false;
                // When the MDI parent is closing, this only warns and starts no Close sequence.
                // User closing may prompt, and any other reason forces the Close sequence without
                // prompts.
                if (System.Windows.Forms.CloseReason.MdiFormClosing == closeReason)
                {
                    // IsRunning 상태가 취소되도록 하려면 OperationSequence는 Close로. Main UI가 앞에 있는 상태에서 OperationSequece를 Close로 받으면 PopupMessageBox() 무한 호출됨.
                    MessageBox.Show(Properties.Resources.String_CloseAutotuningFirst, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (System.Windows.Forms.CloseReason.UserClosing == closeReason)
                {
                    SetSequenceClose();
                }
                else
                {
                    SetSequenceClose(true);
                }
            }

            return response;
        }

        private void RequestClose()
        {
            CloseEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Drop-down control의 OffsetY연동 방법의 어려움으로 Position 재조정 요청
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void RequestWindowSizeChange(int width, int height)
        {
            FormSizeEvent?.Invoke(this, new SizeEventArgs { Width = width, Height = height, IsRequest = true });
        }

        #endregion Close

        #region Text
        public void SetCultureInfo(string culture)
        {
            // Affects resource strings read after this call; texts already stored, such as the
            // precautions fields, keep their old language.
            Properties.Resources.Culture = new CultureInfo(culture);
        }
        #endregion Text

        #region Diagnostics
        /// <summary>
        /// 디버그 로그 출력 활성화 여부. 명령어 실행 시 출력된다. 성능 영향으로 라이브러리 로그를 제한하기 위함
        /// </summary>
        private const bool DebugLogEnabled = false;

        private System.Windows.Visibility _dbgDataVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility DbgDataVisibility
        {
            get => _dbgDataVisibility;
            set => SetProperty(ref _dbgDataVisibility, value);
        }

        public virtual void RaisePropertyChanged(string propertyName)
        {
        }


        public const int LogLevelTrace = 0;
        public const int LogLevelDebug = 1;
        public const int LogLevelInfo = 2;
        public const int LogLevelWarn = 3;
        public const int LogLevelError = 4;
        public const int LogLevelFatal = 5;
        public const int LogLevelOff = 6;
        private void AddLogMessage(string message)
        {
        }
        private void AddLogMessage(string message, int level)
        {
        }
        #endregion Diagnostics

        #region Timing
        private long _execCount;
        public long ExecCount
        {
            get => _execCount;
            set => SetProperty(ref _execCount, value);
        }

        private long _execElapsed;
        public long ExecElapsed
        {
            get => _execElapsed;
            set => SetProperty(ref _execElapsed, value);
        }

        private double _execAvg;
        public double ExecAvg
        {
            get => _execAvg;
            set => SetProperty(ref _execAvg, value);
        }
        private double _execMax;
        public double ExecMax
        {
            get => _execMax;
            set => SetProperty(ref _execMax, value);
        }
        private double _execMin;
        public double ExecMin
        {
            get => _execMin;
            set => SetProperty(ref _execMin, value);
        }

        private System.Windows.Visibility _execVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility DbgExecVisibility
        {
            get => _execVisibility;
            set => SetProperty(ref _execVisibility, value);
        }

        private readonly Stopwatch _execTime = new Stopwatch();
        private void CountMeasuringExecutionTime(bool stop)
        {
        }

        private void StartMeasuringExecutionTime()
        {
        }

        private void StopMeasuringExecutionTime()
        {
        }
        #endregion Timing

        #region File Input/Output

        private ICommand _fileCmdSaveCommand;
        private bool _processWaitingIndicatorVisible;
        private Visibility _precautionsVisibility;
        private bool _precautionsUserConfirmed;

        public ICommand FileCmdSaveCommand
        {
            get
            {
                if (_fileCmdSaveCommand == null) _fileCmdSaveCommand = new RelayCommand(FileCmdSaveAction, param => this.canExecute);
                return _fileCmdSaveCommand;
            }
        }
        /// <summary>
        /// true: file Save, false: file Load
        /// </summary>
        private void FileCmdSaveAction(object parameter)
        {
            // The bound parameter must be a boxed bool: false loads and true saves.
            if ((bool)parameter == false)
            {
                LoadFile();
            }
            else
            {
                SaveFile();
            }
        }
        private bool LoadFile()
        {
            // Every key is read before any is applied, and the method returns false without
            // changing anything if any read reports an error. Cancelling the dialog returns true
            // with nothing changed.
            var dlgOpen = new OpenFileDialog
            {
                Filter = "Autotuning file(*.ini)|*.ini|All files (*.*)|*.*"
            };

            if (dlgOpen.ShowDialog() == false)
            {
                return true;
            }

            // ini 관련 변수는 공용 라이브러리를 사용해야 하나 실수로 Info쪽의 라이브러리 내부 변수 이름이 변경된 히스토리가 있어 그냥 구현
            var simpleIni = new SimpleIni
            {
                FilePath = dlgOpen.FileName
            };
            bool isError = false;
            bool anyError = false;
            var tunePos = simpleIni.ReadInt(IniSectionTuneMotion, IniKeyIncPos, out isError); anyError |= isError;
            var tuneSpd = simpleIni.ReadInt(IniSectionTuneMotion, IniKeySpeed, out isError); anyError |= isError;
            var tuneAcc = simpleIni.ReadInt(IniSectionTuneMotion, IniKeyAccDec, out isError); anyError |= isError;
            var testPos = simpleIni.ReadInt(IniSectionTestMotion, IniKeyIncPos, out isError); anyError |= isError;
            var testSpd = simpleIni.ReadInt(IniSectionTestMotion, IniKeySpeed, out isError); anyError |= isError;
            var testAcc = simpleIni.ReadInt(IniSectionTestMotion, IniKeyAccDec, out isError); anyError |= isError;
            // The long values are cast to byte without a range check; in C#'s default unchecked
            // context a stored 300 becomes 44.
            var inertiaRatio = (byte)(simpleIni.ReadLong(IniSectionResult, IniKeyInertiaRatio, out isError)); anyError |= isError;
            var velWn = (byte)(simpleIni.ReadLong(IniSectionResult, IniKeyVelWn, out isError)); anyError |= isError;
            var posKp = simpleIni.ReadUshort(IniSectionResult, IniKeyPosKp, out isError); anyError |= isError;
            var velKp = simpleIni.ReadUInt(IniSectionResult, IniKeyVelKp, out isError); anyError |= isError;
            var velKi = simpleIni.ReadUInt(IniSectionResult, IniKeyVelKi, out isError); anyError |= isError;
            var dsp = (DataSamplingPeriodTypes)(byte)simpleIni.ReadLong(IniSectionGrph, IniKeyDsp, out isError); anyError |= isError;
            if (anyError)
            {
                PopupMessageBox(Properties.Resources.AT_TXT_ParameterReadError, Properties.Resources.AT_TXT_Autotuning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Values go only to the user-side fields and to Display; nothing reaches the drive
            // until a tuning, a test run or a save writes them.
            TuningMotionData.PosMotionItem.UsrVal = tunePos;
            TuningMotionData.VelMotionItem.SpdUsrVal = tuneSpd;
            TuningMotionData.VelMotionItem.AccUsrVal = tuneAcc;
            TestMotionData.PosMotionItem.UsrVal = testPos;
            TestMotionData.VelMotionItem.SpdUsrVal = testSpd;
            TestMotionData.VelMotionItem.AccUsrVal = testAcc;
            ConfigData.InertiaRatio.Display = inertiaRatio;
            ConfigData.VelWn.Display = velWn;
            ConfigData.PosKp.Display = posKp;
            ConfigData.VelKp.Display = velKp;
            ConfigData.VelKi.Display = velKi;
            // Only Display changes for the sampling period; RawValue follows after the next motion
            // table write.
            DataSamplingPeriod.Display = dsp;

            return true;
        }
        private bool SaveFile()
        {
            var dlgSave = new SaveFileDialog
            {
                Filter = "Autotuning file(*.ini)|*.ini|All files (*.*)|*.*"
            };

            if (dlgSave.ShowDialog() == false)
            {
                return true;
            }

            var simpleIni = new SimpleIni
            {
                FilePath = dlgSave.FileName
            };
            // Writes the user-side and Display values, which is what LoadFile reads back.
            simpleIni.WriteText(IniSectionTuneMotion, IniKeyIncPos, TuningMotionData.PosMotionItem.UsrVal.ToString());
            simpleIni.WriteText(IniSectionTuneMotion, IniKeySpeed, TuningMotionData.VelMotionItem.SpdUsrVal.ToString());
            simpleIni.WriteText(IniSectionTuneMotion, IniKeyAccDec, TuningMotionData.VelMotionItem.AccUsrVal.ToString());
            simpleIni.WriteText(IniSectionTestMotion, IniKeyIncPos, TestMotionData.PosMotionItem.UsrVal.ToString());
            simpleIni.WriteText(IniSectionTestMotion, IniKeySpeed, TestMotionData.VelMotionItem.SpdUsrVal.ToString());
            simpleIni.WriteText(IniSectionTestMotion, IniKeyAccDec, TestMotionData.VelMotionItem.AccUsrVal.ToString());
            simpleIni.WriteText(IniSectionResult, IniKeyInertiaRatio, ConfigData.InertiaRatio.Display.ToString());
            simpleIni.WriteText(IniSectionResult, IniKeyVelWn, ConfigData.VelWn.Display.ToString());
            simpleIni.WriteText(IniSectionResult, IniKeyPosKp, ConfigData.PosKp.Display.ToString());
            simpleIni.WriteText(IniSectionResult, IniKeyVelKp, ConfigData.VelKp.Display.ToString());
            simpleIni.WriteText(IniSectionResult, IniKeyVelKi, ConfigData.VelKi.Display.ToString());
            // The sampling period is written as its byte number, matching the byte cast that
            // LoadFile applies.
            simpleIni.WriteText(IniSectionGrph, IniKeyDsp, ((byte)DataSamplingPeriod.Display).ToString());

            return true;
        }

        #endregion File Input/Output

        #region ProcessWaitingIndicator

        public string ProcessWaitingIndicatorText
        {
            get => _processWaitingIndicatorText;
            set => SetProperty(ref _processWaitingIndicatorText, value);
        }
        private string _processWaitingIndicatorText = string.Empty;

        public bool IsProcessWaitingIndicatorVisible
        {
            get => _processWaitingIndicatorVisible;
            set => SetProperty(ref _processWaitingIndicatorVisible, value);
        }
        #endregion ProcessWaitingIndicator

        #region Precautions

        public Visibility PrecautionsVisibility
        {
            get => _precautionsVisibility;
            set
            {
                // A resize is requested only when the visibility actually changes.
                if (SetProperty(ref _precautionsVisibility, value))
                {
                    // Drop-down control의 OffsetY연동 방법의 어려움으로 Position 재조정 요청
                    if (_precautionsVisibility == Visibility.Visible)
                    {
                        // Visible precautions request an 800 by 500 window and hidden ones 1200 by
                        // 633, both scaled by PixelsPerDip; for example, at 1.5 the visible size
                        // is 1200 by 750.
                        RequestWindowSizeChange(
                                                 (int)(800 * _dpiScale.PixelsPerDip)
                                               , (int)(500 * _dpiScale.PixelsPerDip)
                          );
                    }
                    else
                    {
                        RequestWindowSizeChange(
                                                 (int)(1200 * _dpiScale.PixelsPerDip)
                                               , (int)(633 * _dpiScale.PixelsPerDip)
                          );
                    }

                }
            }
        }

        public bool IsPrecautionsUserConfirmed
        {
            get => _precautionsUserConfirmed;
            set => SetProperty(ref _precautionsUserConfirmed, value);
        }

        #region Precautions Contents
        public string PrecautionsTitle
        {
            get { return _precautionsTitle; }
            private set
            {
                SetProperty(ref _precautionsTitle, value);
            }
        }
        private string _precautionsTitle = Properties.Resources.AT_TXT_Precautions;

        public string PrecautionsSubTitle
        {
            get { return _precautionsSubTitle; }
            private set { SetProperty(ref _precautionsSubTitle, value); }
        }
        private string _precautionsSubTitle = Properties.Resources.AT_TXT_Precautions_Prepare;

        public string PrecautionsContents
        {
            get { return _precautionsContents; }
            private set { SetProperty(ref _precautionsContents, value); }
        }
        private string _precautionsContents = Properties.Resources.AT_TXT_Precautions_Wait;
        #endregion Precautions Contents

        private ICommand _precautionsUserConfirmCommand;
        public ICommand PrecautionsUserConfirmCommand
        {
            get
            {
                if (_precautionsUserConfirmCommand == null) _precautionsUserConfirmCommand = new RelayCommand(PrecautionsUserConfirmAction, param => this.canExecute);
                return _precautionsUserConfirmCommand;
            }
        }
        /// <summary>
        /// 오토튜닝 초기화가 완료된 상태에서 확인을 누른 경우가 아니면 종료. 정상 종료한 경우 경고 창을 띄워서 사용자 확인을 요구할 수 있다.
        /// </summary>
        /// <param name="parameter"></param>
        private void PrecautionsUserConfirmAction(object parameter)
        {
            // Before initialization finishes, confirming the notice closes the screen instead of
            // hiding it.
            if (IsInitialized)
            {
                PrecautionsVisibility = Visibility.Hidden;
            }
            else
            {
                RequestClose();
            }
        }

        private ICommand _precautionsUserExitCommand;
        public ICommand PrecautionsUserExitCommand
        {
            get
            {
                if (_precautionsUserExitCommand == null) _precautionsUserExitCommand = new RelayCommand(NoticeUserExitAction, param => this.canExecute);
                return _precautionsUserExitCommand;
            }
        }
        private void NoticeUserExitAction(object parameter)
        {
            RequestClose();
        }
        #endregion Precautions

        #region Notification
        public virtual Color CustomNotificationBackground { get; set; } = Color.FromRgb(247, 148, 30);

        public virtual SolidColorBrush CustomNotificationBackgroundBrush { get; set; }

        public virtual string CustomNotificationText { get; set; }

        public virtual double CustomNotificationHeight { get; set; } = 100;

        public virtual double CustomNotificationWidth { get; set; } = 380;

        public virtual bool ShowImage { get; set; } = true;

        public TimeSpan CustomNotificationDuration
        {
            get { return _customNotificationDuration; }
            set { SetProperty(ref _customNotificationDuration, value); }
        }
        TimeSpan _customNotificationDuration = new TimeSpan(0, 0, 6);
        public int CustomNotificationVisibleMaxCount
        {
            get { return _customNotificationVisibleMaxCount; }
            set { SetProperty(ref _customNotificationVisibleMaxCount, value); }
        }
        public NotificationScreen CustomNotificationScreen
        {
            get { return _customNotificationScreen; }
            set { SetProperty(ref _customNotificationScreen, value); }
        }
        public NotificationPosition CustomNotificationPosition
        {
            get { return _customNotificationPosition; }
            set { SetProperty(ref _customNotificationPosition, value); }
        }
        public PredefinedSound Sound
        {
            get { return _sound; }
            set { SetProperty(ref _sound, value); }
        }
        public bool UseWin8Notifications
        {
            get { return _useWin8Notifications; }
            set { SetProperty(ref _useWin8Notifications, value); }
        }
        public bool UseNotificationsImage
        {
            get { return _useNotificationsImage; }
            set { SetProperty(ref _useNotificationsImage, value); }
        }
        int _customNotificationVisibleMaxCount = 5;

        bool _useWin8Notifications = true;
        bool _useNotificationsImage = true;
        NotificationScreen _customNotificationScreen;
        NotificationPosition _customNotificationPosition;
        PredefinedSound _sound;

        public virtual INotificationService NotificationService { get { return null; } }

        public void SetNotification()
        {
            CustomNotificationBackground = Color.FromRgb(247, 148, 30);
            // ShowCustom uses this brush, so SetNotification must run before the first toast for
            // the toast to get this background.
            CustomNotificationBackgroundBrush = new SolidColorBrush { Color = CustomNotificationBackground };
        }

        void Show(INotification notification)
        {
            // The continuation runs on the current synchronization context; ShowNotification2
            // calls this on the Dispatcher thread, so that is the UI context.
            notification.ShowAsync().ContinueWith(OnNotificationShown, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void ShowCustom()
        {
            // Each toast gets a new view model built from the current size, text and brush.
            var vm = ViewModelSource.Create(() => new CustomToastViewModel
            {
                Width = CustomNotificationWidth,
                Height = CustomNotificationHeight,
                Text = CustomNotificationText,
                Background = CustomNotificationBackgroundBrush
            });

            var custom = NotificationService.CreateCustomNotification(vm);
            Show(custom);
        }

        protected void ShowNotification(string text)
        {
            // Sets the shared text right before ShowCustom reads it; calls made through
            // ShowNotification2 run on the Dispatcher thread one at a time.
            CustomNotificationText = text;
            ShowCustom();
        }
        protected void ShowNotification2(string text)
        {
            // Invoke blocks the caller until the toast is created, so setters that call this from
            // the operation loop wait for the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                ShowNotification(text);
            }));
        }

        private void OnNotificationShown(Task<NotificationResult> task)
        {
            try
            {
                // Reading Result rethrows a failed show as AggregateException, which is caught and
                // ignored; every outcome is accepted as it is.
                switch (task.Result)
                {
                    case NotificationResult.Activated:
                        break;
                    case NotificationResult.UserCanceled:
                        break;
                    case NotificationResult.TimedOut:
                        break;
                    case NotificationResult.ApplicationHidden:
                        break;
                    case NotificationResult.Dropped:
                        break;
                }
            }
            catch (AggregateException) { }
        }
        #endregion Notification

        #region Enumeration
        /// <summary>
        /// HMI에서 요청한 Operation
        /// </summary>
        public enum OperationCommands
        {
            Standby = 0,
            SlaveParameterRead,
            ConfigParameterRead,
            ConfigGainRead,
            ConfigWrite,
            ConfigParameterWrite,
            ConfigParameterOverwrite,
            ConfigGainWrite,
            MotionTuningRead,
            MotionTuningWrite,
            MotionTestRead,
            MotionTestWrite,
            ServoEnableRequest,
            ServoEnableResponse,
            AutotuningEnableRequest,
            AutotuningEnableResponse,
            AutotuningDisableRequest,
            AutotuningDisableResponse,
            TuningStart,
            TestRunStart,
            ResultGathering,
            Stop,
            Hold,
            Resume,
            Rollback,
            RollbackComplete,
            Save,
            WatiTime,
            UI_Rollback,
            /// <summary>
            /// Marks an empty Next or Requested slot; RunOperation treats it as Fatal if it is ever
            /// run as a command.
            /// </summary>
            Undefined
        }

        public enum RunStates
        {
            /// <summary>
            /// Order matters: SetRunState only moves to a later member, so severity rises from Idle
            /// to Fatal.
            /// </summary>
            Idle,
            Busy,
            Done,
            Timeout,
            Error,
            Fatal
        }


        #region Delegate
        /// <summary>
        /// 슬레이브(Drive)에게 연결 상태 및 알람 상태를 확인하기 때문에 명령 실행 호출이 인터럽트되어 처리에 영향을 미친다. 실행 주기를 길게 개선하지 않으면 WinForms의 타이머가 동작하지 않을 수 있다.
        /// </summary>
        public delegate void SlaveStatusEventHandler(object sender, SlaveStatusEventArgs e);
        /// <summary>
        /// 슬레이브(Drive)에게 알람 리셋을 요청하는 경우 발생
        /// </summary>
        public delegate void DriveAlarmEventHandler(object sender, DriveAlarmEventArgs e);
        /// <summary>
        /// 슬레이브(Drive)에게 파라메터 정보를 요청하는 경우 발생
        /// </summary>
        public delegate void DriveParameterEventHandler(object sender, DriveParameterEventArgs e);

        /// <summary>
        /// 오토튜닝 라이브러리에서 제어 및 정보 취득 요청 발생
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void AtCommandEventHandler(object sender, AtCommand.AtCommandBase e);

        /// <summary>
        /// 서보 Enable/Disable 요청을 보내는 경우 발생
        /// </summary>
        public delegate void ServoEnableEventHandler(object sender, ServoEnableEventArgs e);

        public delegate void CloseEventHandler(object sender, EventArgs e);

        public delegate void FormSizeEventHandler(object sender, SizeEventArgs e);
        #endregion Delegate
        #endregion Enumeration
    }
}
