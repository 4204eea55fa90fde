/*
 * Checks that the device manager connects to each simulated drive's port with the protocol class
 * that drive speaks, and that a port with no drive behind it reports a port failure.
 */
using System;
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
            // The UI context lets the device's first loader job report back on this thread, and
            // Close in finally frees the manager for the next test.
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
    }
}
