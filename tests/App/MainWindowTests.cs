using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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
            Assert.False(Item(form, "&Connect").Enabled);
            ListBox log = form.Controls.OfType<ListBox>().Single();
            Assert.True(Ui.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("Hello from the simulated drive"))));
        }

        [Fact]
        public void EtherCATEntriesOpenTheirScreens()
        {
            Connect(DriveFixture.PortV2);
            var errors = CatchErrors(() =>
            {
                foreach (string entry in new[] { "&Monitor", "&Parameters", "&Object list", "&Diagnosis history", "&Network status", "Packet &timing" })
                    Item(form, entry).PerformClick();
                Ui.WaitFor(() => false, 1500);     // a few cyclic updates
                Assert.Equal(new[] { typeof(SubFormEtherCATMonitor), typeof(SubFormEtherCATParameters), typeof(SubFormEtherCATObjectList),
                    typeof(SubFormDiagnosisHistory), typeof(SubFormEtherCATNetworkStatus), typeof(FormPacketTiming) },
                    form.MdiChildren.Select(c => c.GetType()));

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
        public void DisconnectClosesTheDriveScreens()
        {
            Connect(DriveFixture.PortV2);
            Item(form, "&Monitor").PerformClick();
            Item(form, "Motor DB &table").PerformClick();
            Assert.Equal(2, form.MdiChildren.Length);

            Item(form, "D&isconnect").PerformClick();
            Assert.True(Ui.WaitFor(() => form.MdiChildren.Length == 0));
            Assert.True(Item(form, "&Connect").Enabled);
            Assert.False(Item(form, "&Monitor").Enabled);
            Assert.True(Item(form, "&EFW motor DB converter").Enabled);
        }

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
                Application.ThreadException -= handler;
            }
            return errors;
        }
    }
}
