/*
 * Plots EtherCAT packet timing read from a connected device as a scatter chart and shows the
 * device's timing statistics in a status bar. Start checks that the master is in OP state and
 * reads the sync mode and cycle time, then sets up the axes and event lines and launches a
 * background worker. The worker polls the device every 5ms for batches of timing entries, turns
 * each entry into a DATA_POINT in a shared list guarded by lock, and reads the statistic counters
 * into fields once a second. A 150ms UI timer drains that list into a fixed-size ring of chart
 * points, widens the min/max lines and rewrites a status label only when its value changed. The
 * m_bRunningThread flag ties the two sides together: Stop or closing clears it and joins the
 * worker, the worker clears it when data stops arriving, and the next tick then re-enables Start.
 */
using DevExpress.XtraCharts;
using NetworkModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using USB_VCP;

namespace OptionEtherCAT
{
    /// <summary>
    /// The fields fall into three groups: chart and mode settings fixed by Load and StartThread,
    /// values the worker writes and the timer tick reads, and backup copies that let the tick skip
    /// label writes when nothing changed.
    /// </summary>
    public class FormPacketTiming : Form
    {
        /// <summary>
        /// count tells the drawing code what an entry is: 0 is a duplicated marker with no
        /// coordinates, 1 is a normal point using y1, and 2 is an overlapped pair using y1 and y2.
        /// </summary>
        private struct DATA_POINT
        {
            /// <summary>
            /// x is the 0 to 99 slot position on the argument axis. Duplicated markers are built
            /// with an object initializer, so their x, y1 and y2 stay zero and only count is read.
            /// </summary>
            public int x;
            /// <summary>
            /// In DC mode y1 holds the sync difference. Both update routines feed it into the batch
            /// minimum, and only in the single-value case into the maximum.
            /// </summary>
            public int y1;
            /// <summary>
            /// y2 is read only when count is 2. In DC mode it is the second point of an overlapped
            /// pair; in SM event mode the update routine uses it to place the current-event line.
            /// </summary>
            public int y2;
            public int count;

            /// <summary>
            /// Gives count 1, the single-value form that DC normal entries use.
            /// </summary>
            public DATA_POINT(int x, int y)
            {
                this.x = x;
                this.y1 = y;
                this.y2 = 0;
                this.count = 1;
            }

            /// <summary>
            /// Gives count 2. The SM event worker uses this form too, even though its update
            /// routine draws only y1.
            /// </summary>
            public DATA_POINT(int x, int y1, int y2)
            {
                this.x = x;
                this.y1 = y1;
                this.y2 = y2;
                this.count = 2;
            }
        }

        /// <summary>
        /// m_TargetDevice is used only for the connection check in the timer tick. Every read and
        /// write command goes through m_EtherCAT.
        /// </summary>
        private readonly DevicePOS m_TargetDevice;
        private readonly VCPComm_EtherCAT m_EtherCAT;

        /// <summary>
        /// The cycle time in microseconds, used for axis ranges, event-line positions, the ring
        /// size and the worker's warm-up delay. After a successful Start it lies between 250 and
        /// 16000.
        /// </summary>
        private uint m_nCycleTime = 1000;
        /// <summary>
        /// The number of seconds of history the point ring holds. With the value 1,
        /// m_nMaxPointCount equals one second's worth of cycles.
        /// </summary>
        private uint m_nDisplayTime = 1;
        /// <summary>
        /// Latched by StartThread. It selects which update routine the tick calls, which statistic
        /// subindexes the worker reads, and how the worker sorts entry types.
        /// </summary>
        private bool m_bDCSyncMode;

        /// <summary>
        /// Horizontal value markers for the smallest and largest plotted timing. StartThread and
        /// Clear reset them to the sentinels Int32.MaxValue and Int32.MinValue, so the next drawn
        /// batch moves both of them.
        /// </summary>
        private ConstantLine m_lineMin;
        private ConstantLine m_lineMax;
        /// <summary>
        /// This mirrors the Checked state of the min/max toolbar button. StartThread uses it to
        /// decide whether the min and max lines start visible.
        /// </summary>
        private bool m_bShowMinMax = true;

        /// <summary>
        /// m_nMaxPointCount is the ring length for chart points. m_seriesPntIndex is the slot last
        /// written: each write first advances it, wrapping to 0 at m_nMaxPointCount, and reuses an
        /// existing point only when the index is below the current series length.
        /// </summary>
        private uint m_nMaxPointCount;
        private int m_seriesPntIndex;

        /// <summary>
        /// The three event lines. In DC mode they mark the previous, current and next DC event; in
        /// SM event mode only the first two are shown, at 0 and at the current event offset.
        /// </summary>
        private ConstantLine m_lineEventPrev;
        private ConstantLine m_lineEventCurr;
        private ConstantLine m_lineEventNext;

        /// <summary>
        /// uint.MaxValue means the label has not been written yet. Device values are 16-bit, so the
        /// first comparison always differs.
        /// </summary>
        private uint m_nPacketMissCountBackup = uint.MaxValue;
        private uint m_nPacketOverlappedCountBackup = uint.MaxValue;
        private uint m_nPacketTimingDiffAvgBackup = uint.MaxValue;
        private uint m_nPacketTimingDiffMinBackup = uint.MaxValue;
        private uint m_nPacketTimingDiffMaxBackup = uint.MaxValue;
        private bool m_bShowTwoCycle;

        /// <summary>
        /// A producer-consumer queue. The worker appends entries under lock. The timer tick reads a
        /// prefix of them, draws that prefix and removes it with RemoveRange.
        /// </summary>
        private List<DATA_POINT> m_lstDataPoints = new List<DATA_POINT>();

        /// <summary>
        /// The latest statistic values, written by the worker about once a second and read by the
        /// timer tick. The update routines write the min and max labels separately, from the
        /// plotted points.
        /// </summary>
        private uint m_nPacketMissCountValue;
        private uint m_nPacketOverlappedCountValue;
        private uint m_nPacketTimingDiffAvg;
        private uint m_nPacketTimingDiffMin;
        private uint m_nPacketTimingDiffMax;

        /// <summary>
        /// This flag is written by both the UI thread and the worker. The worker clears it on exit.
        /// </summary>
        private bool m_bRunningThread;
        /// <summary>
        /// This is null whenever no worker has been started since the last StopThread. StopThread
        /// tests it before joining.
        /// </summary>
        private Thread threadMonitoring;
        /// <summary>
        /// This is the number of upcoming normal points to draw as delayed after a duplicated
        /// packet.
        /// </summary>
        private uint m_nPacketDelayMark;

        /// <summary>
        /// This container owns timerUpdate, because InitializeComponent creates the timer with it,
        /// and Dispose releases it.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The 150ms tick that drives all chart and label updates. Load starts it only when the
        /// device supports the packet timing command.
        /// </summary>
        private System.Windows.Forms.Timer timerUpdate;
        private ToolStrip toolStripChartControl;
        private ToolStripButton toolStripButtonStart;
        private ToolStripButton toolStripButtonStop;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonClear;
        private StatusStrip statusStripChartControl;
        private DevExpress.XtraCharts.ChartControl chartControlTiming;
        private ToolStripStatusLabel toolStripStatusLabelPacketMissName;
        private ToolStripStatusLabel toolStripStatusLabelPacketMissValue;
        private ToolStripStatusLabel toolStripStatusLabelPacketDoubleName;
        private ToolStripStatusLabel toolStripStatusLabelPacketDoubleValue;
        private ToolStripButton toolStripButtonDualSide;
        private ToolStripButton toolStripButtonShowMinMax;
        private ToolStripStatusLabel toolStripStatusLabelMinName;
        private ToolStripStatusLabel toolStripStatusLabelMinValue;
        private ToolStripStatusLabel toolStripStatusLabelMaxName;
        private ToolStripStatusLabel toolStripStatusLabelMaxValue;
        private ToolStripLabel toolStripLabelColorIndicatorOverlapped2;
        private ToolStripLabel toolStripLabelColorIndicatorOverlapped1;
        private ToolStripLabel toolStripLabelColorIndicatorDuplicated;
        private ToolStripLabel toolStripLabelColorIndicatorNormal;
        private ToolStripLabel toolStripLabelColorIndicatorTitle;
        private ToolStripStatusLabel toolStripStatusLabelAvgName;
        private ToolStripStatusLabel toolStripStatusLabelAvgValue;
        private ToolStripLabel toolStripLabelSpace;

        /// <summary>
        /// Only stores the device and its EtherCAT connection here. Load then configures the chart
        /// and starts the timer, and the Start button launches the worker.
        /// </summary>
        public FormPacketTiming(DevicePOS device)
        {
            InitializeComponent();

            m_TargetDevice = device;
            // The device's Network must be a VCPComm_EtherCAT; otherwise the cast throws.
            m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;
            m_bRunningThread = false;
            threadMonitoring = null;
        }

        /// <summary>
        /// Builds the five constant lines, fixes both axis ranges and the point size, and starts
        /// the update timer when the device supports packet timing. Everything set here except the
        /// line titles and ranges is kept for the life of the form.
        /// </summary>
        private void FormPacketTiming_Load(object sender, EventArgs e)
        {
            // InitializeComponent assigns an XYDiagram to the chart, so this cast matches what the
            // designer code builds.
            DevExpress.XtraCharts.XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chartControlTiming.Diagram;
            // The lines added below are the only constant lines on the value axis. StartThread
            // later moves them and sets their visibility.
            diagram.AxisY.ConstantLines.Clear();

            // The min line puts its title below the line at the Near end and the max line puts its
            // title above it at the Far end, so the two titles do not collide when the lines are
            // close.
            m_lineMin = new ConstantLine();
            {
                m_lineMin.Title.Alignment = ConstantLineTitleAlignment.Near;
                m_lineMin.Title.ShowBelowLine = true;
                m_lineMin.Visible = false;
            }

            m_lineMax = new ConstantLine();
            {
                m_lineMax.Title.Alignment = ConstantLineTitleAlignment.Far;
                m_lineMax.Title.ShowBelowLine = false;
                m_lineMax.Visible = false;
            }

            // The titles set here for the three event lines are the DC ones. StartThread sets them
            // again for DC mode, and for SM event mode it blanks the first and gives the second
            // the SM event title.
            m_lineEventPrev = new ConstantLine();
            {
                m_lineEventPrev.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_PREVDC;
                m_lineEventPrev.Title.Alignment = ConstantLineTitleAlignment.Far;
                m_lineEventPrev.Title.ShowBelowLine = true;
                m_lineEventPrev.Color = Color.Black;
                m_lineEventPrev.LineStyle.Thickness = 3;
                m_lineEventPrev.Visible = false;
            }

            m_lineEventCurr = new ConstantLine();
            {
                m_lineEventCurr.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_CURRDC;
                m_lineEventCurr.Title.Alignment = ConstantLineTitleAlignment.Far;
                m_lineEventCurr.Color = Color.Black;
                m_lineEventCurr.LineStyle.Thickness = 3;
                m_lineEventCurr.Visible = false;
            }

            m_lineEventNext = new ConstantLine();
            {
                m_lineEventNext.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_NEXTDC;
                m_lineEventNext.Title.Alignment = ConstantLineTitleAlignment.Near;
                m_lineEventNext.Color = Color.Black;
                m_lineEventNext.LineStyle.Thickness = 3;
                m_lineEventNext.Visible = false;
            }

            // Rotated swaps the axes, so timing runs along the value axis and the 0 to 99 slot
            // index along the argument axis.
            diagram.Rotated = true;
            // All five lines mark values on the value axis, which holds the timing in
            // microseconds.
            diagram.AxisY.ConstantLines.Add(m_lineMin);
            diagram.AxisY.ConstantLines.Add(m_lineMax);
            diagram.AxisY.ConstantLines.Add(m_lineEventPrev);
            diagram.AxisY.ConstantLines.Add(m_lineEventCurr);
            diagram.AxisY.ConstantLines.Add(m_lineEventNext);

            // StartThread sets Reverse again for each run: true in DC mode and false in SM event
            // mode.
            diagram.AxisY.Reverse = true;
            // The default 1000us applies only until Start reads the device's cycle time.
            diagram.AxisY.VisualRange.SetMinMaxValues(0, m_nCycleTime);
            diagram.AxisY.VisualRange.SideMarginsValue = 0;
            diagram.AxisY.VisualRange.Auto = false;
            // Turning Auto off on both VisualRange and WholeRange pins the axis to the given
            // limits, so the scale does not follow the data.
            diagram.AxisY.WholeRange.SetMinMaxValues(0, m_nCycleTime);
            diagram.AxisY.WholeRange.Auto = false;
            diagram.AxisY.Tickmarks.MinorVisible = false;

            // The argument axis only spreads points across the 100 slots, so its labels are
            // hidden.
            diagram.AxisX.Visibility = DevExpress.Utils.DefaultBoolean.False;
            // The -15 to 115 range leaves margin around slot positions 0 to 99.
            diagram.AxisX.VisualRange.SetMinMaxValues(-15, 115);
            diagram.AxisX.VisualRange.Auto = false;

            diagram.AxisX.WholeRange.AutoSideMargins = false;
            diagram.AxisX.WholeRange.SideMarginsValue = 2;
            diagram.AxisX.WholeRange.SetMinMaxValues(-15, 115);
            diagram.AxisX.WholeRange.Auto = false;

            // The value labels get a "us" suffix, matching the microsecond units of m_nCycleTime
            // and of the plotted timing values.
            diagram.AxisY.Label.TextPattern = "{V}us";
            // Series[0] is the single point series created in InitializeComponent. Every plotted
            // point passes through it.
            Series series = chartControlTiming.Series[0];
            series.CrosshairEnabled = DevExpress.Utils.DefaultBoolean.False;
            ((PointSeriesView)series.View).PointMarkerOptions.Size = 4;

            // This makes the button match the initial m_bShowMinMax value of true.
            toolStripButtonShowMinMax.Checked = true;

            // When the command is unsupported the timer never starts, so the window neither plots
            // nor closes itself on disconnect.
            if (!m_EtherCAT.isCMD_Available_EtherCATPacketTiming)
            {
                toolStripButtonStart.Enabled = false;
                toolStripButtonStop.Enabled = false;

                MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_NOT_SUPPORT, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            timerUpdate.Start();
        }

        /// <summary>
        /// Stops the worker before the form goes away. StopThread may block this UI thread for up
        /// to one second while it joins.
        /// </summary>
        private void FormPacketTiming_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopThread();
        }

        /// <summary>
        /// Runs on the UI thread every 150ms. Apart from Start and Clear, only this handler and the
        /// update routines it calls change the chart.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            // Closing the form on disconnect also stops the worker through FormClosing.
            if (!m_TargetDevice.IsConnected())
            {
                Close();
                return;
            }

            // Points are drawn only while the worker runs. Entries left in the list after the
            // worker ends stay there until the next run's worker clears them.
            if (m_bRunningThread && m_lstDataPoints.Count > 0)
            {
                // The miss and overlapped labels are updated only in DC mode, because only the DC
                // branch of the worker reads those counters.
                if (m_bDCSyncMode)
                {
                    UpdateTimingGraphDCSync();

                    // A label is rewritten only when the value differs from its backup. This
                    // avoids a text update on every tick, and setting a backup to uint.MaxValue
                    // forces the next write.
                    if (m_nPacketMissCountBackup != m_nPacketMissCountValue)
                    {
                        m_nPacketMissCountBackup = m_nPacketMissCountValue;
                        toolStripStatusLabelPacketMissValue.Text = m_nPacketMissCountValue.ToString();
                    }

                    if (m_nPacketOverlappedCountBackup != m_nPacketOverlappedCountValue)
                    {
                        m_nPacketOverlappedCountBackup = m_nPacketOverlappedCountValue;
                        toolStripStatusLabelPacketDoubleValue.Text = m_nPacketOverlappedCountValue.ToString();
                    }
                }
                else
                {
                    UpdateTimingGraphSMEvent();
                }

                // Avg, min and max come from the device statistics in both modes. The worker reads
                // different subindexes for each mode but stores them in the same three fields.
                if (m_nPacketTimingDiffAvgBackup != m_nPacketTimingDiffAvg)
                {
                    m_nPacketTimingDiffAvgBackup = m_nPacketTimingDiffAvg;
                    toolStripStatusLabelAvgValue.Text = m_nPacketTimingDiffAvg.ToString();
                }
                if (m_nPacketTimingDiffMinBackup != m_nPacketTimingDiffMin)
                {
                    m_nPacketTimingDiffMinBackup = m_nPacketTimingDiffMin;
                    toolStripStatusLabelMinValue.Text = m_nPacketTimingDiffMin.ToString();
                }
                if (m_nPacketTimingDiffMaxBackup != m_nPacketTimingDiffMax)
                {
                    m_nPacketTimingDiffMaxBackup = m_nPacketTimingDiffMax;
                    toolStripStatusLabelMaxValue.Text = m_nPacketTimingDiffMax.ToString();
                }
            }

            // This restores the buttons when the worker ended by itself, for example after ten
            // empty reads.
            if (!m_bRunningThread && toolStripButtonStart.Enabled == false)
            {
                // This branch also runs after the Stop button, because StopThread only clears the
                // flag and leaves the button states for this tick to restore.
                toolStripButtonStart.Enabled = true;
                toolStripButtonStop.Enabled = false;
                toolStripButtonDualSide.Enabled = true;
            }
        }

        private void toolStripButtonStart_Click(object sender, EventArgs e)
        {
            // StartThread does nothing when a worker is already running, so repeated clicks are
            // harmless.
            StartThread();
        }

        private void toolStripButtonStop_Click(object sender, EventArgs e)
        {
            // If no worker exists this only clears the flag. Otherwise the UI thread waits up to
            // one second for the worker to finish.
            StopThread();
        }

        /// <summary>
        /// Sends a reset write to the device, then empties the chart and the local counters. The
        /// worker keeps running, and entries still queued in m_lstDataPoints are drawn on the next
        /// tick.
        /// </summary>
        private void toolStripButtonClear_Click(object sender, EventArgs e)
        {
            ushort errorCode;
            byte[] bytePacketData = new byte[] { 0x63, 0x6C, 0x72, 0x00 }; // "clr"

            // The chart and counters below are reset whether or not this write succeeds.
            m_EtherCAT.Comm.Command_ECAT_WriteObjectBuffer(0x2023, 0x01, bytePacketData, (ushort)bytePacketData.Length, out errorCode, 50u);

            // Only the series is emptied. m_seriesPntIndex keeps its value, so points are appended
            // again until the series length catches up with the index.
            chartControlTiming.Series[0].Points.Clear();

            // These sentinel values guarantee that the next drawn batch moves both lines, so the
            // min and max labels stay blank until then.
            m_lineMin.AxisValue = Int32.MaxValue;
            m_lineMax.AxisValue = Int32.MinValue;
            // The lines stay visible only while a worker is running and min/max display is on.
            // When stopped, the next Start decides their visibility.
            m_lineMin.Visible = m_lineMax.Visible = m_bShowMinMax && m_bRunningThread;

            toolStripStatusLabelMinValue.Text = string.Empty;
            toolStripStatusLabelMaxValue.Text = string.Empty;

            m_nPacketDelayMark = 0;

            // These counters are zeroed locally. The worker overwrites them with device values at
            // its next once-a-second read, and the MaxValue backups make the next tick rewrite the
            // labels.
            m_nPacketMissCountValue = 0;
            m_nPacketMissCountBackup = uint.MaxValue;
            m_nPacketOverlappedCountValue = 0;
            m_nPacketOverlappedCountBackup = uint.MaxValue;

            toolStripStatusLabelPacketMissValue.Text = string.Empty;
            toolStripStatusLabelPacketDoubleValue.Text = string.Empty;
        }

        /// <summary>
        /// Only the Checked state changes here. StartThread reads it into m_bShowTwoCycle, and the
        /// button is disabled while running.
        /// </summary>
        private void toolStripButtonDualSide_Click(object sender, EventArgs e)
        {
            toolStripButtonDualSide.Checked = !toolStripButtonDualSide.Checked;
        }

        /// <summary>
        /// Flips the min/max display: this method shows or hides the status labels, and shows or
        /// hides the lines while running.
        /// </summary>
        private void toolStripButtonShowMinMax_Click(object sender, EventArgs e)
        {
            toolStripButtonShowMinMax.Checked = !toolStripButtonShowMinMax.Checked;

            if (toolStripButtonShowMinMax.Checked)
            {
                m_bShowMinMax = true;
                // When stopped, only the labels reappear; StartThread applies m_bShowMinMax to the
                // lines.
                if (m_bRunningThread)
                {
                    m_lineMin.Visible = m_lineMax.Visible = true;
                }

                toolStripStatusLabelMinName.Visible = toolStripStatusLabelMinValue.Visible = true;
                toolStripStatusLabelMaxName.Visible = toolStripStatusLabelMaxValue.Visible = true;
            }
            else
            {
                m_bShowMinMax = false;
                // Turning the display off hides the lines at once, even while running. The update
                // routines keep moving the hidden lines, so they are current when shown again.
                m_lineMin.Visible = m_lineMax.Visible = false;

                toolStripStatusLabelMinName.Visible = toolStripStatusLabelMinValue.Visible = false;
                toolStripStatusLabelMaxName.Visible = toolStripStatusLabelMaxValue.Visible = false;
            }
        }

        /// <summary>
        /// Returns true only when the master is in OP state, the sync-mode and cycle-time objects
        /// read without error, and the cycle time is in range. Each failing check shows its own
        /// error box and returns false, so the out values are meaningful only on true.
        /// </summary>
        private bool CheckMonitoringAvailable(out bool bDCSyncType, out uint nCycletime)
        {
            bDCSyncType = false;
            nCycletime = 0;

            // Check Master State
            if (m_EtherCAT.Status_ESM != (int)VCPComm_EtherCAT.ESM_STATUS.OP)
            {
                MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_NOT_OP, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Check Sync Mode & Cycle Time
            byte[] bytReadData;
            ushort nRetCode;

            // A read counts as failed when the call returns false or when the return code is
            // nonzero. On success the first two bytes are taken as the sync mode.
            if (!m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x1C32, 0x01, out bytReadData, out nRetCode) || nRetCode != 0)
            {
                MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_SYNCTYPE1, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Any sync mode other than DCSync is handled as SM event mode.
            bDCSyncType = BitConverter.ToUInt16(bytReadData, 0) == (int)ESM_SYNC_MODE.DCSync;

            // DC mode takes its cycle from subindex 0x0A; other modes take it from 0x02.
            if (bDCSyncType)
            {
                // This read and the one in the else branch differ only in subindex. Either failure
                // shows the same cycle-time message.
                if (!m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x1C32, 0x0A, out bytReadData, out nRetCode) || nRetCode != 0)
                {
                    MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_CYCLETIME, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                if (!m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x1C32, 0x02, out bytReadData, out nRetCode) || nRetCode != 0)
                {
                    MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_CYCLETIME, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // The object value is divided by 1000 to get the microseconds shown on the axis. A raw
            // 1000000 becomes 1000. Integer division drops any remainder.
            nCycletime = BitConverter.ToUInt32(bytReadData, 0) / 1000u;

            // Only cycles from 250us to 16000us are monitored. This also keeps m_nMaxPointCount
            // between 62 and 4000 and prevents division by zero.
            if (nCycletime < 250 || nCycletime > 16000)
            {
                MessageBox.Show(Properties.Resources.MESSAGE_PACKETTIMING_CYCLETIME, Properties.Resources.TITLE_ECAT_PACKET_TIMING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the device first and only then changes any UI or state. So a failed check
        /// leaves the buttons, chart and flags as they were.
        /// </summary>
        private void StartThread()
        {
            if (!m_bRunningThread)
            {
                uint nCycleTime;
                bool bDCSyncType;

                if (!CheckMonitoringAvailable(out bDCSyncType, out nCycleTime))
                {
                    return;
                }

                DevExpress.XtraCharts.XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chartControlTiming.Diagram;

                // Start is disabled here and re-enabled only by the timer tick once the running
                // flag is false again.
                toolStripButtonStart.Enabled = false;
                toolStripButtonStop.Enabled = true;
                // Two-cycle view is latched into m_bShowTwoCycle and the axis range is set only
                // here, so the toggle is locked while running.
                toolStripButtonDualSide.Enabled = false;

                // The mode and cycle time are copied into fields only after validation. The worker
                // and the update routines read these fields for the rest of the run.
                m_bDCSyncMode = bDCSyncType;
                m_nCycleTime = nCycleTime;
                // This is the ring size for m_nDisplayTime seconds of cycles. 1 * 1000000 / 1000us
                // gives 1000 points, 250us gives 4000, and 16000us gives 62.
                m_nMaxPointCount = (m_nDisplayTime * 1000000) / m_nCycleTime;
                m_bShowTwoCycle = toolStripButtonDualSide.Checked;

                // The ring restarts empty: the series is cleared here and m_seriesPntIndex is
                // reset to 0 further down.
                chartControlTiming.Series[0].Points.Clear();

                if (m_bDCSyncMode)
                {
                    // In two-cycle view the range becomes symmetric around zero. For a 1000us
                    // cycle it runs from -1000 to 1000, which leaves room for points shifted back
                    // by one cycle.
                    diagram.AxisY.Reverse = true;

                    if (m_bShowTwoCycle)
                    {
                        diagram.AxisY.VisualRange.SetMinMaxValues(-m_nCycleTime, m_nCycleTime);
                        diagram.AxisY.WholeRange.SetMinMaxValues(-m_nCycleTime, m_nCycleTime);
                    }
                    else
                    {
                        diagram.AxisY.VisualRange.SetMinMaxValues(0, m_nCycleTime);
                        diagram.AxisY.WholeRange.SetMinMaxValues(0, m_nCycleTime);
                    }

                    m_lineEventPrev.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_PREVDC;
                    // The DC event lines sit one unit inside the cycle ends; for a 1000us cycle
                    // they are at 999, 0 and -999. The -999 line is off the 0 to cycle range
                    // unless two-cycle view is on.
                    m_lineEventPrev.AxisValue = m_nCycleTime - 1;
                    m_lineEventPrev.Visible = true;

                    m_lineEventCurr.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_CURRDC;
                    m_lineEventCurr.AxisValue = 0;
                    m_lineEventCurr.Visible = true;

                    m_lineEventNext.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_NEXTDC;
                    m_lineEventNext.AxisValue = -(int)m_nCycleTime + 1;
                    m_lineEventNext.Visible = true;

                    toolStripButtonDualSide.Visible = true;
                    toolStripStatusLabelPacketMissName.Visible = true;
                    toolStripStatusLabelPacketMissValue.Visible = true;
                    toolStripStatusLabelPacketDoubleName.Visible = true;
                    toolStripStatusLabelPacketDoubleValue.Visible = true;
                }
                else
                {
                    // For a 1000us cycle this range is 0 to 2000, and the current-event line
                    // starts at 1000 until the first batch moves it.
                    diagram.AxisY.Reverse = false;
                    // SM event mode uses a forward axis spanning two cycles, with the previous
                    // event at 0 and the current event starting at one cycle.
                    diagram.AxisY.VisualRange.SetMinMaxValues(0, m_nCycleTime * 2);
                    diagram.AxisY.WholeRange.SetMinMaxValues(0, m_nCycleTime * 2);

                    m_lineEventPrev.Title.Text = string.Empty;
                    m_lineEventPrev.AxisValue = 0;
                    m_lineEventPrev.Visible = true;

                    m_lineEventCurr.Title.Text = Properties.Resources.KEYWORD_ECATPACKET_CURRSMEVENT;
                    m_lineEventCurr.AxisValue = m_nCycleTime;
                    m_lineEventCurr.Visible = true;

                    m_lineEventNext.Visible = false;

                    // The dual-side button and the miss and overlapped labels are hidden in SM
                    // event mode, because that mode has no overlap shift and the worker reads no
                    // such counters there.
                    toolStripButtonDualSide.Visible = false;
                    toolStripStatusLabelPacketMissName.Visible = false;
                    toolStripStatusLabelPacketMissValue.Visible = false;
                    toolStripStatusLabelPacketDoubleName.Visible = false;
                    toolStripStatusLabelPacketDoubleValue.Visible = false;
                }

                // With the index at 0, the first write advances it to 1 before a point is placed.
                m_seriesPntIndex = 0;

                m_lineMin.AxisValue = Int32.MaxValue;
                m_lineMax.AxisValue = Int32.MinValue;
                // The lines start at sentinel values and are hidden unless min/max display is on.
                m_lineMin.Visible = m_lineMax.Visible = m_bShowMinMax;

                // Any delay marking left over from an earlier run is dropped.
                m_nPacketDelayMark = 0;

                m_nPacketMissCountBackup = uint.MaxValue;
                m_nPacketOverlappedCountBackup = uint.MaxValue;

                toolStripStatusLabelPacketMissValue.Text = string.Empty;
                toolStripStatusLabelPacketDoubleValue.Text = string.Empty;

                // All five backups are reset and the labels blanked, so the first tick with data
                // writes every label.
                m_nPacketTimingDiffAvgBackup = uint.MaxValue;
                m_nPacketTimingDiffMinBackup = uint.MaxValue;
                m_nPacketTimingDiffMaxBackup = uint.MaxValue;

                toolStripStatusLabelAvgValue.Text = string.Empty;
                toolStripStatusLabelMinValue.Text = string.Empty;
                toolStripStatusLabelMaxValue.Text = string.Empty;

                // The flag must be true before the thread starts, because the worker's main loop
                // exits as soon as it reads false.
                m_bRunningThread = true;

                threadMonitoring = new Thread(thrReadPacketTiming) { Name = "threadMonitoring", IsBackground = true };
                // This is a background thread, so it does not keep the process alive if the form
                // goes away without stopping it.
                threadMonitoring.Start();
            }
        }

        /// <summary>
        /// Clearing the flag first lets the worker's loop end on its next check. The method is safe
        /// to call when nothing is running, since it then only clears the flag.
        /// </summary>
        private void StopThread()
        {
            m_bRunningThread = false;

            if (threadMonitoring != null)
            {
                // This waits up to one second. The worker checks the flag after each 5ms sleep and
                // one read pass.
                if (!threadMonitoring.Join(1000))
                {
                    threadMonitoring.Abort();
                }

                // Dropping the reference lets the next StartThread create a new thread.
                threadMonitoring = null;
            }
        }

        /// <summary>
        /// The worker body. It reuses one ECATPacketTimingData across calls and keeps two counters
        /// across batches: countZero counts consecutive empty reads and countPosX holds the current
        /// 0 to 99 slot.
        /// </summary>
        private void thrReadPacketTiming()
        {
            ECATPacketTimingData packetTimingData = new ECATPacketTimingData();

            DateTime dateTime;
            int countZero = 0;
            int countPosX = 0;

            // Leftover entries from an earlier run are dropped before new data arrives.
            lock (m_lstDataPoints)
            {
                m_lstDataPoints.Clear();
            }

            // Reads are discarded for about 20 cycles so buffered timing from before Start is not
            // plotted. A 1000us cycle gives 20ms; a 250us cycle gives 5ms.
            dateTime = DateTime.Now.AddMilliseconds(m_nCycleTime * 20 / 1000);
            while (DateTime.Now < dateTime)
            {
                // Results during warm-up are thrown away; the call is used only to drain data
                // buffered before Start.
                m_EtherCAT.Comm.Command_ECAT_GetPacketTiming(ref packetTimingData);
            }

            // The first statistics poll happens one second after the warm-up ends.
            dateTime = DateTime.Now.AddSeconds(1);
            while (m_bRunningThread)
            {
                // The 5ms sleep sets the polling rate. It also bounds how long StopThread waits
                // between the worker's checks of the flag.
                Thread.Sleep(5);

                // Statistics are polled once a second rather than every 5ms pass. A failed read
                // keeps the previous value.
                if (dateTime < DateTime.Now)
                {
                    byte[] bytReadData;
                    ushort nRetCode;

                    // DC mode reads five statistics, subindexes 0x08 to 0x0C, including the miss
                    // and overlapped counters. SM event mode reads only avg, min and max, from
                    // subindexes 0x0F to 0x11.
                    if (m_bDCSyncMode)
                    {
                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x08, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            // The counters are read as 16-bit values, so they never equal the
                            // uint.MaxValue sentinels, and the first tick after a reset always
                            // updates the labels.
                            m_nPacketMissCountValue = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x09, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketOverlappedCountValue = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x0A, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffAvg = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x0B, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffMin = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x0C, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffMax = BitConverter.ToUInt16(bytReadData, 0);
                        }
                    }
                    else
                    {
                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x0F, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffAvg = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x10, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffMin = BitConverter.ToUInt16(bytReadData, 0);
                        }

                        if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(0x2023, 0x11, out bytReadData, out nRetCode) && nRetCode == 0)
                        {
                            m_nPacketTimingDiffMax = BitConverter.ToUInt16(bytReadData, 0);
                        }
                    }

                    // The next poll is scheduled from now, so a slow set of reads pushes later
                    // polls back rather than bunching them up.
                    dateTime = DateTime.Now.AddSeconds(1);
                }

                // This fills packetTimingData in place. nTimingDataCount tells how many entries of
                // TimingData are valid for this pass.
                m_EtherCAT.Comm.Command_ECAT_GetPacketTiming(ref packetTimingData);

                // Ten consecutive empty reads, each at least 5ms apart, end the thread. The thread
                // then clears the running flag so the timer re-enables Start.
                if (packetTimingData.nTimingDataCount <= 0)
                {
                    if (++countZero >= 10)
                    {
                        break;
                    }
                    continue;
                }

                // Any non-empty read restarts the empty-read count, so only an unbroken run of ten
                // empty reads ends the thread.
                if (countZero != 0)
                {
                    countZero = 0;
                }

                // The backlog is capped at twice the ring size. While the UI has not drained it,
                // whole batches are dropped, but the loop keeps polling so the empty-read count
                // stays current.
                if (m_lstDataPoints.Count > m_nMaxPointCount * 2)
                {
                    continue;
                }

                if (m_bDCSyncMode)
                {
                    // Entries are taken in order until the count is reached or an empty entry is
                    // found.
                    for (uint n = 0; n < packetTimingData.nTimingDataCount; n++)
                    {
                        ECATPacketTimingData.TIMING_DATA data = packetTimingData.TimingData[n];
                        if (data.IsEmpty)
                        {
                            break;
                        }

                        // X slots count down from 99 to 0 and wrap. Every entry, including
                        // duplicated markers and unhandled types, uses up a slot.
                        if (--countPosX < 0)
                        {
                            countPosX = 99;
                        }

                        switch (data.nType)
                        {
                            case (int)ECATPacketTimingData.TIMING_DATA.eTYPE.DCSYNC_NORMAL:
                                lock (m_lstDataPoints)
                                {
                                    // A normal entry becomes a single-value point whose y1 is the
                                    // sync difference.
                                    m_lstDataPoints.Add(new DATA_POINT(countPosX, (int)data.nSyncDiff));
                                }
                                break;

                            case (int)ECATPacketTimingData.TIMING_DATA.eTYPE.DCSYNC_DUPLICATED:
                                lock (m_lstDataPoints)
                                {
                                    // The marker carries no position. Its only effect is to start
                                    // the delay colouring in UpdateTimingGraphDCSync.
                                    m_lstDataPoints.Add(new DATA_POINT { count = 0 });
                                }
                                break;

                            case (int)ECATPacketTimingData.TIMING_DATA.eTYPE.DCSYNC_OVERLAPPED:
                                lock (m_lstDataPoints)
                                {
                                    // An overlapped entry keeps both the sync difference and the
                                    // sync difference plus event difference. The update routine
                                    // draws the two as separate points in the same slot.
                                    m_lstDataPoints.Add(new DATA_POINT(countPosX, (int)data.nSyncDiff, data.nSyncDiff + data.uEventDiff));
                                }
                                break;

                            // Other entry types add nothing, but they have already advanced
                            // countPosX, which leaves a gap in the slot sequence.
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    for (uint n = 0; n < packetTimingData.nTimingDataCount; n++)
                    {
                        ECATPacketTimingData.TIMING_DATA data = packetTimingData.TimingData[n];
                        // In SM event mode the batch ends at the first empty or non-SYNC_EVENT
                        // entry. y1 is the full delay and y2 is the event offset.
                        if (data.IsEmpty || data.nType != (int)ECATPacketTimingData.TIMING_DATA.eTYPE.SYNC_EVENT)
                        {
                            break;
                        }

                        // The slot countdown is the same as in DC mode. Because countPosX persists
                        // across batches, positions continue from where the previous batch
                        // stopped.
                        if (--countPosX < 0)
                        {
                            countPosX = 99;
                        }
                        lock (m_lstDataPoints)
                        {
                            m_lstDataPoints.Add(new DATA_POINT(countPosX, (int)(data.nSyncDiff + data.uEventDiff), (int)data.uEventDiff));
                        }
                    }
                }
            }

            // Clearing the flag here lets the timer tick restore the Start, Stop and dual-side
            // buttons.
            m_bRunningThread = false;
        }

        /// <summary>
        /// Draws the queued DC entries into the point ring, colours them by their state, and moves
        /// the min and max lines outward when the batch goes beyond them. It runs on the UI thread
        /// and removes exactly the entries it drew.
        /// </summary>
        private void UpdateTimingGraphDCSync()
        {
            Series series = chartControlTiming.Series[0];
            int minValue = Int32.MaxValue;
            int maxValue = Int32.MinValue;
            // This is the offset subtracted from delayed and overlapped points. It is zero in
            // single-cycle view, so those points are recoloured but not moved.
            int cycleTime = m_bShowTwoCycle ? (int)m_nCycleTime : 0;

            // This is a snapshot of the count. The worker may append while the loop runs; only the
            // snapshot is drawn and then removed, so later entries wait for the next tick.
            var count = m_lstDataPoints.Count;

            // BeginUpdate and EndUpdate group all point changes so the chart redraws once per
            // batch instead of once per point.
            chartControlTiming.Series.BeginUpdate();

            for (int i = 0; i < count; i++)
            {
                // This stops early if the list shrank under the loop. count is cut to what was
                // actually drawn, so RemoveRange removes only those entries.
                if (i >= m_lstDataPoints.Count)
                {
                    count = i;
                    break;
                }

                DATA_POINT dp;
                lock (m_lstDataPoints)
                {
                    dp = m_lstDataPoints[i];
                }

                switch (dp.count)
                {
                    case 0:
                        // A duplicated marker makes the next 10 normal points draw in OrangeRed,
                        // shifted back by one cycle when two-cycle view is on. An overlapped entry
                        // cancels any remaining count.
                        m_nPacketDelayMark = 10;
                        break;
                    case 1:
                        {
                            // The ring index wraps at m_nMaxPointCount. Points are appended while
                            // the series is shorter than the ring and reused in place afterwards,
                            // so the series never holds more than m_nMaxPointCount points. For a
                            // 1000us cycle the chart keeps the last 1000 samples.
                            m_seriesPntIndex = ((m_seriesPntIndex + 1) >= m_nMaxPointCount) ? 0 : (m_seriesPntIndex + 1);

                            // A reused point is changed in place. A new point is created with one
                            // value slot and is added only after its fields are set.
                            SeriesPoint point = (m_seriesPntIndex < series.Points.Count) ? series.Points[m_seriesPntIndex] : new SeriesPoint(0, new double[1]);
                            if (m_nPacketDelayMark == 0)
                            {
                                point.NumericalArgument = dp.x;
                                point.Values[0] = dp.y1;
                                point.Color = Color.LightGray;
                            }
                            else
                            {
                                point.NumericalArgument = dp.x;
                                // Example: with a 1000us cycle in two-cycle view, a delayed point
                                // with y1 = 300 is plotted at -700.
                                point.Values[0] = dp.y1 - cycleTime;
                                point.Color = Color.OrangeRed;
                                m_nPacketDelayMark--;
                            }

                            if (m_seriesPntIndex >= series.Points.Count)
                            {
                                series.Points.Add(point);
                            }

                            // The min and max track the unshifted y1, so the lines show the raw
                            // timing even when the point itself was drawn one cycle back.
                            if (minValue > dp.y1)
                            {
                                minValue = dp.y1;
                            }
                            if (maxValue < dp.y1)
                            {
                                maxValue = dp.y1;
                            }
                        }
                        break;
                    // An overlapped entry takes two ring slots. The first holds y1: DodgerBlue if
                    // a delay mark is pending, otherwise OrangeRed and shifted. The second holds
                    // y2 (sync diff plus event diff), shifted and Purple.
                    case 2:
                        {
                            // An overlapped pair advances the ring index twice. With a ring of
                            // 1000, a batch of 500 pairs fills the whole ring.
                            m_seriesPntIndex = ((m_seriesPntIndex + 1) >= m_nMaxPointCount) ? 0 : (m_seriesPntIndex + 1);

                            SeriesPoint point = (m_seriesPntIndex < series.Points.Count) ? series.Points[m_seriesPntIndex] : new SeriesPoint(0, new double[1]);
                            if (m_nPacketDelayMark == 0)
                            {
                                point.NumericalArgument = dp.x;
                                point.Values[0] = dp.y1 - cycleTime;
                                point.Color = Color.OrangeRed;
                            }
                            else
                            {
                                point.NumericalArgument = dp.x;
                                point.Values[0] = dp.y1;
                                point.Color = Color.DodgerBlue;
                            }

                            if (m_seriesPntIndex >= series.Points.Count)
                            {
                                series.Points.Add(point);
                            }

                            m_seriesPntIndex = ((m_seriesPntIndex + 1) >= m_nMaxPointCount) ? 0 : (m_seriesPntIndex + 1);

                            SeriesPoint point2 = (m_seriesPntIndex < series.Points.Count) ? series.Points[m_seriesPntIndex] : new SeriesPoint(0, new double[1]);
                            point2.NumericalArgument = dp.x;
                            // Example: with y2 = 1200 and a 1000us cycle in two-cycle view, the
                            // second point is plotted at 200. In single-cycle view it stays at
                            // 1200.
                            point2.Values[0] = dp.y2 - cycleTime;
                            point2.Color = Color.Purple;

                            if (m_seriesPntIndex >= series.Points.Count)
                            {
                                series.Points.Add(point2);
                            }

                            m_nPacketDelayMark = 0;
                            // The pair feeds the minimum with y1 and the maximum with y2, which is
                            // the larger value whenever the event difference is positive.
                            if (minValue > dp.y1)
                            {
                                minValue = dp.y1;
                            }
                            if (maxValue < dp.y2)
                            {
                                maxValue = dp.y2;
                            }
                        }
                        break;
                }
            }

            chartControlTiming.Series.EndUpdate();

            lock (m_lstDataPoints)
            {
                // The worker only appends to the end of the list, so removing the drawn prefix
                // leaves the undrawn entries at the front for the next tick.
                m_lstDataPoints.RemoveRange(0, count);
            }

            // The min and max lines only ever widen. They were reset to Int32.MaxValue and
            // Int32.MinValue, so the first batch always moves them. A batch holding only
            // duplicated markers leaves them unchanged.
            if ((int)(double)m_lineMin.AxisValue > minValue)
            {
                m_lineMin.AxisValue = minValue;
                m_lineMin.Title.Text = toolStripStatusLabelMinValue.Text = string.Format("{0}us", minValue);
            }

            if ((int)(double)m_lineMax.AxisValue < maxValue)
            {
                m_lineMax.AxisValue = maxValue;
                m_lineMax.Title.Text = maxValue.ToString();
                m_lineMax.Title.Text = toolStripStatusLabelMaxValue.Text = string.Format("{0}us", maxValue);
            }
        }

        /// <summary>
        /// The SM event version of the ring update. Every entry is a LightGray single point at y1
        /// with no delay colouring, and the current-event line is moved to the event offset of the
        /// last entry drawn.
        /// </summary>
        private void UpdateTimingGraphSMEvent()
        {
            Series series = chartControlTiming.Series[0];
            int minValue = Int32.MaxValue;
            int maxValue = Int32.MinValue;
            uint eventValue = m_nCycleTime;

            var count = m_lstDataPoints.Count;

            chartControlTiming.Series.BeginUpdate();

            for (int i = 0; i < count; i++)
            {
                if (i >= m_lstDataPoints.Count)
                {
                    count = i;
                    break;
                }

                DATA_POINT dp;
                lock (m_lstDataPoints)
                {
                    dp = m_lstDataPoints[i];
                }

                // The ring index wraps the same way as in DC mode, so switching modes between runs
                // keeps the same series-length limit.
                m_seriesPntIndex = ((m_seriesPntIndex + 1) >= m_nMaxPointCount) ? 0 : (m_seriesPntIndex + 1);

                SeriesPoint point = (m_seriesPntIndex < series.Points.Count) ? series.Points[m_seriesPntIndex] : new SeriesPoint(0, new double[1]);
                point.NumericalArgument = dp.x;
                point.Values[0] = dp.y1;
                point.Color = Color.LightGray;

                if (m_seriesPntIndex >= series.Points.Count)
                {
                    series.Points.Add(point);
                }

                if (minValue > dp.y1)
                {
                    minValue = dp.y1;
                }
                if (maxValue < dp.y1)
                {
                    maxValue = dp.y1;
                }

                // The current-event line follows the last point's event offset. With no points it
                // stays at the cycle time.
                eventValue = (uint)dp.y2;
            }

            chartControlTiming.Series.EndUpdate();

            lock (m_lstDataPoints)
            {
                m_lstDataPoints.RemoveRange(0, count);
            }

            // These comparisons are the same as in the DC routine, so the lines only widen within
            // a run.
            if ((int)(double)m_lineMin.AxisValue > minValue)
            {
                m_lineMin.AxisValue = minValue;
                m_lineMin.Title.Text = toolStripStatusLabelMinValue.Text = string.Format("{0}us", minValue);
            }

            if ((int)(double)m_lineMax.AxisValue < maxValue)
            {
                m_lineMax.AxisValue = maxValue;
                m_lineMax.Title.Text = maxValue.ToString();
                m_lineMax.Title.Text = toolStripStatusLabelMaxValue.Text = string.Format("{0}us", maxValue);
            }

            // This runs even for an empty batch, which puts the line back at the cycle time.
            m_lineEventCurr.AxisValue = eventValue;
        }

        /// <summary>
        /// Disposes the component container, which owns timerUpdate. Stopping the worker is left to
        /// FormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, status bar and chart, and applies layout and text from the form's
        /// resources. It also wires Load, FormClosing, the button clicks and the 150ms timer tick.
        /// The chart gets a single point series with the legend hidden; the colour legend labels
        /// are right-aligned images on the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPacketTiming));
            DevExpress.XtraCharts.XYDiagram xyDiagram = new DevExpress.XtraCharts.XYDiagram();
            DevExpress.XtraCharts.Series series = new DevExpress.XtraCharts.Series();
            DevExpress.XtraCharts.PointSeriesView pointSeriesView = new DevExpress.XtraCharts.PointSeriesView();
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.toolStripChartControl = new ToolStrip();
            this.toolStripButtonStart = new ToolStripButton();
            this.toolStripButtonStop = new ToolStripButton();
            this.toolStripButtonClear = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButtonShowMinMax = new ToolStripButton();
            this.toolStripButtonDualSide = new ToolStripButton();
            this.toolStripLabelColorIndicatorOverlapped2 = new ToolStripLabel();
            this.toolStripLabelColorIndicatorOverlapped1 = new ToolStripLabel();
            this.toolStripLabelColorIndicatorDuplicated = new ToolStripLabel();
            this.toolStripLabelColorIndicatorNormal = new ToolStripLabel();
            this.toolStripLabelColorIndicatorTitle = new ToolStripLabel();
            this.statusStripChartControl = new StatusStrip();
            this.toolStripStatusLabelPacketMissName = new ToolStripStatusLabel();
            this.toolStripStatusLabelPacketMissValue = new ToolStripStatusLabel();
            this.toolStripStatusLabelPacketDoubleName = new ToolStripStatusLabel();
            this.toolStripStatusLabelPacketDoubleValue = new ToolStripStatusLabel();
            this.toolStripStatusLabelAvgName = new ToolStripStatusLabel();
            this.toolStripStatusLabelAvgValue = new ToolStripStatusLabel();
            this.toolStripStatusLabelMinName = new ToolStripStatusLabel();
            this.toolStripStatusLabelMinValue = new ToolStripStatusLabel();
            this.toolStripStatusLabelMaxName = new ToolStripStatusLabel();
            this.toolStripStatusLabelMaxValue = new ToolStripStatusLabel();
            this.chartControlTiming = new DevExpress.XtraCharts.ChartControl();
            this.toolStripLabelSpace = new ToolStripLabel();
            this.toolStripChartControl.SuspendLayout();
            this.statusStripChartControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartControlTiming)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xyDiagram)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(series)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pointSeriesView)).BeginInit();
            this.SuspendLayout();
            // 
            // timerUpdate
            // 
            this.timerUpdate.Interval = 150;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // toolStripChartControl
            // 
            this.toolStripChartControl.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStripChartControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonStart,
            this.toolStripButtonStop,
            this.toolStripButtonClear,
            this.toolStripSeparator1,
            this.toolStripButtonShowMinMax,
            this.toolStripButtonDualSide,
            this.toolStripLabelSpace,
            this.toolStripLabelColorIndicatorOverlapped2,
            this.toolStripLabelColorIndicatorOverlapped1,
            this.toolStripLabelColorIndicatorDuplicated,
            this.toolStripLabelColorIndicatorNormal,
            this.toolStripLabelColorIndicatorTitle});
            resources.ApplyResources(this.toolStripChartControl, "toolStripChartControl");
            this.toolStripChartControl.Name = "toolStripChartControl";
            // 
            // toolStripButtonStart
            // 
            this.toolStripButtonStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStart.Image = global::OptionEtherCAT.Properties.Resources.Icon_MonitorStart;
            resources.ApplyResources(this.toolStripButtonStart, "toolStripButtonStart");
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Click += new System.EventHandler(this.toolStripButtonStart_Click);
            // 
            // toolStripButtonStop
            // 
            this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStop.Image = global::OptionEtherCAT.Properties.Resources.Icon_MonitorStop;
            resources.ApplyResources(this.toolStripButtonStop, "toolStripButtonStop");
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Click += new System.EventHandler(this.toolStripButtonStop_Click);
            // 
            // toolStripButtonClear
            // 
            this.toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClear.Image = global::OptionEtherCAT.Properties.Resources.Icon_MonitorReset;
            resources.ApplyResources(this.toolStripButtonClear, "toolStripButtonClear");
            this.toolStripButtonClear.Name = "toolStripButtonClear";
            this.toolStripButtonClear.Click += new System.EventHandler(this.toolStripButtonClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripButtonShowMinMax
            // 
            this.toolStripButtonShowMinMax.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowMinMax.Image = global::OptionEtherCAT.Properties.Resources.Icon_MonitorMinMax;
            resources.ApplyResources(this.toolStripButtonShowMinMax, "toolStripButtonShowMinMax");
            this.toolStripButtonShowMinMax.Name = "toolStripButtonShowMinMax";
            this.toolStripButtonShowMinMax.Click += new System.EventHandler(this.toolStripButtonShowMinMax_Click);
            // 
            // toolStripButtonDualSide
            // 
            this.toolStripButtonDualSide.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDualSide.Image = global::OptionEtherCAT.Properties.Resources.Icon_MonitorDual;
            resources.ApplyResources(this.toolStripButtonDualSide, "toolStripButtonDualSide");
            this.toolStripButtonDualSide.Name = "toolStripButtonDualSide";
            this.toolStripButtonDualSide.Click += new System.EventHandler(this.toolStripButtonDualSide_Click);
            // 
            // toolStripLabelColorIndicatorOverlapped2
            // 
            this.toolStripLabelColorIndicatorOverlapped2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelColorIndicatorOverlapped2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabelColorIndicatorOverlapped2.Image = global::OptionEtherCAT.Properties.Resources.Image_Packet_Overlap2;
            resources.ApplyResources(this.toolStripLabelColorIndicatorOverlapped2, "toolStripLabelColorIndicatorOverlapped2");
            this.toolStripLabelColorIndicatorOverlapped2.Name = "toolStripLabelColorIndicatorOverlapped2";
            // 
            // toolStripLabelColorIndicatorOverlapped1
            // 
            this.toolStripLabelColorIndicatorOverlapped1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelColorIndicatorOverlapped1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabelColorIndicatorOverlapped1.Image = global::OptionEtherCAT.Properties.Resources.Image_Packet_Overlap1;
            resources.ApplyResources(this.toolStripLabelColorIndicatorOverlapped1, "toolStripLabelColorIndicatorOverlapped1");
            this.toolStripLabelColorIndicatorOverlapped1.Name = "toolStripLabelColorIndicatorOverlapped1";
            // 
            // toolStripLabelColorIndicatorDuplicated
            // 
            this.toolStripLabelColorIndicatorDuplicated.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelColorIndicatorDuplicated.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabelColorIndicatorDuplicated.Image = global::OptionEtherCAT.Properties.Resources.Image_Packet_Delay;
            resources.ApplyResources(this.toolStripLabelColorIndicatorDuplicated, "toolStripLabelColorIndicatorDuplicated");
            this.toolStripLabelColorIndicatorDuplicated.Name = "toolStripLabelColorIndicatorDuplicated";
            // 
            // toolStripLabelColorIndicatorNormal
            // 
            this.toolStripLabelColorIndicatorNormal.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelColorIndicatorNormal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabelColorIndicatorNormal.Image = global::OptionEtherCAT.Properties.Resources.Image_Packet_Normal;
            resources.ApplyResources(this.toolStripLabelColorIndicatorNormal, "toolStripLabelColorIndicatorNormal");
            this.toolStripLabelColorIndicatorNormal.Name = "toolStripLabelColorIndicatorNormal";
            // 
            // toolStripLabelColorIndicatorTitle
            // 
            this.toolStripLabelColorIndicatorTitle.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelColorIndicatorTitle.Name = "toolStripLabelColorIndicatorTitle";
            resources.ApplyResources(this.toolStripLabelColorIndicatorTitle, "toolStripLabelColorIndicatorTitle");
            // 
            // statusStripChartControl
            // 
            this.statusStripChartControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelPacketMissName,
            this.toolStripStatusLabelPacketMissValue,
            this.toolStripStatusLabelPacketDoubleName,
            this.toolStripStatusLabelPacketDoubleValue,
            this.toolStripStatusLabelAvgName,
            this.toolStripStatusLabelAvgValue,
            this.toolStripStatusLabelMinName,
            this.toolStripStatusLabelMinValue,
            this.toolStripStatusLabelMaxName,
            this.toolStripStatusLabelMaxValue});
            resources.ApplyResources(this.statusStripChartControl, "statusStripChartControl");
            this.statusStripChartControl.Name = "statusStripChartControl";
            // 
            // toolStripStatusLabelPacketMissName
            // 
            this.toolStripStatusLabelPacketMissName.Name = "toolStripStatusLabelPacketMissName";
            resources.ApplyResources(this.toolStripStatusLabelPacketMissName, "toolStripStatusLabelPacketMissName");
            // 
            // toolStripStatusLabelPacketMissValue
            // 
            resources.ApplyResources(this.toolStripStatusLabelPacketMissValue, "toolStripStatusLabelPacketMissValue");
            this.toolStripStatusLabelPacketMissValue.Name = "toolStripStatusLabelPacketMissValue";
            // 
            // toolStripStatusLabelPacketDoubleName
            // 
            this.toolStripStatusLabelPacketDoubleName.Name = "toolStripStatusLabelPacketDoubleName";
            resources.ApplyResources(this.toolStripStatusLabelPacketDoubleName, "toolStripStatusLabelPacketDoubleName");
            // 
            // toolStripStatusLabelPacketDoubleValue
            // 
            resources.ApplyResources(this.toolStripStatusLabelPacketDoubleValue, "toolStripStatusLabelPacketDoubleValue");
            this.toolStripStatusLabelPacketDoubleValue.Name = "toolStripStatusLabelPacketDoubleValue";
            // 
            // toolStripStatusLabelAvgName
            // 
            this.toolStripStatusLabelAvgName.Name = "toolStripStatusLabelAvgName";
            resources.ApplyResources(this.toolStripStatusLabelAvgName, "toolStripStatusLabelAvgName");
            // 
            // toolStripStatusLabelAvgValue
            // 
            resources.ApplyResources(this.toolStripStatusLabelAvgValue, "toolStripStatusLabelAvgValue");
            this.toolStripStatusLabelAvgValue.Name = "toolStripStatusLabelAvgValue";
            // 
            // toolStripStatusLabelMinName
            // 
            this.toolStripStatusLabelMinName.Name = "toolStripStatusLabelMinName";
            resources.ApplyResources(this.toolStripStatusLabelMinName, "toolStripStatusLabelMinName");
            // 
            // toolStripStatusLabelMinValue
            // 
            resources.ApplyResources(this.toolStripStatusLabelMinValue, "toolStripStatusLabelMinValue");
            this.toolStripStatusLabelMinValue.Name = "toolStripStatusLabelMinValue";
            // 
            // toolStripStatusLabelMaxName
            // 
            this.toolStripStatusLabelMaxName.Name = "toolStripStatusLabelMaxName";
            resources.ApplyResources(this.toolStripStatusLabelMaxName, "toolStripStatusLabelMaxName");
            // 
            // toolStripStatusLabelMaxValue
            // 
            resources.ApplyResources(this.toolStripStatusLabelMaxValue, "toolStripStatusLabelMaxValue");
            this.toolStripStatusLabelMaxValue.Name = "toolStripStatusLabelMaxValue";
            // 
            // chartControlTiming
            // 
            xyDiagram.AxisX.VisibleInPanesSerializable = "-1";
            xyDiagram.AxisY.VisibleInPanesSerializable = "-1";
            xyDiagram.DefaultPane.BorderVisible = false;
            this.chartControlTiming.Diagram = xyDiagram;
            resources.ApplyResources(this.chartControlTiming, "chartControlTiming");
            this.chartControlTiming.Legend.Name = "Default Legend";
            this.chartControlTiming.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
            this.chartControlTiming.Name = "chartControlTiming";
            resources.ApplyResources(series, "series1");
            series.View = pointSeriesView;
            this.chartControlTiming.SeriesSerializable = new DevExpress.XtraCharts.Series[] {
        series};
            // 
            // toolStripLabelSpace
            // 
            this.toolStripLabelSpace.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabelSpace.Name = "toolStripLabelSpace";
            resources.ApplyResources(this.toolStripLabelSpace, "toolStripLabelSpace");
            // 
            // FormPacketTiming
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.chartControlTiming);
            this.Controls.Add(this.statusStripChartControl);
            this.Controls.Add(this.toolStripChartControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FormPacketTiming";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPacketTiming_FormClosing);
            this.Load += new System.EventHandler(this.FormPacketTiming_Load);
            this.toolStripChartControl.ResumeLayout(false);
            this.toolStripChartControl.PerformLayout();
            this.statusStripChartControl.ResumeLayout(false);
            this.statusStripChartControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(xyDiagram)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pointSeriesView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(series)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chartControlTiming)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
