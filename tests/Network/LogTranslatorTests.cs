/*
 * Checks that the log translator, built from the initialised storage object list, gives code 1 its
 * text and unknown code 77 an empty string.
 */
using NetworkModule;
using Xunit;

namespace Tests.Network
{
    public class LogTranslatorTests
    {
        [Fact]
        public void ErrorCodesGetTheirComment()
        {
            var objects = new StorageObjectsListAlleriaSERVO2(null);
            objects.Init();
            var translator = new VCPComm_LogTranslator(objects.ObjectsInfo);
            Assert.Equal("Overcurrent", translator.TranslateErrorCodeMessage(1));
            Assert.Equal("", translator.TranslateErrorCodeMessage(77));
        }
    }
}
