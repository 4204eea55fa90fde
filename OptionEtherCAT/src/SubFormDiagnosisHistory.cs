/*
 * Reads the device's diagnosis history from its memory and shows it in a three-column list view.
 * Loading either runs directly or is handed to the EtherCAT object loading queue as a callback,
 * and it goes through DiagHistoryMapAnalyzer.LoadDiagHistory. That call finds the history area in
 * the device memory map, checks a header block and reads each stored item from a ring of slots.
 * UpdateDiagTable then rebuilds the rows from the cached m_DiagMap, filtered by three show flags
 * that the context menu toggles. Toggling a flag re-filters the cached data without reading the
 * device again.
 */
using DevExpress.XtraCharts;
using NetworkModule;
using OptionEtherCAT.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace OptionEtherCAT
{
    public class SubFormDiagnosisHistory : Form, ISubForm
    {
        private readonly DevicePOS m_TargetDevice;
        private readonly VCPComm_EtherCAT m_EtherCAT;

        /// <summary>
        /// Holds the result of the last load. It is replaced only while the device is connected,
        /// and it becomes null when the area, the memory read or the header check fails.
        /// </summary>
        private DiagHistoryMapAnalyzer m_DiagMap = null;

        private IContainer components = null;
        private ToolStripMenuItem menuitemDiagHistoryShowInfo;
        private ListView listViewDiagnosis;
        private ContextMenuStrip contextMenuStripDiagHistory;
        private ToolStripMenuItem menuitemDiagHistoryRefresh;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem menuitemDiagHistoryShow;
        private ToolStripMenuItem menuitemDiagHistoryShowWarning;
        private ToolStripMenuItem menuitemDiagHistoryShowError;

        /// <summary>
        /// These flags are the only filter state. The menu handlers flip them, the Opening handler
        /// mirrors them into the check marks, and UpdateDiagTable skips rows whose flag is false.
        /// </summary>
        private bool m_bShowDiagInfo = true;
        private bool m_bShowDiagWarning = true;
        private bool m_bShowDiagError = true;

        /// <summary>
        /// These are column indexes. COL_MSG (2) also serves as the count of extra subitems,
        /// because the item's own Text fills column 0.
        /// </summary>
        private enum DIAGNOSISVIEW_COLUMNS
        {
            COL_TYPE,
            COL_TIME,
            COL_MSG,
            MAX_COLS
        };

        public SubFormDiagnosisHistory(DevicePOS device)
        {
            InitializeComponent();

            m_TargetDevice = device;
            m_EtherCAT = m_TargetDevice.Network as VCPComm_EtherCAT;

            // DoubleBuffered is not public on ListView, so reflection sets it to cut flicker while
            // rows are rebuilt.
            listViewDiagnosis.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(listViewDiagnosis, true, null);

            listViewDiagnosis.View = View.Details;
            listViewDiagnosis.FullRowSelect = true;
            listViewDiagnosis.MultiSelect = false;
            // The image order must stay info, warning, error, because UpdateDiagTable uses the
            // message Type byte directly as ImageIndex.
            listViewDiagnosis.SmallImageList = new ImageList();
            listViewDiagnosis.SmallImageList.Images.AddRange(new Image[]{
                Resources.Icon_Message_Info,
                Resources.Icon_Message_Warning,
                Resources.Icon_Message_Error
            });
        }

        private void SubFormDiagnosisHistory_Load(object sender, EventArgs e)
        {
            // Column order here must match DIAGNOSISVIEW_COLUMNS, since cells are addressed by
            // those indexes.
            listViewDiagnosis.Columns.Clear();
            listViewDiagnosis.Columns.AddRange(new ColumnHeader[]{
                new ColumnHeader{ Text = Resources.KEYWORD_ECATDIAG_TYPE },
                new ColumnHeader{ Text = Resources.KEYWORD_ECATDIAG_TIME },
                new ColumnHeader{ Text = Resources.KEYWORD_ECATDIAG_MSG }
            });

            StartInitialLoading();
        }

        private void contextMenuStripDiagHistory_Opening(object sender, CancelEventArgs e)
        {
            menuitemDiagHistoryShowInfo.Checked = m_bShowDiagInfo;
            menuitemDiagHistoryShowWarning.Checked = m_bShowDiagWarning;
            menuitemDiagHistoryShowError.Checked = m_bShowDiagError;
        }

        private void menuitemDiagHistoryRefresh_Click(object sender, EventArgs e)
        {
            // The list is cleared first because UpdateDiagTable leaves it untouched when
            // disconnected or empty, so a refresh in that state shows nothing rather than stale
            // rows.
            listViewDiagnosis.Items.Clear();
            LoadDiagHistory();
        }

        private void menuitemDiagHistoryShowInfo_Click(object sender, EventArgs e)
        {
            // This rebuilds from the cached m_DiagMap, so filtering works without another device
            // read.
            m_bShowDiagInfo = !m_bShowDiagInfo;
            UpdateDiagTable();
        }

        private void menuitemDiagHistoryShowWarning_Click(object sender, EventArgs e)
        {
            m_bShowDiagWarning = !m_bShowDiagWarning;
            UpdateDiagTable();
        }

        private void menuitemDiagHistoryShowError_Click(object sender, EventArgs e)
        {
            m_bShowDiagError = !m_bShowDiagError;
            UpdateDiagTable();
        }

        public void StartInitialLoading()
        {
            // When connected, LoadDiagHistory is passed as a callback to the EtherCAT loading
            // queue instead of being called now.
            if (m_TargetDevice.IsConnected())
            {
                m_EtherCAT.ECATObjects.AddLoadingQueueObjectList(LoadDiagHistory);
            }
            else
            {
                LoadDiagHistory();
            }
        }

        public void CyclicUpdateViewData()
        {
        }

        /// <summary>
        /// If the device is disconnected, m_DiagMap keeps its old value, but UpdateDiagTable still
        /// shows nothing because it also checks the connection.
        /// </summary>
        private void LoadDiagHistory()
        {
            if (m_TargetDevice.IsConnected())
            {
                m_DiagMap = DiagHistoryMapAnalyzer.LoadDiagHistory(m_TargetDevice);
            }

            UpdateDiagTable();
        }

        private void UpdateDiagTable()
        {
            // Rows are rebuilt only when connected and at least one message exists. Otherwise the
            // current rows stay as they are.
            if (m_TargetDevice.IsConnected() && (m_DiagMap != null) && (m_DiagMap.DiagMessages.Count > 0))
            {
                List<DiagHistoryMapAnalyzer.DiagMessage> lstDiagMsgs = m_DiagMap.DiagMessages;
                Dictionary<UInt16, string> dicDiagCode = m_EtherCAT.ECATObjects.DiagnosisMessages;

                listViewDiagnosis.BeginUpdate();
                listViewDiagnosis.Items.Clear();

                DiagHistoryMapAnalyzer.DiagMessage objDiagMsg = null;

                List<ListViewItem> lstListViewItem = new List<ListViewItem>();

                for (int i = 0; i < lstDiagMsgs.Count; i++)
                {
                    // The loop walks from the end of DiagMessages. Since the analyzer reversed its
                    // read order, the slot read first from the device ends up in the top row.
                    objDiagMsg = lstDiagMsgs[lstDiagMsgs.Count - 1 - i];
                    if (objDiagMsg != null)
                    {
                        // Type 0 is info, 1 is warning and any value of 2 or more counts as error.
                        // The label below uses the same mapping.
                        if (((objDiagMsg.Type == 0) && !m_bShowDiagInfo) ||
                            ((objDiagMsg.Type == 1) && !m_bShowDiagWarning) ||
                            ((objDiagMsg.Type >= 2) && !m_bShowDiagError))
                            continue;

                        ListViewItem item = new ListViewItem();
                        // Adding two empty subitems gives three cells in total, so the later
                        // writes to COL_TIME and COL_MSG stay in range.
                        item.SubItems.AddRange(Enumerable.Repeat(string.Empty, (int)DIAGNOSISVIEW_COLUMNS.COL_MSG).ToArray());
                        item.ImageIndex = objDiagMsg.Type;

                        if (objDiagMsg.Type == 0)
                        {
                            item.Text = Resources.KEYWORD_ECATDIAG_INFO;
                        }
                        else if (objDiagMsg.Type == 1)
                        {
                            item.Text = Resources.KEYWORD_ECATDIAG_WARNING;
                        }
                        else
                        {
                            item.Text = Resources.KEYWORD_ECATDIAG_ERROR;
                        }

                        // Time is divided by 10^9, treating it as nanoseconds, and then cast to
                        // UInt32 seconds. Above 3650 days (315,360,000 s) it is shown as a local
                        // date counted from 2000-01-01. Below that it is shown as a duration, for
                        // example 90,061,000,000,000 becomes 90,061 s, which prints as
                        // "1.01:01:01". A value of zero shows "-".
                        if (objDiagMsg.Time != 0)
                        {
                            UInt32 Time = (UInt32)(objDiagMsg.Time / 1000000000);
                            if (Time > TimeSpan.FromDays(3650).TotalSeconds)
                            {
                                // A DateTime built this way has Unspecified kind, and ToLocalTime
                                // treats Unspecified as UTC before converting it.
                                DateTime dateTime = new DateTime(2000, 1, 1).AddSeconds(Time);
                                item.SubItems[(int)DIAGNOSISVIEW_COLUMNS.COL_TIME].Text = dateTime.ToLocalTime().ToString("G", System.Globalization.CultureInfo.CurrentUICulture);
                            }
                            else
                            {
                                TimeSpan ts = TimeSpan.FromSeconds(Time);
                                item.SubItems[(int)DIAGNOSISVIEW_COLUMNS.COL_TIME].Text = string.Format(Resources.MESSAGE_HISTORY_POR_TIMEFORMAT, ts.ToString(@"c"));
                            }
                        }
                        else
                        {
                            item.SubItems[(int)DIAGNOSISVIEW_COLUMNS.COL_TIME].Text = "-";
                        }

                        string strMessage = "";
                        if (dicDiagCode.ContainsKey(objDiagMsg.Msg))
                        {
                            strMessage = dicDiagCode[objDiagMsg.Msg];
                        }
                        // The code is printed as four hex digits. For example, 0x1A becomes
                        // "(0x001A)", followed by the dictionary text when there is a matching
                        // entry.
                        item.SubItems[(int)DIAGNOSISVIEW_COLUMNS.COL_MSG].Text = (strMessage.Length > 0) ? string.Format("(0x{0:X4}) {1}", objDiagMsg.Msg, strMessage) : string.Format("(0x{0:X4})", objDiagMsg.Msg);

                        lstListViewItem.Add(item);
                    }
                }

                listViewDiagnosis.Items.AddRange(lstListViewItem.ToArray());

                // Each column is fitted to its content and then to its header. On the last column,
                // HeaderSize stretches it to the remaining width, so the step below fits that one
                // column back to its content.
                foreach (ColumnHeader column in listViewDiagnosis.Columns)
                {
                    column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }

                if (listViewDiagnosis.Columns.Count > 0)
                {
                    listViewDiagnosis.Columns[listViewDiagnosis.Columns.Count - 1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }

                listViewDiagnosis.EndUpdate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu: Refresh, a separator, and a Show submenu holding the three
        /// filter toggles. Text and layout come from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SubFormDiagnosisHistory));
            menuitemDiagHistoryShowInfo = new ToolStripMenuItem();
            listViewDiagnosis = new ListView();
            contextMenuStripDiagHistory = new ContextMenuStrip(components);
            menuitemDiagHistoryRefresh = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            menuitemDiagHistoryShow = new ToolStripMenuItem();
            menuitemDiagHistoryShowWarning = new ToolStripMenuItem();
            menuitemDiagHistoryShowError = new ToolStripMenuItem();
            contextMenuStripDiagHistory.SuspendLayout();
            this.SuspendLayout();

            menuitemDiagHistoryShowInfo.Name = "menuitemDiagHistoryShowInfo";
            resources.ApplyResources(menuitemDiagHistoryShowInfo, "menuitemDiagHistoryShowInfo");
            menuitemDiagHistoryShowInfo.Click += new EventHandler(menuitemDiagHistoryShowInfo_Click);

            listViewDiagnosis.ContextMenuStrip = contextMenuStripDiagHistory;
            resources.ApplyResources(listViewDiagnosis, "listViewDiagnosis");
            listViewDiagnosis.HideSelection = false;
            listViewDiagnosis.Name = "listViewDiagnosis";
            listViewDiagnosis.UseCompatibleStateImageBehavior = false;

            contextMenuStripDiagHistory.Items.AddRange(new ToolStripItem[]{
                menuitemDiagHistoryRefresh,
                toolStripMenuItem1,
                menuitemDiagHistoryShow
            });
            contextMenuStripDiagHistory.Name = "contextMenuStripDiagHistory";
            resources.ApplyResources(contextMenuStripDiagHistory, "contextMenuStripDiagHistory");
            contextMenuStripDiagHistory.Opening += new CancelEventHandler(contextMenuStripDiagHistory_Opening);

            menuitemDiagHistoryRefresh.Name = "menuitemDiagHistoryRefresh";
            resources.ApplyResources(menuitemDiagHistoryRefresh, "menuitemDiagHistoryRefresh");
            menuitemDiagHistoryRefresh.Click += new EventHandler(menuitemDiagHistoryRefresh_Click);

            toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");

            menuitemDiagHistoryShow.DropDownItems.AddRange(new ToolStripItem[]{
                menuitemDiagHistoryShowInfo,
                menuitemDiagHistoryShowWarning,
                menuitemDiagHistoryShowError
            });
            menuitemDiagHistoryShow.Name = "menuitemDiagHistoryShow";
            resources.ApplyResources(menuitemDiagHistoryShow, "menuitemDiagHistoryShow");

            menuitemDiagHistoryShowWarning.Name = "menuitemDiagHistoryShowWarning";
            resources.ApplyResources(menuitemDiagHistoryShowWarning, "menuitemDiagHistoryShowWarning");
            menuitemDiagHistoryShowWarning.Click += new EventHandler(menuitemDiagHistoryShowWarning_Click);

            menuitemDiagHistoryShowError.Name = "menuitemDiagHistoryShowError";
            resources.ApplyResources(menuitemDiagHistoryShowError, "menuitemDiagHistoryShowError");
            menuitemDiagHistoryShowError.Click += new EventHandler(menuitemDiagHistoryShowError_Click);

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(listViewDiagnosis);
            this.MinimizeBox = false;
            this.Name = "SubFormDiagnosisHistory";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(SubFormDiagnosisHistory_Load);
            contextMenuStripDiagHistory.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Parses the device's "Event History Area". The static LoadDiagHistory is the only way the
    /// list gets filled.
    /// </summary>
    public class DiagHistoryMapAnalyzer
    {
        public class DiagMessage
        {
            public byte Type;
            public UInt64 Time;
            public UInt16 Msg;

            /// <summary>
            /// An item is 11 bytes: the code at 0–1, the type at 2 and the time at 3–10, read in
            /// host byte order by BitConverter. A shorter buffer leaves every field zero, so the
            /// loader drops it because Msg is 0.
            /// </summary>
            public DiagMessage(byte[] buffer)
            {
                if (buffer.Length >= 11)
                {
                    Msg = BitConverter.ToUInt16(buffer, 0);
                    Type = buffer[2];
                    Time = BitConverter.ToUInt64(buffer, 3);
                }
            }
        }

        public class DiagHeader
        {
            public byte Version;
            public byte StorageType;
            public UInt16 StorageSize;
            public byte StorageOffset;
            public byte VariableOffset;
            public byte ItemSize;
            public byte ItemCount;

            protected DiagHeader()
            {
                Version = 0;
                StorageType = 0;
                StorageSize = 0;
                StorageOffset = 0;
                VariableOffset = 0;
                ItemSize = 0;
                ItemCount = 0;
            }

            /// <summary>
            /// A valid header needs the two marker bytes at 0–1, the value 2 at byte 4 and at least
            /// 12 bytes. Bytes 2–3 are not read. The Length &gt; 4 test guards the buffer[4] access
            /// that comes before the 12-byte test. Null is returned whenever any check fails,
            /// including a StorageOffset beyond the buffer.
            /// </summary>
            public static DiagHeader GetDiagHeader(byte[] buffer)
            {
                if (buffer != null && buffer.Length > 4 &&
                    buffer[0] == 0x55 && buffer[1] == 0xAA &&
                    buffer[4] == 0x02 && buffer.Length >= 12)
                {
                    DiagHeader header = new DiagHeader();
                    header.Version = buffer[4];
                    header.StorageType = buffer[5];
                    header.StorageSize = BitConverter.ToUInt16(buffer, 6);
                    header.StorageOffset = buffer[8];
                    header.VariableOffset = buffer[9];
                    header.ItemSize = buffer[10];
                    header.ItemCount = buffer[11];

                    if (buffer.Length >= header.StorageOffset)
                    {
                        return header;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// DiagMessages returns this same list instance, not a copy.
        /// </summary>
        private List<DiagMessage> lstDiagMessages = new List<DiagMessage>();
        
        public List<DiagMessage> DiagMessages
        {

            get
            {
                return lstDiagMessages;
            }
        }

        public DiagHistoryMapAnalyzer()
        {
        }

        /// <summary>
        /// Returns null if the area is missing, the first block read fails or the header is
        /// invalid. If the stored current index is not below the item count, it returns an analyzer
        /// with an empty list.
        /// </summary>
        public static DiagHistoryMapAnalyzer LoadDiagHistory(DevicePOS device)
        {
            DiagHistoryMapAnalyzer map = new DiagHistoryMapAnalyzer();

            MemoryMapInfo mapInfo = GetDiagnosisHistoryArea(device);
            if (mapInfo == null)
            {
                return null;
            }

            USB_VCP.MEMORY_DATA_BLOCK block = new USB_VCP.MEMORY_DATA_BLOCK();
            if (((USB_VCP.IVCPComm_MEMORY)device.Comm).Command_Memory_Read(mapInfo.Location, mapInfo.Address, (uint)((USB_VCP.IVCPComm_MEMORY)device.Comm).MemoryBlockSize, ref block))
            {
                DiagHeader header = DiagHeader.GetDiagHeader(block.data);
                if (header != null)
                {
                    // These header values and the three index bytes are taken before the loop
                    // because each item read overwrites block through the shared ref.
                    byte itemSize = header.ItemSize;
                    byte count = header.ItemCount;
                    byte latestIndex = block.data[header.VariableOffset];
                    byte curIndex = block.data[header.VariableOffset + 1];
                    byte oldestIndex = block.data[header.VariableOffset + 2];

                    if (curIndex < count)
                    {
                        // latestIndex sets how many slots are read, starting at curIndex and
                        // stepping down. For example, with count 8, curIndex 1 and latestIndex 3,
                        // the slots read are 1, 0 and 7.
                        for (int i = 0; i < latestIndex; i++)
                        {
                            uint offset = (uint)(mapInfo.Address + header.StorageOffset + (curIndex * itemSize));

                            if (((USB_VCP.IVCPComm_MEMORY)device.Comm).Command_Memory_Read(mapInfo.Location, offset, itemSize, ref block))
                            {
                                DiagMessage message = new DiagMessage(block.data);
                                // Slots whose code is 0 are treated as empty and skipped. A failed
                                // read is skipped too, but the index still moves on.
                                if (message.Msg != 0)
                                    map.lstDiagMessages.Add(message);
                            }

                            // Decrementing a byte from 0 wraps it to 255, which is at least count,
                            // so the index resets to the last slot (count - 1).
                            if (--curIndex >= count)
                            {
                                curIndex = (byte)(count - 1);
                            }
                        }
                    }
                    // After the reverse, the slot read first is at the end of the list.
                    // UpdateDiagTable's backward walk relies on this order.
                    map.lstDiagMessages.Reverse();

                    return map;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the device memory map on demand, then returns the entry named "Event History
        /// Area". It returns null if the map still isn't loaded or has no such entry.
        /// </summary>
        private static MemoryMapInfo GetDiagnosisHistoryArea(DevicePOS device)
        {
            MemoryMapInfo map = null;

            if (!device.MemoryMap.MapListLoaded)
            {
                device.MemoryMap.ReadMemoryMapInfo();
            }

            if (device.MemoryMap.MapListLoaded)
            {
                map = device.MemoryMap.MapList.Find(delegate (MemoryMapInfo info)
                {
                    return info.Name.Equals("Event History Area");
                });
            }

            return map;
        }
    }
}
