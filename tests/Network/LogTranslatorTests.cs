using NetworkModule;
using USB_VCP;
using Xunit;

namespace Tests.Network
{
    public class LogTranslatorTests
    {
        static VCPComm_LogTranslator Translator()
        {
            var objects = new StorageObjectsListAlleriaSERVO2(null);
            objects.Init();
            return new VCPComm_LogTranslator(objects.ObjectsInfo);
        }

        [Fact]
        public void LogMessageGetsObjectNamesAndErrorTexts()
        {
            var pkt = new PACKET_V2_LOGMSG(new PACKET_V2_BASE());
            pkt.Message = "{O:16} stopped by {E:0x1F4}";
            Translator().TranslateMessage(pkt);
            Assert.Equal("OBJ_CUR_POS stopped by Network communication error", pkt.TranslatedMessage);
        }

        [Fact]
        public void UnknownCodesStayAsTheyAre()
        {
            var translator = Translator();
            var pkt = new PACKET_V2_LOGMSG(new PACKET_V2_BASE());
            pkt.Message = "Drive running 5 s {O:99} {E:77}";
            translator.TranslateMessage(pkt);
            Assert.Equal("Drive running 5 s {O:99} {E:77}", pkt.TranslatedMessage);
            Assert.Equal("Overcurrent", translator.TranslateErrorCodeMessage(1));
            Assert.Equal("", translator.TranslateErrorCodeMessage(77));
        }
    }
}
