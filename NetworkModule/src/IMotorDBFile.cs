using System.Collections.Generic;

namespace NetworkModule
{
    /// <summary>
    /// A motor database file (JSON or SERVO2 text) loaded into a list of commands
    /// </summary>
    public interface IMotorDBFile
    {
        bool Loaded { get; }
        MOTORDBFILETYPE FileType { get; }
        List<MOTORDB_DATA> CmdList { get; }
        DOWNLOAD_RESULT LoadFile(string sfilepathname);
        bool ExportToFile(string sfilepathname);
    }
}
