/*
 * Runs the EtherCAT option's jobs against the simulated V2 drive: restoring and saving parameters,
 * exporting and importing parameter files, editing one object, and updating firmware. All tests of
 * the class share one EtherCATDevice connection. Each test sets drive values directly through the
 * comm interface, starts the option's static commands or private handlers through Ui, and compares
 * the messages shown with the option's own resource strings. Tests that change a value write a
 * known one back at the end, so later tests start from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using NetworkModule;
using OptionEtherCAT;
using Tests.Drive;
using USB_VCP;
using Xunit;

namespace Tests.EtherCAT
{
    /// <summary>
    /// Connects once to the simulated V2 drive, loads its EtherCAT objects and keeps the status
    /// poll running, as the main window does before it opens the option's screens.
    /// </summary>
    public class EtherCATDevice : IDisposable
    {
        public readonly DevicePOS Device;
        public readonly VCPComm_EtherCAT Ecat;

        public EtherCATDevice()
        {
            // Queues loading of the object list, then of the object values, and waits until the
            // values are loaded and the loader is idle, so tests can look up objects by index.
            Device = Ui.Connect(DriveFixture.PortV2, device =>
            {
                ((VCPComm_EtherCAT)device.Network).ECATObjects.AddLoadingQueueObjectList(null);
                ((VCPComm_EtherCAT)device.Network).ECATObjects.AddLoadingQueueObjectValue(null);
            }, device => ((VCPComm_EtherCAT)device.Network).ECATObjects.ValueLoaded);
            Ecat = (VCPComm_EtherCAT)Device.Network;
            ManagerDevices.Instance.StartReadStatus();
        }

        public void Dispose()
        {
            // Lets any job a test left queued finish before the status poll stops and the port
            // closes.
            Ui.WaitFor(() => !Device.DataLoaderMng.IsBusy);
            ManagerDevices.Instance.StopReadStatus();
            ManagerDevices.Instance.Close();
        }
    }

    [Collection(DriveCollection.Name)]
    public class EtherCATJobTests : IClassFixture<EtherCATDevice>
    {
        static readonly ResourceManager Res = new ResourceManager("OptionEtherCAT.Properties.Resources", typeof(FormEditValue).Assembly);
        internal static readonly string Example = Path.Combine(DriveFixture.RepoRoot, "OptionEtherCAT", "Examples", "SIMDRIVE_FW_V1.02.01.efw");
        readonly DevicePOS device;
        readonly VCPComm_EtherCAT ecat;

        public EtherCATJobTests(EtherCATDevice fixture)
        {
            device = fixture.Device;
            ecat = fixture.Ecat;
        }

        /// <summary>
        /// Read and Write go straight to the drive rather than through the option's cached values.
        /// Write also requires a zero result code from the drive.
        /// </summary>
        IVCPComm_EtherCAT Comm => (IVCPComm_EtherCAT)device.Comm;
        byte[] Read(ushort index, byte sub) { Assert.True(Comm.Command_ECAT_ReadObjectBuffer(index, sub, out byte[] data, out ushort _)); return data; }
        void Write(ushort index, byte sub, byte[] data) { Assert.True(Comm.Command_ECAT_WriteObjectBuffer(index, sub, data, (ushort)data.Length, out ushort res)); Assert.Equal(0, res); }
        internal static string Msg(string name) => Res.GetString(name);

        [Fact]
        public void RestoreAndStoreCommandsTellTheDriveAnswer()
        {
            // Stores a non-default value first, so the restore visibly brings it back to 100000.
            Write(0x6083, 0, BitConverter.GetBytes(12345u));
            // Answer confirms each message box with Yes, so both the question and the done message
            // are collected, in that order.
            var shown = Ui.Answer(() => SubFormEtherCATParameters.ParamSetToDefault(device));
            Assert.Equal(new[] { Msg("MESSAGE_ECATOBJ_DEFAULT"), Msg("MESSAGE_ECATOBJ_DEFAULT_DONE") }, shown);
            Assert.Equal(100000u, BitConverter.ToUInt32(Read(0x6083, 0), 0));

            shown = Ui.Answer(() => SubFormEtherCATParameters.ParamSave(device));
            Assert.Equal(new[] { Msg("MESSAGE_ECATOBJ_SAVE"), Msg("MESSAGE_ECATOBJ_SAVE_DONE") }, shown);
        }

        [Fact]
        public void ParameterFileWrittenByExportIsLoadedBackByImport()
        {
            Ui.UiContext();
            string file = Path.GetTempFileName();
            // The value changes behind the cache and is then reloaded, so the export writes 2222
            // only if it uses fresh values. The file lists it as 0x608100: index 0x6081 followed
            // by subindex 00.
            Write(0x6081, 0, BitConverter.GetBytes(2222u));
            ecat.ECATObjects.ReloadObjectValue();
            Assert.True(Ui.WaitFor(() => ecat.ECATObjects.ValueLoaded && !device.DataLoaderMng.IsBusy));
            // SaveToFile and LoadFromFile are private static, so they are called by reflection
            // with a null owner.
            var shown = Ui.Answer(() => Ui.Call(typeof(SubFormEtherCATParameters), null, "SaveToFile", ecat, file));
            Assert.Equal(Msg("MESSAGE_SAVEPARAMFILE_DONE"), Assert.Single(shown));
            Assert.Contains("0x608100=2222", File.ReadAllText(file));

            // Overwriting with 1 means that reading 2222 afterwards can only come from the import.
            // The final write restores 10000.
            Write(0x6081, 0, BitConverter.GetBytes(1u));
            shown = Ui.Answer(() => Ui.Call(typeof(SubFormEtherCATParameters), null, "LoadFromFile", ecat, device.ModelDesc, file));
            Assert.Equal(Msg("MESSAGE_LOADPARAMFILE_DONE"), Assert.Single(shown));
            Assert.Equal(2222u, BitConverter.ToUInt32(Read(0x6081, 0), 0));
            Write(0x6081, 0, BitConverter.GetBytes(10000u));
        }

        [Fact]
        public void ImportRefusesWrongFileOtherModelAndRefusedValue()
        {
            string file = Path.GetTempFileName();
            // Each import rewrites the same temp file and expects exactly one message.
            string Import(string text)
            {
                File.WriteAllText(file, text);
                return Assert.Single(Ui.Answer(() => Ui.Call(typeof(SubFormEtherCATParameters), null, "LoadFromFile", ecat, device.ModelDesc, file)));
            }
            Assert.Equal(Msg("MESSAGE_LOADPARAMFILE_WRONG_FILE"), Import("[Info]\nModel=SIMDRIVE-SERVO\n"));
            Assert.Equal(Msg("MESSAGE_LOADPARAMFILE_DIFF_MODEL"), Import("[Info]\nModel=OTHER\nVersion=01.02.00\n[Parameter]\n0x609800=35\n"));
            // Here the model matches, so 99 reaches the drive, which refuses it. The message
            // combines the object name with the too-big text.
            Assert.Equal(string.Format(Msg("MESSAGE_LOADPARAMFILE_WRITE_FAIL"), "Object 0x6098", Msg("MESSAGE_ECATOBJ_WRITE_TOO_BIG")),
                Import("[Info]\nModel=SIMDRIVE-SERVO\nVersion=01.02.00\n[Parameter]\n0x609800=99\n"));
        }

        [Fact]
        public void EditValueChecksTheTextAndShowsTheDriveRefusal()
        {
            // The text-update handler is private, so Type sets the combo box text and then calls
            // the handler as the control would.
            var form = new FormEditValue(ecat, ecat.ECATObjects.FindEtherCATObject(0x6098, 0));
            form.Show();
            var combo = Ui.Get<ComboBox>(form, "comboBoxNewValue");
            var write = Ui.Get<Button>(form, "buttonWrite");
            void Type(string text) { combo.Text = text; Ui.Call(typeof(FormEditValue), form, "comboBoxNewValue_TextUpdate", combo, EventArgs.Empty); }

            Type("fast");
            Assert.False(write.Enabled);
            // The value 99 passes the text check, but the drive refuses it. The form shows the
            // refusal and stays open with no dialog result.
            Type("99");
            Assert.Equal(Msg("MESSAGE_ECATOBJ_WRITE_TOO_BIG"), Assert.Single(Ui.Answer(() => write.PerformClick())));
            Assert.Equal(DialogResult.None, form.DialogResult);
            // Hex text is accepted: 0x22 is 34, and the drive stores it as a signed byte. The last
            // line restores 35.
            Type("0x22");
            Assert.Empty(Ui.Answer(() => write.PerformClick()));
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.Equal(34, (sbyte)Read(0x6098, 0)[0]);
            form.Close();
            Write(0x6098, 0, new byte[] { 35 });
        }

        /// <summary>
        /// Queues the device's firmware update job on the loader and waits up to 60 s. The lambda
        /// keeps e.Result, which holds the boxed FWUPDATE_RESULT.
        /// </summary>
        FWUPDATE_RESULT Update(string file)
        {
            Ui.UiContext();
            object result = null;
            device.FirmwareFileName = file;
            device.DataLoaderMng.AddLoadingQueue(new DataLoader((s, e) => { device.WorkFirmwareUpdate(s, e); result = e.Result; }), null);
            Assert.True(Ui.WaitFor(() => result != null, 60000));
            return (FWUPDATE_RESULT)result;
        }

        [Fact]
        public void FirmwareUpdateWritesTheExampleFileToTheDownloadArea()
        {
            Assert.Equal(FWUPDATE_RESULT.RESULT_SUCCESS_REBOOT, Update(Example));
            var block = new MEMORY_DATA_BLOCK();
            // Compares 32 bytes read at 0x08040000 + 256 with the example file's bytes at offset
            // 256.
            Assert.True(device.Comm.Command_Memory_Read(1, 0x08040000 + 256, 32, ref block));
            Assert.Equal(File.ReadAllBytes(Example).Skip(256).Take(32), block.data);
        }

        [Fact]
        public void FirmwareUpdateRefusesOtherModelDamagedAndMissingFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "efwtest");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "SIMDRIVE_X.bin"), new byte[] { 1, 2, 3 });
            string other = Path.Combine(dir, "SIMDRIVE_OTHER.efw");
            // The file is converted from a 3-byte image with 0x999 passed as the code, and the
            // update is expected to refuse it as not matching.
            Assert.True(EtherCATEfwFile.ConvertFirmwareFile(Path.Combine(dir, "SIMDRIVE_X.bin"), 0x999, other));
            Assert.Equal(FWUPDATE_RESULT.RESULT_ERR_NOTMATCH, Update(other));

            byte[] bytes = File.ReadAllBytes(Example);
            // Flipping the last byte keeps the length but fails the checksum. Cutting off 16 bytes
            // gives a file-access error instead.
            bytes[bytes.Length - 1] ^= 0xFF;
            string damaged = Path.Combine(dir, "SIMDRIVE_DAMAGED.efw");
            File.WriteAllBytes(damaged, bytes);
            Assert.Equal(FWUPDATE_RESULT.RESULT_ERR_FILECHECKSUM, Update(damaged));
            File.WriteAllBytes(damaged, bytes.Take(bytes.Length - 16).ToArray());
            Assert.Equal(FWUPDATE_RESULT.RESULT_ERR_FILEACCESS, Update(damaged));
            Assert.Equal(FWUPDATE_RESULT.RESULT_ERR_FILENOTEXIST, Update(Path.Combine(dir, "none.efw")));
        }
    }
}
