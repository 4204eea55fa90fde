/*
 * Opens each of the EtherCAT option's screens against the shared connected drive and waits until
 * the drive's data appears in their controls. Open shows a form, calls its cyclic update as the
 * host does, polls a predicate over private controls read by reflection, and then closes the form.
 * No message box may appear meanwhile. Two tests also check code behind the screens: the diagnosis
 * description parser and the motor DB converter.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraTreeList;
using NetworkModule;
using OptionEtherCAT;
using Tests.Drive;
using Xunit;

namespace Tests.EtherCAT
{
    /// <summary>
    /// Each screen of the option opened as the main window opens it, showing the drive's data
    /// (forms need a display: run under xvfb-run).
    /// </summary>
    [Collection(DriveCollection.Name)]
    public class ScreenTests : IClassFixture<EtherCATDevice>
    {
        readonly DevicePOS device;

        public ScreenTests(EtherCATDevice fixture)
        {
            device = fixture.Device;
        }

        /// <summary>Shows form, lets the host's cyclic update run until shows holds, then closes it.</summary>
        static void Open(Form form, Func<Form, bool> shows)
        {
            bool shown = false;
            // The result of the wait is kept and asserted only after Answer returns, so the form
            // is closed even when the data never shows.
            Assert.Empty(Ui.Answer(() =>
            {
                form.Show();
                // Forms that are not ISubForm get no cyclic call here and must update their
                // controls themselves.
                shown = Ui.WaitFor(() => { (form as ISubForm)?.CyclicUpdateViewData(); return shows(form); });
                // Waits for loader jobs the form started, so none is still running when the form
                // closes.
                Ui.WaitFor(() => !DataLoadingManager.Instance.IsBusy);
                form.Close();
            }));
            Assert.True(shown);
        }

        static string Text(Form form, string control) => Ui.Get<Control>(form, control).Text;
        static ListView List(Form form, string control) => Ui.Get<ListView>(form, control);

        [Fact]
        public void MonitorShowsStateSyncModeAndRelatedObjects()
        {
            // The value 1234 written here is expected in the monitor's first related-object box.
            Assert.True(device.Comm.Command_ECAT_WriteObjectBuffer(0x607A, 0, BitConverter.GetBytes(1234), 4, out ushort _));
            Open(new SubFormEtherCATMonitor(device), f => Text(f, "labelStateMachineValue") == "Operational"
                && Text(f, "labelSync") == "DC Sync" && Text(f, "labelModeOfOpValue") == "8"
                && Text(f, "labelReleateObject1") == "Position actual value" && Text(f, "textReleateObject0") == "1234");
        }

        [Fact]
        public void ParametersListTheBackupObjectsWithComments()
        {
            // The row for 0x6098 must carry the comment text in its fourth column.
            Open(new SubFormEtherCATParameters(device), f => List(f, "listViewECATSaveObject").Items.Cast<ListViewItem>()
                .Any(i => i.Text == "0x6098" && i.SubItems[3].Text == "Home on current position"));
        }

        [Fact]
        public void ObjectListShowsTheDictionary()
        {
            Open(new SubFormEtherCATObjectList(device), f => Ui.Get<TreeList>(f, "treeListEtherCATObjects").Nodes
                .Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Any(n => ((EtherCATObjectBase)n.Tag).ID == 0x1C32 && n.HasChildren));
        }

        [Fact]
        public void DiagnosisHistoryListsNewestFirstAndFilters()
        {
            var form = new SubFormDiagnosisHistory(device);
            // Four entries, newest first, with the newest showing its code in parentheses in the
            // third column. The show-info menu handler then leaves two entries.
            Open(form, f => List(f, "listViewDiagnosis").Items.Count == 4 && List(f, "listViewDiagnosis").Items[0].SubItems[2].Text == "(0xFF23)");
            Assert.Equal("01:02:05 after power-on", List(form, "listViewDiagnosis").Items[1].SubItems[1].Text);
            Ui.Call(typeof(SubFormDiagnosisHistory), form, "menuitemDiagHistoryShowInfo_Click", null, EventArgs.Empty);
            Assert.Equal(2, List(form, "listViewDiagnosis").Items.Count);
            // A device description that repeats a TextId still gives its texts.
            string esi = "<EtherCATInfo><Descriptions><Devices><Device><Type ProductCode=\"#x1\" RevisionNo=\"#x2\"/><Profile><DiagMessages>"
                + "<DiagMessage><TextId>#x0001</TextId><MessageText>A</MessageText></DiagMessage><DiagMessage><TextId>#x0001</TextId><MessageText>B</MessageText></DiagMessage>"
                + "</DiagMessages></Profile></Device></Devices></Descriptions></EtherCATInfo>";
            // Product code 1 and revision 2 match the Type attributes. Of the two texts under
            // TextId 1, the lookup under 1 gives B, the later one.
            Assert.Equal("B", EtherCATESIFile.LoadDiagnosisHistory(esi, 1, 2)[1]);
        }

        [Fact]
        public void NetworkStatusShowsTheEscErrorCounters()
        {
            // Waits for the drive's reported error counters, 2 and 1.
            Open(new SubFormEtherCATNetworkStatus(device), f => Text(f, "textBoxErrorCounter1") == "2" && Text(f, "textBoxErrorCounter2") == "1");
        }

        [Fact]
        public void PdoMappingFollowsTheAssignObjects()
        {
            // Waits for TxPDO assign 0x1A00 with six mapped entries, and for 0x6040 as the second
            // RxPDO entry.
            Open(new FormECATPDOMapping(device), f => Text(f, "labelTxPDOAssign") == "0x1A00" && List(f, "listViewTxPDO").Items.Count == 6
                && List(f, "listViewRxPDO").Items[1].SubItems[1].Text == "0x6040");
        }

        [Fact]
        public void PacketTimingPlotsTheDrivesTimingData()
        {
            var form = new FormPacketTiming(device);
            // Start is clicked once it becomes enabled. The chart must then gather more than 100
            // points.
            Open(form, f =>
            {
                var start = Ui.Get<ToolStripButton>(f, "toolStripButtonStart");
                if (start.Enabled) start.PerformClick();
                return Ui.Get<ChartControl>(f, "chartControlTiming").Series[0].Points.Count > 100;
            });
        }

        [Fact]
        public void ConverterWritesTheMotorDBEfwFile()
        {
            // The output name keeps the source name from its first underscore on, behind ECATFW_:
            // "x_123456_…_V2.txt" becomes "ECATFW__123456_…_V2.efw" in the same temp folder.
            string src = Path.Combine(Path.GetTempPath(), "x_123456_M12_ABC_34S_A_V2.txt");
            File.WriteAllText(src, "MAD1\nMDA100\nMAD35\nMDA7\nMAD40\nMDA-1\n[END]\n");
            var form = new FormEfwMotorDBConverter();
            form.Show();
            Ui.Get<TextBox>(form, "textBoxSrcFilePath").Text = src;
            // CheckConvertable is private, so it is called directly to run the form's check of the
            // typed path.
            Ui.Call(typeof(FormEfwMotorDBConverter), form, "CheckConvertable");
            string efw = Path.Combine(Path.GetTempPath(), "ECATFW__123456_M12_ABC_34S_A_V2.efw");
            // Deleting the old file first ensures the bytes read later come from this conversion.
            File.Delete(efw);
            var shown = Ui.Answer(() => Ui.Get<Button>(form, "buttonConvert").PerformClick());
            Assert.Equal(EtherCATJobTests.Msg("MESSAGE_EFWCONVERT_CONVERT_SUCCESS"), Assert.Single(shown));
            // after the 256-byte header, the index and value of each MDA line whose index is kept (35 is not)
            byte[] bytes = File.ReadAllBytes(efw);
            // Each kept pair is two four-byte integers. Two pairs make 16 bytes after the header,
            // so (length − 256) / 4 gives the 4 values 1, 100, 40 and −1.
            Assert.Equal(new[] { 1, 100, 40, -1 }, Enumerable.Range(0, (bytes.Length - 256) / 4).Select(i => BitConverter.ToInt32(bytes, 256 + 4 * i)));
            form.Close();
        }
    }
}
