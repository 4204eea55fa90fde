using System.Text;

namespace AutotuningModule
{
    /// <summary>
    /// Reads and writes one INI file (FilePath) through the Win32 private-profile calls. A Read*
    /// call sets isError and returns 0 when the key is missing or not a number of that type.
    /// </summary>
    public class SimpleIni
    {
        private const int BufferSize = 256;

        public string FilePath { get; set; }

        public bool WriteText(string section, string key, string value)
        {
            return NativeMethods.WritePrivateProfileString(section, key, value, FilePath);
        }

        private string ReadText(string section, string key, out bool isError)
        {
            var buffer = new StringBuilder(BufferSize);
            NativeMethods.GetPrivateProfileString(section, key, null, buffer, BufferSize, FilePath);
            isError = (buffer.Length == 0);
            return buffer.ToString();
        }

        public int ReadInt(string section, string key, out bool isError)
        {
            isError = !int.TryParse(ReadText(section, key, out _), out int value);
            return value;
        }

        public long ReadLong(string section, string key, out bool isError)
        {
            isError = !long.TryParse(ReadText(section, key, out _), out long value);
            return value;
        }

        public ushort ReadUshort(string section, string key, out bool isError)
        {
            isError = !ushort.TryParse(ReadText(section, key, out _), out ushort value);
            return value;
        }

        public uint ReadUInt(string section, string key, out bool isError)
        {
            isError = !uint.TryParse(ReadText(section, key, out _), out uint value);
            return value;
        }
    }
}
