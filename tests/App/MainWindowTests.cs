/*
 * Each test here starts with Connect, which builds and shows a new FormMain, picks the simulated
 * port in the menu strip's combo box and clicks Connect. Later steps find menu entries with Item,
 * by their exact text, and click them. Ui.Answer returns what the click showed, and the tests
 * compare it, in order, with dialog type names or message texts. Tests in the DriveCollection
 * share the simulated drive and are not run in parallel with each other. The form stays in a field
 * until Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NetworkModule;
using OptionEtherCAT;
using OptionMotorDBSERVO2;
using ServoDrive;
using Tests.Drive;
using Tests.EtherCAT;
using Tests.MotorDB;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The main window against the simulated drive: connect, drive log, screens, disconnect.
    /// Menu entries are clicked as a user would (PerformClick); the modal windows that a click
    /// opens are answered (Ui.Answer), and exceptions from event handlers are collected.
    /// </summary>
    [Collection(DriveCollection.Name)]
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// Set by Connect and null until then, which is why Dispose uses a null-conditional call.
        /// xUnit builds a new instance for each test, so a form never outlives its test.
        /// </summary>
        FormMain form;

        /// <summary>
        /// Closes the main window as a user does: only Close raises FormClosed, which disconnects
        /// the drive and stops its polling threads (Dispose alone leaves them reading the port).
        /// </summary>
        public void Dispose() => form?.Close();

        [Fact]
        public void ConnectsToTheListedPortAndShowsTheDriveLog()
        {
            Connect(DriveFixture.PortV2);
            Assert.StartsWith("ServoDrive - ", form.Text);
            // A successful connection disables the Connect entry, and the disconnect test checks
            // that it comes back on.
            Assert.False(Item(form, "&Connect").Enabled);
            ListBox log = form.Controls.OfType<ListBox>().Single();
            // The greeting comes from the drive some time after connecting, so the log is polled
            // with WaitFor instead of being read once. The window holds exactly one ListBox, which
            // is why Single is used.
            Assert.True(Ui.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("Hello from the simulated drive"))));
        }

        [Fact]
        public void EtherCATEntriesOpenTheirScreens()
        {
            Connect(DriveFixture.PortV2);
            // Assertions inside the steps still throw directly. The returned list only gathers
            // exceptions that reached Application.ThreadException from the message loop, and it
            // must be empty afterwards.
            var errors = CatchErrors(() =>
            {
                foreach (string entry in new[] { "&Monitor", "&Parameters", "&Object list", "&Diagnosis history", "&Network status", "Packet &timing" })
                    Item(form, entry).PerformClick();
                // The condition never holds, so WaitFor simply lets the full 1500 ms pass before
                // the children are checked.
                Ui.WaitFor(() => false, 1500);     // a few cyclic updates
                // MdiChildren keeps the opening order, so this checks both that each click opened
                // exactly one screen and which screen it opened.
                Assert.Equal(new[] { typeof(SubFormEtherCATMonitor), typeof(SubFormEtherCATParameters), typeof(SubFormEtherCATObjectList),
                    typeof(SubFormDiagnosisHistory), typeof(SubFormEtherCATNetworkStatus), typeof(FormPacketTiming) },
                    form.MdiChildren.Select(c => c.GetType()));

                // These entries open modal windows instead of MDI children. Each expected list
                // gives the dialog's type name or the message text in the order they appear; for
                // example, Save parameters shows a confirmation and then a done message.
                foreach (var (entry, shows) in new[] {
                    ("PDO &mapping", new[] { nameof(FormECATPDOMapping) }),
                    ("&EFW motor DB converter", new[] { nameof(FormEfwMotorDBConverter) }),
                    ("&Save parameters", new[] { EtherCATJobTests.Msg("MESSAGE_ECATOBJ_SAVE"), EtherCATJobTests.Msg("MESSAGE_ECATOBJ_SAVE_DONE") }),
                    ("&Restore default parameters", new[] { EtherCATJobTests.Msg("MESSAGE_ECATOBJ_DEFAULT"), EtherCATJobTests.Msg("MESSAGE_ECATOBJ_DEFAULT_DONE") }),
                    ("E&xport parameters...", new[] { nameof(SaveFileDialog) }),
                    ("&Import parameters...", new[] { nameof(OpenFileDialog) }),
                    ("&Firmware update...", new[] { nameof(OpenFileDialog) }) })
                    Assert.Equal(shows, Ui.Answer(() => Item(form, entry).PerformClick()));
            });
            Assert.Empty(errors);
        }

        [Fact]
        public void MotorDBEntriesOpenTheirScreens()
        {
            Connect(DriveFixture.PortV2);
            var errors = CatchErrors(() =>
            {
                Item(form, "Motor DB &table").PerformClick();
                Ui.WaitFor(() => false, 1000);
                // Single also proves that the click opened exactly one child.
                Assert.IsType<SubFormMotorDBTable>(form.MdiChildren.Single());

                foreach (var (entry, shows) in new[] {
                    ("&Encoder resolution", new[] { nameof(FormSERVO2EncRes) }),
                    ("Encoder &calibration", new[] { nameof(FormCalibrationWizard) }),
                    ("Motor DB &download...", new[] { nameof(OpenFileDialog) }),
                    ("&Save motor DB", new[] { MotorDBTests.Msg("MESSAGE_MOTORDB_SAVE_DONE") }),
                    ("Motor &info download...", new[] { nameof(OpenFileDialog) }) })
                    Assert.Equal(shows, Ui.Answer(() => Item(form, entry).PerformClick()));
                // Mono has no WPF (the message goes on with the missing assembly's name)
                Assert.StartsWith("Autotuning needs WPF (PresentationFramework), which this runtime does not provide.\n",
                    Assert.Single(Ui.Answer(() => Item(form, "&Autotuning").PerformClick())));
            });
            Assert.Empty(errors);
        }

        [Fact]
        public void ParameterFilesHoldWhatTheDriveHolds()
        {
            Connect(DriveFixture.PortV2);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // Reads object 0x6081, subindex 0, straight from the drive through the device's comm
            // channel, past every screen. It renders the first four bytes as an unsigned decimal
            // string so the value can be compared with lines of the .ini file.
            string DriveValue() { Assert.True(ManagerDevices.Instance.Device.Comm.Command_ECAT_ReadObjectBuffer(0x6081, 0, out byte[] data, out ushort _)); return BitConverter.ToUInt32(data, 0).ToString(); }
            string[] Export()
            {
                // Deleting the file first means the lines read back must come from this export.
                // The second Answer argument is the path given to the save dialog.
                File.Delete(file);
                Assert.Equal(new[] { nameof(SaveFileDialog), EtherCATJobTests.Msg("MESSAGE_SAVEPARAMFILE_DONE") },
                    Ui.Answer(() => Item(form, "E&xport parameters...").PerformClick(), file));
                return File.ReadAllLines(file);
            }

            // right after Connect, and after the drive's values changed behind the screens' backs
            string[] exported = Export();
            Assert.Contains("Model=SIMDRIVE-SERVO", exported);
            Assert.Contains("Version=01.02.00", exported);
            // The line keyed 0x608100 must carry the value the drive itself reports for that
            // object.
            Assert.Contains("0x608100=" + DriveValue(), exported);
            // Only the line matching the drive's current value is rewritten to 25000, so the
            // import changes that one object and leaves every other line as exported.
            File.WriteAllLines(file, exported.Select(l => l == "0x608100=" + DriveValue() ? "0x608100=25000" : l));
            Assert.Equal(new[] { nameof(OpenFileDialog), EtherCATJobTests.Msg("MESSAGE_LOADPARAMFILE_DONE") },
                Ui.Answer(() => Item(form, "&Import parameters...").PerformClick(), file));
            Assert.Equal("25000", DriveValue());
            // Restoring defaults changes the drive behind the screens. The next export must show
            // the drive's new value, and the following assert checks that it is no longer 25000.
            Ui.Answer(() => Item(form, "&Restore default parameters").PerformClick());
            Assert.Contains("0x608100=" + DriveValue(), Export());
            Assert.NotEqual("25000", DriveValue());
        }

        [Fact]
        public void ASecondClickShowsTheScreenAlreadyOpen()
        {
            Connect(DriveFixture.PortV2);
            // Monitor is clicked again after another screen has opened. It must not open a second
            // copy but bring the existing one forward, so two children remain and Monitor is the
            // active one.
            foreach (string entry in new[] { "&Monitor", "&Network status", "&Monitor" })
                Item(form, entry).PerformClick();
            Assert.Equal(new[] { typeof(SubFormEtherCATMonitor), typeof(SubFormEtherCATNetworkStatus) }, form.MdiChildren.Select(c => c.GetType()));
            Assert.IsType<SubFormEtherCATMonitor>(form.ActiveMdiChild);
        }

        [Fact]
        public void FirmwareUpdateShowsItsProgress()
        {
            Connect(DriveFixture.PortV2);
            var strip = form.Controls.OfType<StatusStrip>().Single();
            // As this test uses them, Items[0] is the status text and Items[1] the progress bar.
            var progress = (ToolStripProgressBar)strip.Items[1];
            // what the strip shows each time the job reports (the main window's handler runs first)
            var seen = new List<(string, int)>();
            EventHandler<ProgressChangedEventArgs> record = (s, e) => seen.Add((strip.Items[0].Text, progress.Value));
            // Removed in finally because DataLoadingManager.Instance is static and later tests
            // report through it too.
            DataLoadingManager.Instance.ProgressChanged += record;
            try
            {
                Assert.Equal(new[] { nameof(OpenFileDialog), EtherCATJobTests.Msg("MESSAGE_FWUPDATE_SUCCESS_REBOOT") },
                    Ui.Answer(() => Item(form, "&Firmware update...").PerformClick(), EtherCATJobTests.Example));
            }
            finally { DataLoadingManager.Instance.ProgressChanged -= record; }
            Assert.All(seen, p => Assert.Equal("Writing...", p.Item1));
            // Comparing the sorted values with the original sequence checks that progress never
            // went backwards.
            Assert.Equal(seen.Select(p => p.Item2).OrderBy(v => v), seen.Select(p => p.Item2));
            // More than one report, ending at 100, shows the progress was stepped rather than set
            // once at the end.
            Assert.True(seen.Count > 1 && seen.Last().Item2 == 100);
            // When the job is done, the main window clears the status text and hides the bar.
            Assert.Equal("", strip.Items[0].Text);
            Assert.False(progress.Visible);
        }

        [Fact]
        public void DisconnectClosesTheDriveScreens()
        {
            Connect(DriveFixture.PortV2);
            Item(form, "&Monitor").PerformClick();
            Item(form, "Motor DB &table").PerformClick();
            Assert.Equal(2, form.MdiChildren.Length);

            Item(form, "D&isconnect").PerformClick();
            // The children may close after the click returns, so their disappearance is waited
            // for.
            Assert.True(Ui.WaitFor(() => form.MdiChildren.Length == 0));
            Assert.True(Item(form, "&Connect").Enabled);
            Assert.False(Item(form, "&Monitor").Enabled);
            // Unlike the drive screens, the EFW motor DB converter entry stays enabled without a
            // connection.
            Assert.True(Item(form, "&EFW motor DB converter").Enabled);
        }

        /// <summary>
        /// Must run before anything else in a test, since it sets the form field that Dispose and
        /// every later step use. Monitor is checked disabled before and enabled after, which shows
        /// the connection itself switched the drive entries on. The Connect click must open no
        /// modal window, so an error message fails the test here.
        /// </summary>
        void Connect(string port)
        {
            form = new FormMain();
            form.Show();
            var combo = form.MainMenuStrip.Items.OfType<ToolStripComboBox>().Single();
            Assert.Contains(port, combo.Items.Cast<string>());
            Assert.False(Item(form, "&Monitor").Enabled);
            combo.SelectedItem = port;
            Assert.Empty(Ui.Answer(() => Item(form, "&Connect").PerformClick()));
            Assert.True(Item(form, "&Monitor").Enabled);
        }

        /// <summary>
        /// Looks through the top-level menus and their direct drop-down entries only, matching the
        /// exact text including the &amp; mnemonic marker. Single fails the test if an entry is
        /// missing or its text appears twice.
        /// </summary>
        internal static ToolStripMenuItem Item(Form form, string text)
        {
            return form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .Single(i => i.Text == text);
        }

        /// <summary>
        /// Runs the steps and returns the exceptions that event handlers threw meanwhile.
        /// </summary>
        internal static List<Exception> CatchErrors(Action steps)
        {
            var errors = new List<Exception>();
            ThreadExceptionEventHandler handler = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += handler;
            try
            {
                steps();
            }
            finally
            {
                // Removed in finally so that the handler is gone even when one of the steps
                // throws.
                Application.ThreadException -= handler;
            }
            return errors;
        }
    }
}
