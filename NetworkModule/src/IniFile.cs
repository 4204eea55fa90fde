/*
 * Reads and writes keys of one INI file through the Windows kernel32 profile functions, on a path
 * fixed at construction.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;


public class IniFile
{
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileSection(string section, StringBuilder retVal, int size, string filePath);

    private string _filepath = "";
    public IniFile() { }

    public IniFile(string filepathname)
    {
        _filepath = filepathname;
    }

    /// <summary>
    /// An empty directory means the folder of the executing assembly.
    /// </summary>
    public IniFile(string path, string filename)
    {
        if (path.Length <= 0)
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        _filepath = Path.Combine(path, filename);
    }

    /// <summary>
    /// True when the section yields any characters into the 255-character buffer; an absent or
    /// empty section gives false.
    /// </summary>
    public bool FindSection(string section)
    {
        StringBuilder temp = new StringBuilder(255);
        int i = GetPrivateProfileSection(section, temp, 255, _filepath);
        return (i > 0);
    }

    public bool FindValue(string section, string key)
    {
        StringBuilder temp = new StringBuilder(255);
        int i = GetPrivateProfileString(section, key, "", temp, 255, _filepath);
        return (i > 0);
    }

    /// <summary>
    /// Returns 0 when the key is missing or its text is not an integer; values are read into a
    /// 255-character buffer, so longer ones are cut.
    /// </summary>
    public int GetValue(string section, string key)
    {
        StringBuilder temp = new StringBuilder(255);
        int i = GetPrivateProfileString(section, key, "", temp, 255, _filepath);
        int rv = 0;
        if (i > 0)
            Int32.TryParse(temp.ToString(), out rv);
        return rv;
    }

    /// <summary>
    /// A missing key yields the empty default.
    /// </summary>
    public string GetString(string section, string key)
    {
        StringBuilder temp = new StringBuilder(255);
        int i = GetPrivateProfileString(section, key, "", temp, 255, _filepath);
        return temp.ToString();
    }

    public void SetValue(string section, string key, int value)
    {
        WritePrivateProfileString(section, key, value.ToString(), _filepath);
    }

    public void SetString(string section, string key, string value)
    {
        WritePrivateProfileString(section, key, value, _filepath);
    }

    /// <summary>
    /// Empties the whole file rather than deleting it, and does nothing when no path was set.
    /// </summary>
    public void ClearAll()
    {
        if (_filepath.Length > 0)
        {
            File.WriteAllText(_filepath, string.Empty);
        }
    }
}
