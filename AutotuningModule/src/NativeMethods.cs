/*
 * P/Invoke declarations for the kernel32 INI-profile functions, with Unicode string marshalling.
 * One function writes a value to a key under a section, and the other reads it into a buffer of
 * the given size, falling back to the default.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace AutotuningModule
{
    internal static class NativeMethods
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    }
}
