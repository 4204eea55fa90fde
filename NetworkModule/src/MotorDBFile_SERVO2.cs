/*
 * Reads and writes a plain-text motor database in which each MAD line sets a parameter address,
 * each MDA line queues a write of a value to the last address set, and an [END] line closes the
 * list. LoadFile trims the file's lines, drops blank ones and passes the rest to Analyze, which
 * turns them into MOTORDB_DATA write commands. Only a SUCCESS result replaces CmdList and sets
 * Loaded. ExportToFile writes CmdList back in the same keyword form, and Verify runs a full load
 * on a throwaway instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NetworkModule
{
    /// <summary>
    /// database format used by servo :SERVO2
    /// </summary>
    public class MotorDBFile_SERVO2 : IMotorDBFile
    {
        /// <summary>
        /// Keywords are matched ignoring case when parsing but are written in this upper-case form
        /// on export.
        /// </summary>
        private const string KEYWORD_MAD = "MAD";
        private const string KEYWORD_MDA = "MDA";
        private const string KEYWORD_END_OF_FILE = "[END]";

        /// <summary>
        /// CmdList starts as an empty list so callers can read it before any load, and Loaded stays
        /// false until a load succeeds.
        /// </summary>
        public MotorDBFile_SERVO2()
        {
            Loaded = false;
            CmdList = new List<MOTORDB_DATA>();
        }
        /// <summary>
        /// Is motordb loaded?
        /// </summary>
        public bool Loaded { get; private set; }
        /// <summary>
        /// File type
        /// </summary>
        public MOTORDBFILETYPE FileType { get { return MOTORDBFILETYPE.SERVO2; } }
        /// <summary>
        /// Command list
        /// </summary>
        public List<MOTORDB_DATA> CmdList { get; private set; }
        /// <summary>
        /// Load database file
        /// </summary>
        /// <param name="sfilepathname">File path name</param>
        /// <returns>
        /// DOWNLOAD_RESULT.SUCCESS if succeeded.
        /// DOWNLOAD_RESULT.FILEOPEN if fails to open database file.
        /// DOWNLOAD_RESULT.WRONGFILE if database file format is leading to wrong database file.
        /// </returns>
        public DOWNLOAD_RESULT LoadFile(string sfilepathname)
        {
            // FILEOPEN is the starting result, so both the missing-file path and the empty-file
            // path report it.
            DOWNLOAD_RESULT return_code = DOWNLOAD_RESULT.FILEOPEN;

            if (!File.Exists(sfilepathname))
            {
                return_code = DOWNLOAD_RESULT.FILEOPEN;
            }
            else
            {
                string[] motordb_lines = File.ReadAllLines(sfilepathname);
                if (motordb_lines.Length == 0)
                {
                    return_code = DOWNLOAD_RESULT.FILEOPEN;
                }
                else
                {
                    // Each line is trimmed and blank lines are dropped, so the blank lines that
                    // ExportToFile writes between commands are ignored on reload.
                    List<string> alllines = new List<string>();
                    for (int line = 0; line < motordb_lines.Length; line++)
                    {
                        string trimmed = motordb_lines[line].Trim();
                        if (trimmed.Length > 0) alllines.Add(trimmed);
                    }
                    // A file whose lines are all blank is WRONGFILE, while a file with no lines at
                    // all was already reported as FILEOPEN.
                    if (alllines.Count <= 0)
                    {
                        //FILEOPEN이 아니고 WRONGFILE
                        return_code = DOWNLOAD_RESULT.WRONGFILE;
                    }
                    else
                    {
                        List<MOTORDB_DATA> cmdlist;
                        return_code = Analyze(alllines, out cmdlist);
                        // On any other result the previous CmdList and Loaded are kept unchanged.
                        if (return_code == DOWNLOAD_RESULT.SUCCESS)
                        {
                            CmdList = cmdlist;
                            Loaded = true;
                            return_code = DOWNLOAD_RESULT.SUCCESS;
                        }
                    }
                }
            }

            return return_code;
        }

        public bool ExportToFile(string sfilepathname)
        {
            if (false == Loaded) return false;

            // Each command becomes a MAD line with the decimal address and an MDA line with the
            // decimal value, each followed by a blank line. For address 100 and value -5 that
            // gives MAD100 and MDA-5, which Analyze's pattern reads back.
            StreamWriter stw = new StreamWriter(sfilepathname, false);
            foreach (MOTORDB_DATA cmd in CmdList )
            {
                try
                {
                    stw.WriteLine($"{KEYWORD_MAD}{cmd.Address}");
                    stw.WriteLine();
                    stw.WriteLine($"{KEYWORD_MDA}{cmd.Value}");
                    stw.WriteLine();
                }
                catch (Exception)
                {
                    stw.Close();
                    return false;
                }
            }

            // The closing [END] line makes Analyze stop reading when the file is loaded again.
            try { stw.WriteLine (KEYWORD_END_OF_FILE); }
            catch (Exception)
            {
                stw.Close();
                return false;
            }

            stw.Close();
            return true;
        }

        /// <summary>
        /// Verify file format
        /// </summary>
        /// <param name="sfilepathname">File path name</param>
        /// <returns></returns>
        public static bool Verify(string sfilepathname)
        {
            // The instance exists only for this check, so its loaded commands are discarded.
            MotorDBFile_SERVO2 file = new MotorDBFile_SERVO2();
            return (file.LoadFile(sfilepathname) == DOWNLOAD_RESULT.SUCCESS);
        }

        private DOWNLOAD_RESULT Analyze(List<string> lstMotorDBLines, out List<MOTORDB_DATA> cmdlist)
        {
            cmdlist = new List<MOTORDB_DATA>();

            if (lstMotorDBLines.Count <= 0)
            {
                return DOWNLOAD_RESULT.FILEOPEN;
            }

            // 0xFFFF is the address used by any MDA line that comes before the first MAD line.
            ushort address = 0xFFFF;
            UInt32 cmd_counter = 0;
            UInt32 unknown_counter = 0;

            //COMMAND 패턴	목록
            Regex command_regex = new Regex("(mad)(\\d+)$|(mda)(-?\\d+)$|(\\[END\\])$", RegexOptions.IgnoreCase);

            // When the first line is not a command it is treated as a header and removed. Only the
            // first line gets this allowance, so any later line that does not match fails the file
            // with FILEVERIFY.
            if (!command_regex.Match(lstMotorDBLines[0]).Success)
            {
                //'Main DB File Ver N.NN'	이라는 헤드 문자열 이 있다면 지운다.
                lstMotorDBLines.RemoveAt(0);
            }

            foreach (string sline in lstMotorDBLines)
            {
                // The pattern is anchored only at the end, so each keyword must be followed
                // directly by its number up to the end of the line, and text before the keyword is
                // not checked.
                Match m = command_regex.Match(sline);
                if (!m.Success)
                {
                    return DOWNLOAD_RESULT.FILEVERIFY;
                }

                if (KEYWORD_MAD.Equals(m.Groups[1].Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    //MAD명령
                    cmd_counter++;

                    UInt32 addr;
                    if (UInt32.TryParse(m.Groups[2].Value, out addr))
                    {
                        // An address above 0xFFFF, such as MAD65536, fails the file because it
                        // does not fit a ushort.
                        if (addr >= 0 && addr <= 0xFFFF)
                        {
                            address = (ushort)addr;
                            continue;
                        }
                        else
                        {
                            return DOWNLOAD_RESULT.FILEVERIFY;
                        }
                    }
                    else
                    {
                        return DOWNLOAD_RESULT.FILEVERIFY;
                    }
                }
                if (KEYWORD_MDA.Equals(m.Groups[3].Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    //MDA명령
                    cmd_counter++;

                    int val;
                    // A value outside the int range, such as MDA3000000000, fails TryParse and
                    // therefore fails the file.
                    if (Int32.TryParse(m.Groups[4].Value, out val))
                    {
                        // The write goes to the address from the latest MAD line, so several MDA
                        // lines after one MAD all target that same address.
                        cmdlist.Add(new MOTORDB_DATA(MOTORDB_CMD.WRITE, address, val));
                        continue;
                    }
                    else
                    {
                        return DOWNLOAD_RESULT.FILEVERIFY;
                    }
                }
                // Any lines after [END] are not read.
                if (KEYWORD_END_OF_FILE.Equals(m.Groups[5].Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    //MDE명령
                    cmd_counter++;
                    //여기서 끝낸다.
                    break;
                }

                unknown_counter++;
            }

            // A file that held only a header line reaches this point with both counters at 0, so
            // it is WRONGFILE.
            if (cmd_counter <= unknown_counter)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            return DOWNLOAD_RESULT.SUCCESS;
        }
    }
}
