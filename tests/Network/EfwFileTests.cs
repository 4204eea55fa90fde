using System;
using System.IO;
using NetworkModule;
using Xunit;

namespace Tests.Network
{
    /// <summary>
    /// .efw conversion: a 256-byte header (size, version, type, length, ~byte sum, name) before the
    /// payload.
    /// </summary>
    public class EfwFileTests
    {
        [Fact]
        public void MotorDBFileBecomesIndexValueRecords()
        {
            string src = Path.Combine(Path.GetTempPath(), "x_123456_M12_ABC_34S_A_V2.txt");
            File.WriteAllText(src, "MAD1\nMDA100\nMAD35\nMDA7\nMAD40\nMDA-1\n[END]\n");
            string efw = Path.GetTempFileName();

            Assert.True(EtherCATMotorDBEfwFile.ConvertMotorDBFile(src, efw));
            byte[] bytes = File.ReadAllBytes(efw);
            Assert.Equal(256 + 16, bytes.Length);
            Assert.Equal(0x121u, BitConverter.ToUInt32(bytes, 8));
            Assert.Equal(1, BitConverter.ToInt32(bytes, 256));
            Assert.Equal(100, BitConverter.ToInt32(bytes, 260));
            Assert.Equal(40, BitConverter.ToInt32(bytes, 264));
            Assert.Equal(-1, BitConverter.ToInt32(bytes, 268));
            Assert.Equal("ECATFW__123456_M12_ABC_34S_A_V2.efw", EtherCATMotorDBEfwFile.GenerateOutputFileName(src));
            Assert.Equal("ECATFW__MotorDB.efw", EtherCATMotorDBEfwFile.GenerateOutputFileName("motor.txt"));

            File.WriteAllText(src, "MAD35\nMDA7\n");
            File.Delete(efw);
            Assert.False(EtherCATMotorDBEfwFile.ConvertMotorDBFile(src, efw));
            Assert.False(File.Exists(efw));
        }
    }
}
