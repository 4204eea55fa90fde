using System;
using System.Windows.Threading;
using DevExpress.Xpf.Charts;
using System.Collections.Generic;
using System.Linq;

namespace AutotuningModule
{
    /// <summary>
    /// Chart view model that copies new samples from RawBuffer into GraphSource on each timer tick,
    /// then scrolls the X axis and widens the Y axes to fit. The timer is not running after
    /// construction.
    /// </summary>
    public class CAEGraphViewModel : NotityPropertyBase
    {
        public List<CAEGraphItem> RawBuffer { get; private set; } = new List<CAEGraphItem>();
        public CAECollection GraphSource { get; private set; } = new CAECollection();
        public double SamplingPeriod { get; set; } = 0.5;

        /// <summary>
        /// A DispatcherTimer made without a dispatcher ticks on the thread that created it, so
        /// UpdateGraph and UpdateFps run on the thread that built this view model.
        /// </summary>
        readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Normal);
        readonly int _updateInterval = 60;
        readonly double AxXVRangeIntervalDef;       //chart X축 보여지는(Visual) 값들의 Interval의 default 값
        readonly double AxXWRangeIntervalDef; // Whole chart interval값의 Default. 
        private double _axXVRangeInterval;
        private double _primaryXVisualRangeMax;       // chart X축 보여지는(Visual) 값 범위 max값
        private double _primaryXVisualRangeMin;       // chart X축 보여지는(Visual) 값 범위 min값
        private double _axXWRangeInterval;
        private double _primaryXWholeRangeMax;       // chart X축 데이터의 전체(Whole) 값 범위 max값
        private double _primaryXWholeRangeMin;       // chart X축 데이터의 전체(Whole) 값 범위 min값

        public CAEGraphViewModel()
        {
            AxXVRangeIntervalDef = 300;
            AxXWRangeIntervalDef = 0;
            AxXVRangeInterval = AxXVRangeIntervalDef;
            AxXWRangeInterval = AxXWRangeIntervalDef;

            PrimaryXVisualRangeMin = 0;
            PrimaryXVisualRangeMax = AxXVRangeIntervalDef;
            PrimaryXWholeRangeMin = 0;
            // The whole X range starts at the visual interval (300), not at AxXWRangeIntervalDef.
            PrimaryXWholeRangeMax = AxXVRangeIntervalDef;

            SetTimer();
        }

        /// <summary>
        /// V Range:You can customize the ViewPortController's client range using VisualRange properties(AxX Panes and default pane)
        /// VisualRange - the part of the data series that is visible through the chart's viewport.
        /// </summary>
        public double AxXVRangeInterval
        {
            get => _axXVRangeInterval;
            set => SetProperty(ref _axXVRangeInterval, value);
        }

        /// <summary>
        /// V Range:You can customize the ViewPortController's client range using VisualRange properties(AxX Panes and default pane)
        /// VisualRange - the part of the data series that is visible through the chart's viewport.
        /// </summary>
        public double PrimaryXVisualRangeMax
        {
            get => _primaryXVisualRangeMax;
            set => SetProperty(ref _primaryXVisualRangeMax, value);
        }

        /// <summary>
        /// V Range:You can customize the ViewPortController's client range using VisualRange properties(AxX Panes and default pane)
        /// VisualRange - the part of the data series that is visible through the chart's viewport.
        /// </summary>
        public double PrimaryXVisualRangeMin
        {
            get => _primaryXVisualRangeMin;
            set => SetProperty(ref _primaryXVisualRangeMin, value);
        }

        /// <summary>
        /// W Range: You can use the ViewPortController object and its CalculateWholeRange method to calculate the data's whole range.(AxX Panes and default pane)
        /// WholeRange - all the data series's points within the chart.
        /// </summary>
        public double AxXWRangeInterval
        {
            get => _axXWRangeInterval;
            set => SetProperty(ref _axXWRangeInterval, value);
        }

        /// <summary>
        /// W Range: You can use the ViewPortController object and its CalculateWholeRange method to calculate the data's whole range.(AxX Panes and default pane)
        /// WholeRange - all the data series's points within the chart.
        /// </summary>
        public double PrimaryXWholeRangeMax
        {
            get => _primaryXWholeRangeMax;
            set => SetProperty(ref _primaryXWholeRangeMax, value);
        }

        /// <summary>
        /// W Range: You can use the ViewPortController object and its CalculateWholeRange method to calculate the data's whole range.(AxX Panes and default pane)
        /// WholeRange - all the data series's points within the chart.
        /// </summary>
        public double PrimaryXWholeRangeMin
        {
            get => _primaryXWholeRangeMin;
            set => SetProperty(ref _primaryXWholeRangeMin, value);
        }

        /// <summary>
        /// V Range:You can customize the ViewPortController's client range using VisualRange properties(AxY Panes)
        /// VisualRange - the part of the data series that is visible through the chart's viewport.
        /// desc.
        ///  You can calculate whole range depending on the visual range using the ViewPortController's CalculateWholeRange* method. 
        ///(AxY Panes and default pane)
        /// </summary>
        private int _primaryYVisualRangeMax;
        public int PrimaryYVisualRangeMax
        {
            get => _primaryYVisualRangeMax;
            set => SetProperty(ref _primaryYVisualRangeMax, value);
        }

        /// <summary>
        /// V Range:You can customize the ViewPortController's client range using VisualRange properties(AxY Panes)
        /// VisualRange - the part of the data series that is visible through the chart's viewport.
        /// desc.
        ///  You can calculate whole range depending on the visual range using the ViewPortController's CalculateWholeRange* method. 
        ///(AxY Panes and default pane)
        /// </summary>
        private int _primaryYVisualRangeMin;
        public int PrimaryYVisualRangeMin
        {
            get => _primaryYVisualRangeMin;
            set => SetProperty(ref _primaryYVisualRangeMin, value);
        }

        /// <summary>
        /// W Range: You can calculate whole range depending on the visual range using the ViewPortController's CalculateWholeRange* method.
        /// desc.
        ///  You can use the ViewPortController object and its CalculateWholeRange method to calculate the data's whole range.
        ///(AxY Panes and default pane)
        /// </summary>
        private int _primaryYWholeRangeMax;
        public int PrimaryYWholeRangeMax
        {
            get => _primaryYWholeRangeMax;
            protected set => SetProperty(ref _primaryYWholeRangeMax, value);
        }

        /// <summary>
        /// W Range: You can calculate whole range depending on the visual range using the ViewPortController's CalculateWholeRange* method.
        /// desc.
        ///  You can use the ViewPortController object and its CalculateWholeRange method to calculate the data's whole range.
        ///(AxY Panes and default pane)
        /// </summary>
        private int _primaryYWholeRangeMin;
        public int PrimaryYWholeRangeMin
        {
            get => _primaryYWholeRangeMin;
            protected set => SetProperty(ref _primaryYWholeRangeMin, value);
        }

        private int _secondaryYVisualRangeMax;
        public int SecondaryYVisualRangeMax
        {
            get => _secondaryYVisualRangeMax;
            protected set => SetProperty(ref _secondaryYVisualRangeMax, value);
        }

        private int _secondaryYVisualRangeMin;
        public int SecondaryYVisualRangeMin
        {
            get => _secondaryYVisualRangeMin;
            protected set => SetProperty(ref _secondaryYVisualRangeMin, value);
        }

        private int _secondaryYWholeRangeMax;
        public int SecondaryYWholeRangeMax
        {
            get => _secondaryYWholeRangeMax;
            protected set => SetProperty(ref _secondaryYWholeRangeMax, value);
        }

        private int _secondaryYWholeRangeMin;
        public int SecondaryYWholeRangeMin
        {
            get => _secondaryYWholeRangeMin;
            protected set => SetProperty(ref _secondaryYWholeRangeMin, value);
        }

        private GraphTypes _eGraphType;

        public GraphTypes GraphType
        {
            get => _eGraphType;
            set => SetProperty(ref _eGraphType, value);
        }

        private bool _positionVisible;
        public bool PositionVisible
        {
            get => _positionVisible;
            set => SetProperty(ref _positionVisible, value);
        }

        private bool _speedVisible = true;

        public bool SpeedVisible
        {
            get => _speedVisible;
            set => SetProperty(ref _speedVisible, value);
        }

        private int _iFrameCount;
        private int _iFps;
        private int _iCurrentTick;
        private int _iPreviousTick;

        /// <summary>
        /// Resets buffers and axes and always restarts the timer, even if it was stopped before the
        /// call. X ranges are rebuilt from the current intervals, so the whole max becomes
        /// AxXWRangeInterval (0 by default) rather than the 300 set in the constructor.
        /// </summary>
        public void Clear()
        {
            Stop();
            RawBuffer.Clear();
            GraphSource.Reset();

            PrimaryXVisualRangeMin = 0;
            PrimaryXVisualRangeMax = AxXVRangeInterval;
            PrimaryXWholeRangeMin = 0;
            PrimaryXWholeRangeMax = AxXWRangeInterval;

            PrimaryYVisualRangeMax = 10;
            PrimaryYVisualRangeMin = -10;
            PrimaryYWholeRangeMax = PrimaryYVisualRangeMax;
            PrimaryYWholeRangeMin = PrimaryYVisualRangeMin;

            SecondaryYVisualRangeMax = 10;
            SecondaryYVisualRangeMin = -10;
            SecondaryYWholeRangeMax = 10;
            SecondaryYWholeRangeMin = -10;

            Start(false);
        }

        /// <summary>
        /// Navigation and crosshair are always locked or unlocked together.
        /// </summary>
        public void SetGraphLock(bool enable)
        {
            SetNavigationLock(enable);
            SetCrosshairLock(enable);
        }

        /// <summary>
        /// The timer is stopped while the type and Y ranges change and is restarted at the end. An
        /// unknown type throws from SetRangeAxisY with GraphType already assigned and the timer
        /// left stopped.
        /// </summary>
        public void SetGraphType(GraphTypes eType)
        {
            Stop();

            GraphType = eType;
            // true forces the Y ranges to the new type's extrema, even when they are smaller than
            // the current ones.
            SetRangeAxisY(true);

            switch (eType)
            {
                case GraphTypes.Speed:
                    PositionVisible = false;
                    SpeedVisible = true;
                    break;

                case GraphTypes.Position:
                    SpeedVisible = false;
                    PositionVisible = true;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            Start(false);
        }

        public void SetSamplingPeriod(double SamplingPeriodMs)
        {
            SamplingPeriod = SamplingPeriodMs;
        }

        /// <summary>
        /// With isClear, Clear itself stops and restarts the timer before the Start below.
        /// </summary>
        public void Start(bool isClear = false)
        {
            if (isClear)
            {
                Stop();
                Clear();
            }

            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public bool IsRunning => _timer.IsEnabled;

        /// <summary>
        /// false로 하면 X 축을 catesian차트 넓이이상으로 scroll할 수 있게 해준다.
        /// 즉 무한대 길이의 그래프를 표현 가능하다.
        /// </summary>
        private bool _axisXScrollBarVisible = true;

        public int Fps
        {
            get => _iFps;
            set => SetProperty(ref _iFps, value);
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            UpdateGraph();
            UpdateFps();
        }

        void SetTimer()
        {
            // 60 ms between redraws. The timer is wired here, but it only starts through Start or
            // Clear.
            _timer.Interval = TimeSpan.FromMilliseconds(_updateInterval);
            _timer.Tick += _timer_Tick;
        }

        /// <summary>
        /// Counts ticks and publishes the count once at least 1000 ms of TickCount have passed. At
        /// the 60 ms interval a second holds about 16 ticks (1000 / 60 ≈ 16.7). Because
        /// _iPreviousTick starts at 0, the first call publishes unless TickCount is within 0 to 999.
        /// </summary>
        public void UpdateFps()
        {
            ++_iFrameCount;
            _iCurrentTick = Environment.TickCount;
            if (unchecked((uint)(_iCurrentTick - _iPreviousTick)) >= 1000)
            {
                Fps = _iFrameCount;
                _iPreviousTick = _iCurrentTick;
                _iFrameCount = 0;
            }
        }

        public void UpdateGraph()
        {
            if (RawBuffer.Count <= 0)
                return;

            int iStartOffset = 0;

            if (GraphSource.Count > 0)
            {
                // Finds where the already drawn data ends in RawBuffer, matched by the list's
                // default equality. If the last drawn item is not found, LastIndexOf gives -1, the
                // increment makes it 0, and the whole buffer is copied again.
                iStartOffset = RawBuffer.LastIndexOf(GraphSource.GetLastItem());
                ++iStartOffset;
            }

            // Zero when nothing has arrived since the last tick.
            int iLengh = RawBuffer.Count - iStartOffset;
            if (iLengh <= 0) return;

            IList<CAEGraphItem> newList = new List<CAEGraphItem>();

            for (int i = 0; i < iLengh; i++)
            {
                newList.Add(RawBuffer[iStartOffset + i]);
            }

            GraphSource.AddRange(newList);

            SetRange();

            // Must run after SetRange, because SetRange is what moves PrimaryXWholeRangeMin.
            // TakeWhile stops at the first item at or above that minimum, so only a leading run is
            // trimmed and arguments are expected to ascend. While AxXWRangeInterval is 0 the
            // minimum never moves, so nothing above it is removed.
            GraphSource.RemoveRangeAt(0, GraphSource.TakeWhile(item => item.Argument < PrimaryXWholeRangeMin).Count());
        }

        public void SetRange()
        {
            SetRangeAxisX();
            SetRangeAxisY();
        }

        /// <summary>
        /// For Debugging About Graph
        /// </summary>
        public void SetGraphTestRange()
        {
            SetVisualRangeToWholeRange();
        }

        private void SetVisualRangeToWholeRange()
        {
            PrimaryXVisualRangeMax = PrimaryXWholeRangeMax;
            PrimaryXVisualRangeMin = PrimaryXWholeRangeMin;
        }

        /// <summary>
        /// Keeps the newest argument at the right edge. Example with AxXVRangeInterval 300 and
        /// whole interval 0: a last argument of 450 gives whole max 450, visual max 450 and visual
        /// min 150, while whole min stays where it was. Both maxima only grow here. Only Clear
        /// lowers them.
        /// </summary>
        public void SetRangeAxisX()
        {
            // X축 Whole의 Max 값이 GraphSource에서 가장 마지막 인덱스에 있는 Argument 값 보다 작은 경우 Whole Max 값을 변경한다.
            if (PrimaryXWholeRangeMax < GraphSource.GetLastArgument())
            {
                PrimaryXWholeRangeMax = GraphSource.GetLastArgument();
            }

            // X축 Whole Interval 값이 0보다 크고 Whole 전체 구간 길이보다 작은경우 X축 Whole의 Min값을 정의해준다.
            if (AxXWRangeInterval > 0 && AxXWRangeInterval < PrimaryXWholeRangeMax)
            {
                PrimaryXWholeRangeMin = PrimaryXWholeRangeMax - AxXWRangeInterval;
            }


            // Pins the visible window's right edge to the whole range's maximum, which scrolls the
            // time axis as data arrives.
            if (PrimaryXVisualRangeMax < PrimaryXWholeRangeMax)
            {
                PrimaryXVisualRangeMax = PrimaryXWholeRangeMax;
            }


            // Until the visual max passes the interval the minimum is left alone, so the first 300
            // units are shown from 0 rather than from a negative start.
            if (AxXVRangeInterval > 0 && AxXVRangeInterval < PrimaryXVisualRangeMax)
            {
                PrimaryXVisualRangeMin = PrimaryXVisualRangeMax - AxXVRangeInterval;
            }
        }

        /// <summary>
        /// The primary axis is symmetric around zero, sized by the largest absolute command or
        /// actual value. The secondary axis uses twice the largest absolute error. Ranges only
        /// grow, unless isTypeChanged resets them to the current extrema. Example: command
        /// -340..120 and actual -50..200 give ±340. Error -25..15 gives ±50.
        /// </summary>
        public void SetRangeAxisY(bool isTypeChanged = false)
        {
            int iYCmdMax;
            int iYCmdMin;
            int iYActMax;
            int iYActMin;
            int iYErrMax;
            int iYErrMin;

            switch (GraphType)
            {
                case GraphTypes.Speed:
                    iYCmdMax = GraphSource.SpeedCmdMax;
                    iYCmdMin = GraphSource.SpeedCmdMin;
                    iYActMax = GraphSource.SpeedActMax;
                    iYActMin = GraphSource.SpeedActMin;
                    iYErrMax = GraphSource.SpeedErrMax;
                    iYErrMin = GraphSource.SpeedErrMin;
                    break;

                case GraphTypes.Position:
                    iYCmdMax = GraphSource.PositionCmdMax;
                    iYCmdMin = GraphSource.PositionCmdMin;
                    iYActMax = GraphSource.PositionActMax;
                    iYActMin = GraphSource.PositionActMin;
                    iYErrMax = GraphSource.PositionErrMax;
                    iYErrMin = GraphSource.PositionErrMin;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();

            }

            // Math.Abs throws OverflowException if an extremum is int.MinValue.
            var iCmd = Math.Abs(iYCmdMax) > Math.Abs(iYCmdMin) ? Math.Abs(iYCmdMax) : Math.Abs(iYCmdMin);
            var iAct = Math.Abs(iYActMax) > Math.Abs(iYActMin) ? Math.Abs(iYActMax) : Math.Abs(iYActMin);

            var iAbsMax = iCmd > iAct ? iCmd : iAct;

            if (isTypeChanged || PrimaryYVisualRangeMax < iAbsMax)
            {
                PrimaryYVisualRangeMax = iAbsMax;
                PrimaryYVisualRangeMin = -iAbsMax;

                PrimaryYWholeRangeMax = MyUtility.RoundUpDigit(iAbsMax, 1);
                PrimaryYWholeRangeMin = -PrimaryYWholeRangeMax;
            }



            var iErrMax = Math.Abs(iYErrMax) > Math.Abs(iYErrMin) ? Math.Abs(iYErrMax) : Math.Abs(iYErrMin);

            iErrMax *= 2;

            if (isTypeChanged || SecondaryYVisualRangeMax < iErrMax)
            {
                SecondaryYVisualRangeMax = iErrMax;
                SecondaryYVisualRangeMin = -iErrMax;

                SecondaryYWholeRangeMax = MyUtility.RoundUpDigit(iErrMax, 2);
                SecondaryYWholeRangeMin = -SecondaryYWholeRangeMax;
            }
        }

        public bool AxisXScrollBarVisible
        {
            get => _axisXScrollBarVisible;
            set => SetProperty(ref _axisXScrollBarVisible, value);
        }

        private bool _axisYScrollBarVisible;
        public bool AxisYScrollBarVisible
        {
            get => _axisYScrollBarVisible;
            set => SetProperty(ref _axisYScrollBarVisible, value);
        }

        private int _iLineStyleThicknessAct = 2;
        public int LineStyleThicknessAct
        {
            get => _iLineStyleThicknessAct;
            set => SetProperty(ref _iLineStyleThicknessAct, value);
        }

        private int _iLineStyleThicknessCmd = 2;
        public int LineStyleThicknessCmd
        {
            get => _iLineStyleThicknessCmd;
            set => SetProperty(ref _iLineStyleThicknessCmd, value);
        }

        /// <summary>
        /// The Y scroll bar is hidden whether locking or unlocking. Only the X scroll bar follows
        /// enable.
        /// </summary>
        public void SetNavigationLock(bool enable)
        {
            AxisXScrollBarVisible = !enable;
            AxisYScrollBarVisible = false;
        }

        private bool _bCrosshairEnabled = true;
        public bool CrosshairEnabled
        {
            get => _bCrosshairEnabled;
            set => SetProperty(ref _bCrosshairEnabled, value);
        }

        private bool _bCrosshairArgumentLabels;
        public bool CrosshairArgumentLabels
        {
            get => _bCrosshairArgumentLabels;
            set => SetProperty(ref _bCrosshairArgumentLabels, value);
        }

        private bool _bCrosshairArgumentLine = true;
        public bool CrosshairArgumentLine
        {
            get => _bCrosshairArgumentLine;
            set => SetProperty(ref _bCrosshairArgumentLine, value);
        }

        private bool _bCrosshairValueLabel;
        public bool CrosshairValueLabel
        {
            get => _bCrosshairValueLabel;
            set => SetProperty(ref _bCrosshairValueLabel, value);
        }

        private bool _bCrosshairValueLine = true;
        public bool CrosshairValueLine
        {
            get => _bCrosshairValueLine;
            set => SetProperty(ref _bCrosshairValueLine, value);
        }

        private bool _bCrosshairLabel = true;
        public bool CrosshairLabel
        {
            get => _bCrosshairLabel;
            set => SetProperty(ref _bCrosshairLabel, value);
        }

        private CrosshairSnapMode _eCrosshairSnapMode;
        public CrosshairSnapMode CrosshairSnapMode
        {
            get => _eCrosshairSnapMode;
            set => SetProperty(ref _eCrosshairSnapMode, value);
        }

        private CrosshairContentShowMode _eCrosshairContentShowMode;
        public CrosshairContentShowMode CrosshairContentShowMode
        {
            get => _eCrosshairContentShowMode;
            set => SetProperty(ref _eCrosshairContentShowMode, value);
        }

        private CrosshairLinesMode _eCrosshairLinesMode = CrosshairLinesMode.Free;

        public CrosshairLinesMode CrosshairLinesMode
        {
            get => _eCrosshairLinesMode;
            set => SetProperty(ref _eCrosshairLinesMode, value);
        }

        private bool _bCrosshairDefaultEnabled = true;

        /// <summary>
        /// Unlocking restores _bCrosshairDefaultEnabled, which is always true, not the value held
        /// before locking.
        /// </summary>
        public void SetCrosshairLock(bool value)
        {
            if (value)
            {
                CrosshairEnabled = false;
            }
            else
            {
                CrosshairEnabled = _bCrosshairDefaultEnabled;
            }
        }
    }
}
