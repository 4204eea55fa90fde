using USB_VCP;
using Xunit;

namespace Tests.USBVCP
{
    public class ObjectWriteMessageTests
    {
        [Fact]
        public void WriteResultCodesGiveTheirOwnMessage()
        {
            var comm = new VCPComm_V2();
            Assert.Equal("", comm.GetObjectWriteErrorMessage(0));
            string notExist = comm.GetObjectWriteErrorMessage(1);
            string range = comm.GetObjectWriteErrorMessage(3);
            Assert.Contains("not exist", notExist);
            Assert.Contains("out of range", range);
        }
    }
}
