using System;
using System.Threading;
using NetworkModule;
using USB_VCP;
using Xunit;

namespace Tests.Drive
{
    [Collection(DriveCollection.Name)]
    public class ConnectTests
    {
        static ManagerDevices Manager => ManagerDevices.Instance;

        [Theory]
        [InlineData(2, typeof(VCPComm_V2))]
        [InlineData(1, typeof(VCPComm_V1))]
        public void ConnectsToListedPortInItsProtocol(int version, Type commType)
        {
            string port = version == 2 ? DriveFixture.PortV2 : DriveFixture.PortV1;
            Assert.Contains(port, ManagerDevices.GetComPortNames());
            EtherCAT.Ui.UiContext();
            try
            {
                Assert.Equal(CONNECT_RESULT.SUCCESS, Manager.ConnectVCP(port));
                Assert.IsType(commType, Manager.Device.Comm);
                Assert.Equal("SIMDRIVE-SERVO", Manager.Device.ModelDesc.ModelName);
            }
            finally
            {
                Manager.Close();
            }
        }

        [Fact]
        public void PortWithoutDriveFailsToOpen()
        {
            Assert.Equal(CONNECT_RESULT.FAIL_CONNECT_PORT, Manager.ConnectVCP("/dev/ttyACM63"));
        }

        [Fact]
        public void StatusPollFillsEtherCATMonitorFromDrive()
        {
            EtherCAT.Ui.UiContext();
            try
            {
                Assert.Equal(CONNECT_RESULT.SUCCESS, Manager.ConnectVCP(DriveFixture.PortV2));
                var ecat = (VCPComm_EtherCAT)Manager.Device.Network;
                var comm = (IVCPComm_EtherCAT)Manager.Device.Comm;
                Assert.True(comm.Command_ECAT_WriteObjectBuffer(0x6040, 0, BitConverter.GetBytes((ushort)0x000F), 2, out ushort result));
                Assert.True(comm.Command_ECAT_WriteObjectBuffer(0x607A, 0, BitConverter.GetBytes(1234), 4, out result));

                Manager.StartReadStatus();
                var status = ecat.MonitorStatus;
                for (int i = 0; i < 50 && (status.ControlWord != 0x000F || status.Objects.Length == 0 || status.Objects[0].Value != 1234); i++)
                    Thread.Sleep(100);

                Assert.Equal(0x000F, status.ControlWord);
                Assert.Equal(0x0250, status.StatusWord);
                Assert.Equal(8, status.ModeofDp);
                Assert.Equal(0x00010000u, status.DigitalInput);
                Assert.Equal("Cyclic synchronous position", ecat.CurrentECATModeOP.Name);
                Assert.Equal(1234, status.Objects[0].Value);
            }
            finally
            {
                Manager.StopReadStatus();
                Manager.Close();
            }
        }
    }
}
