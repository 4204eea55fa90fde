/*
 * Runs the motor DB option's download, save, table edit, encoder-resolution and calibration
 * commands against the simulated V2 drive, sharing one MotorDBDevice connection for the class.
 * Commands run through Ui.Answer, which types the example path into the open dialog, fills any
 * editor form and collects the messages in order. Results are read back live from the drive by
 * motor DB parameter address, or from the option's cached table. The save test puts address 1000
 * back after changing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using NetworkModule;
using OptionMotorDBSERVO2;
using Tests.Drive;
using Tests.EtherCAT;
using Xunit;

namespace Tests.MotorDB
{
    /// <summary>
    /// Connects to the simulated V2 drive and loads its motion objects and motor DB table, as the
    /// main window does before it offers the motor DB commands.
    /// </summary>
    public class MotorDBDevice : IDisposable
    {
        public readonly DevicePOS Device;

        public MotorDBDevice()
        {
            // Only object information is queued here. Tests that need the motor DB table wait for
            // Table.Loaded themselves.
            Device = Ui.Connect(DriveFixture.PortV2, device => device.Objects.AddLoadingQueueObjectInfo(null), device => device.Objects.Loaded);
        }

        public void Dispose()
        {
            // Lets queued jobs finish before closing. No status poll was started, so none is
            // stopped.
            Ui.WaitFor(() => !Device.DataLoaderMng.IsBusy);
            ManagerDevices.Instance.Close();
        }
    }

    /// <summary>
    /// The motor DB option's commands and screens against the simulated drive (forms need a
    /// display: run under xvfb-run).
    /// </summary>
    [Collection(DriveCollection.Name)]
    public class MotorDBTests : IClassFixture<MotorDBDevice>
    {
        static readonly ResourceManager Res = new ResourceManager("OptionMotorDBSERVO2.Properties.Resources", typeof(SubFormMotorDBTable).Assembly);
        static readonly string Examples = Path.Combine(DriveFixture.RepoRoot, "OptionMotorDBSERVO2", "Examples");
        readonly DevicePOS device;

        public MotorDBTests(MotorDBDevice fixture)
        {
            device = fixture.Device;
        }

        internal static string Msg(string name) => Res.GetString(name);
        /// <summary>
        /// This is the option's cached table, while DriveParam reads the value live from the drive.
        /// </summary>
        StorageMotorDB Table => ((VCPComm_MotorDB)device.MotorDB).MotorDB;

        int DriveParam(ushort address)
        {
            Assert.True(device.Comm.CmdEx_MotorDBReadParam(address, out int value));
            return value;
        }

        [Theory]
        [InlineData("MotorDB_json.mdb2", 2800)]
        [InlineData("MotorDB_text.mdb2", 1900)]
        public void DownloadedFileValuesShowInTheTable(string file, int ratedCurrent)
        {
            // With a file given, Answer types it into the open dialog, so the dialog's type comes
            // first in the list, then the done message.
            var shown = Ui.Answer(() => SubFormMotorDBTable.MotorDBDownload(device), Path.Combine(Examples, file));
            Assert.Equal(new[] { nameof(OpenFileDialog), Msg("MESSAGE_MOTORDB_DOWNLOAD_DONE") }, shown);
            Assert.Equal(ratedCurrent, DriveParam(49));
            // Waits for Table.Loaded before comparing the table's item for address 49 with the
            // drive.
            Assert.True(Ui.WaitFor(() => Table.Loaded));
            Assert.Equal(ratedCurrent.ToString(), Table.GetItem(49).ToString());
        }

        [Fact]
        public void PosDownloadRecordsTheFileInTheMotorDBRom()
        {
            // the POS path of MotorDBDownload, on this drive's motor DB ROM
            Assert.Equal(DOWNLOAD_RESULT.SUCCESS, MotorDBPOS.DownloadFromFile(device.Comm, Path.Combine(Examples, "MotorDB_json.mdb2")));
            // Item 4 of the ROM must hold address 53 with value 120.
            Assert.True(device.Comm.Command_MotorDBROM_ReadItem(4, out var result, out ushort address, out uint value));
            Assert.Equal((53, 120u), (address, value));
        }

        [Fact]
        public void WrongFilesGiveTheirMessages()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "not a motor file\nat all\n");
                // The same plain text file is refused by the motor DB download and by the motor
                // info download, each with its own message.
                Assert.Equal(new[] { nameof(OpenFileDialog), Msg("MESSAGE_MOTORDB_WRONGFILE") }, Ui.Answer(() => SubFormMotorDBTable.MotorDBDownload(device), file));
                Assert.Equal(new[] { nameof(OpenFileDialog), Msg("MESSAGE_MOTORINFO_WRONGFILE") }, Ui.Answer(() => SubFormMotorDBTable.MotorInfoDownload(device), file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MotorInfoDownloadWritesTheFileAndSavesIt()
        {
            var shown = Ui.Answer(() => SubFormMotorDBTable.MotorInfoDownload(device), Path.Combine(Examples, "MotorInfo.minfo"));
            Assert.Equal(new[] { nameof(OpenFileDialog), Msg("MESSAGE_MOTORINFO_DOWNLOAD_DONE") }, shown);
            // The motor info file must set address 48 to 12.
            Assert.Equal(12, DriveParam(48));
        }

        [Fact]
        public void SaveMotorDBReportsTheDriveAnswer()
        {
            Assert.Equal(new[] { Msg("MESSAGE_MOTORDB_SAVE_DONE") }, Ui.Answer(() => SubFormMotorDBTable.SaveMotorDB(device)));

            // the drive refuses to verify an unknown mechanism type
            int mech = DriveParam(1000);
            Assert.True(device.Comm.CmdEx_MotorDBWriteParam(1000, 7));
            try
            {
                Assert.Equal(new[] { Msg("MESSAGE_MOTORDB_CMDFAIL") }, Ui.Answer(() => SubFormMotorDBTable.SaveMotorDB(device)));
            }
            finally
            {
                device.Comm.CmdEx_MotorDBWriteParam(1000, mech);
            }
        }

        [Fact]
        public void TableEditsARowAndShowsReservedOnRequest()
        {
            var form = new SubFormMotorDBTable(device);
            form.Show();
            try
            {
                var tree = Ui.Get<TreeList>(form, "treeListMotorDB");
                // Rows appear once the form has loaded the table. Reserved items stay hidden until
                // the menu item is clicked.
                Assert.True(Ui.WaitFor(() => tree.Nodes.Count > 0));
                Assert.DoesNotContain(tree.Nodes, n => ((MotorDBItem)n.Tag).Reserved);
                Ui.Get<ToolStripMenuItem>(form, "menuitemMotorDBShowReserved").PerformClick();
                Assert.Contains(tree.Nodes, n => ((MotorDBItem)n.Tag).Reserved);

                TreeListNode row = tree.Nodes.First(n => ((MotorDBItem)n.Tag).Address == 50);
                // EditMotorDBParameter is private. fill types 3456 into the editor that appears
                // and confirms it, and the new value is then checked on the drive and in the row's
                // value column.
                Ui.Answer(() => Ui.Call(typeof(SubFormMotorDBTable), form, "EditMotorDBParameter", row), fill: editor =>
                {
                    Ui.Get<TextBox>(editor, "textBoxValue").Text = "3456";
                    Ui.Get<Button>(editor, "buttonOK").PerformClick();
                });
                Assert.Equal(3456, DriveParam(50));
                int valueColumn = tree.Columns.IndexOf(tree.Columns.First(c => c.Name == Msg("KEYWORD_DBTABLE_VALUE")));
                Assert.Equal("3456", Ui.Call(typeof(TreeListNode), row, "GetText", valueColumn));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void EncoderResolutionFormWritesTheDrive()
        {
            // fill chooses motor type 1, a pitch of 10000 and a resolution of 800, then clicks
            // Write on the form that MotorDBEncRes shows.
            Ui.Answer(() => SubFormMotorDBTable.MotorDBEncRes(device), fill: form =>
            {
                Ui.Get<RadioButton>(form, "radioButtonMotorType1").Checked = true;
                Ui.Get<TextBox>(form, "textBoxPitchSize").Text = "10000";
                Ui.Get<TextBox>(form, "textBoxEncRes").Text = "800";
                Ui.Get<Button>(form, "buttonWrite").PerformClick();
            });
            Assert.Equal(1, DriveParam(1000));
            // 10000 um is 10,000,000 nm, and 10,000,000 / 800 = 12500.
            Assert.Equal(12500, DriveParam(55));		// cycles per pitch: 10000 um / 800 nm
        }

        /// <summary>Shows the wizard and walks it to its progress page over a 20000-pulse range.</summary>
        FormCalibrationWizard StartCalibration()
        {
            // Two Next clicks reach the motion page, index 2 of the private page array, where the
            // range 0 to 20000 is entered. The third Next opens the progress page, and no message
            // box may appear.
            var wizard = new FormCalibrationWizard(device);
            wizard.Show();
            var next = Ui.Get<Button>(wizard, "buttonNext");
            Assert.Empty(Ui.Answer(() =>
            {
                next.PerformClick();
                next.PerformClick();
                var motion = Ui.Get<Form[]>(wizard, "m_Pages")[2];
                Ui.Get<TextBox>(motion, "textBoxLeftPos").Text = "0";
                Ui.Get<TextBox>(motion, "textBoxRightPos").Text = "20000";
                next.PerformClick();
            }));
            Assert.Equal(Msg("KEYWORD_PROGRESS_TITLE"), wizard.Text);
            return wizard;
        }

        [Fact]
        public void CalibrationWizardReachesItsResult()
        {
            var wizard = StartCalibration();
            // Calibration gets up to 30 s. Its result must equal address 56 divided by 65535 and
            // appear in the finish page's label.
            Assert.True(Ui.WaitFor(() => wizard.Text == Msg("KEYWORD_FINISH_TITLE"), 30000));
            var data = CalibrationData.Instance;
            Assert.True(data.Result);
            Assert.Equal(DriveParam(56) / 65535.0f, data.FBStepSize_Result);
            var finish = Ui.Get<Form[]>(wizard, "m_Pages")[4];
            Assert.Contains(string.Format(Msg("MESSAGEFORMAT_FBSTEPSIZE"), data.FBStepSize_Result, 1), Ui.Get<Label>(finish, "labelResult").Text);
            // Next on the finish page closes the wizard with OK.
            Ui.Get<Button>(wizard, "buttonNext").PerformClick();
            Assert.Equal(DialogResult.OK, wizard.DialogResult);
        }

        [Fact]
        public void CancelDuringCalibrationStopsTheAxis()
        {
            var wizard = StartCalibration();
            var progress = (FormSubWizProgress)Ui.Get<Form[]>(wizard, "m_Pages")[3];
            // Waits for a nonzero status with the Moving bit set, so Cancel arrives mid-motion.
            Assert.True(Ui.WaitFor(() => DriveStatus() != 0 && (DriveStatus() & (int)SERVOSTATUS.Moving) != 0));
            Ui.Get<Button>(wizard, "buttonCancel").PerformClick();
            // Cancel disposes the wizard at once. The progress worker must then end, and Moving
            // must clear within 3 s.
            Assert.True(wizard.IsDisposed);
            Assert.True(Ui.WaitFor(() => !progress.bgworker.IsBusy));
            Assert.True(Ui.WaitFor(() => (DriveStatus() & (int)SERVOSTATUS.Moving) == 0, 3000));
        }

        int DriveStatus()
        {
            // The read's result is not checked, so 0 also stands for a failed read.
            int status = 0;
            device.Comm.Command_ReadObject(device.Objects.OBJ_STATUS.ID, ref status);
            return status;
        }
    }
}
