/*
 * Loads a JSON motor database through Newtonsoft.Json. LoadFile parses the whole file, then reads
 * the Info object: Product_Type sets FileType and JSON_Ver picks a reader. For version 1.0.0 the
 * document goes to LoadFileVer100, which turns each MDA entry of the Operations array into a
 * MOTORDB_DATA write. CmdList and Loaded change only when that reader succeeds, and Verify runs a
 * full load on a throwaway instance.
 */
using System.Collections.Generic;
using System.IO;

namespace NetworkModule
{
    /// <summary>
    /// database file format used for new product
    /// </summary>
    public class MotorDBFile_json : IMotorDBFile
    {
        public const string FILE_EXTENSION = "json";

        public MotorDBFile_json()
        {
            Loaded = false;
            FileType = MOTORDBFILETYPE.EMPTY;
            CmdList = new List<MOTORDB_DATA>();
        }
        /// <summary>
        /// FileType starts as POS here, and a LoadFile that reaches the Info block replaces it from
        /// Product_Type.
        /// </summary>
        public MotorDBFile_json(MotorDBPOS device)
        {
            Loaded = false;
            FileType = MOTORDBFILETYPE.POS;
            CmdList = new List<MOTORDB_DATA>();
        }
        /// <summary>
        /// Is motordb loaded?
        /// </summary>
        public bool Loaded { get; private set; }
        /// <summary>
        /// File type
        /// </summary>
        public MOTORDBFILETYPE FileType { get; private set; }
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
            DOWNLOAD_RESULT return_code = DOWNLOAD_RESULT.FILEOPEN;

            if (false == File.Exists(sfilepathname))
            {
                return_code = DOWNLOAD_RESULT.FILEOPEN;
            }
            else
            {
                Newtonsoft.Json.JsonTextReader reader = null;
                Newtonsoft.Json.Linq.JToken tokendoc;
                try
                {
                    // Any read or parse error, including malformed JSON, closes the reader and
                    // returns FILEOPEN.
                    reader = new Newtonsoft.Json.JsonTextReader(new StreamReader(sfilepathname));
                    tokendoc = Newtonsoft.Json.Linq.JToken.ReadFrom(reader);
                    reader.Close();
                }
                catch (System.Exception)
                {
                    if (reader != null)
                        reader.Close();
                    return return_code;
                }
                Newtonsoft.Json.Linq.JToken tokenInfo = tokendoc.SelectToken("Info");
                // A missing Info object, or a missing Product_Type or JSON_Ver inside it, is
                // WRONGFILE.
                if (tokenInfo == null)
                    return DOWNLOAD_RESULT.WRONGFILE;
                string type = tokenInfo.Value<string>("Product_Type");
                string ver = tokenInfo.Value<string>("JSON_Ver");
                if (type == null || ver == null)
                    return DOWNLOAD_RESULT.WRONGFILE;
                // Product_Type is compared ignoring case, and text matching none of these names
                // sets UNKNOWN without failing the load. FileType is set here even when the load
                // fails later.
                if (type.Equals("Alleria-SERVO", System.StringComparison.CurrentCultureIgnoreCase))
                    FileType = MOTORDBFILETYPE.SERVO;
                else if (type.Equals("Alleria-STEP", System.StringComparison.CurrentCultureIgnoreCase))
                    FileType = MOTORDBFILETYPE.SERVO;
                else if (type.Equals("Alleria-SERVO2", System.StringComparison.CurrentCultureIgnoreCase))
                    FileType = MOTORDBFILETYPE.SERVO2;
                else if (type.Equals("Alleria-POS",System.StringComparison.CurrentCultureIgnoreCase))
                    FileType = MOTORDBFILETYPE.POS;
                else if (type.Equals("Alleria-SPEED", System.StringComparison.CurrentCultureIgnoreCase))
                    FileType = MOTORDBFILETYPE.SPEED;
                else// unknown device
                    FileType = MOTORDBFILETYPE.UNKNOWN;

                // The version must be exactly 1.0.0, compared case-sensitively. Any other version
                // leaves the result at FILEOPEN and loads nothing.
                if (ver.Equals("1.0.0"))
                {
                    List<MOTORDB_DATA> cmdlist;
                    return_code = LoadFileVer100(tokendoc, out cmdlist);
                    if (return_code == DOWNLOAD_RESULT.SUCCESS)
                    {
                        if (cmdlist.Count > 0)
                        {
                            CmdList = cmdlist;
                            Loaded = true;
                        }
                    }
                }
            }
            return return_code;
        }

        public bool ExportToFile(string sfilepathname)
        {
            return true;
        }

        public static bool Verify(string sfilepathname)
        {
            MotorDBFile_json file = new MotorDBFile_json();
            return (file.LoadFile(sfilepathname) == DOWNLOAD_RESULT.SUCCESS);
        }

        private DOWNLOAD_RESULT LoadFileVer100(Newtonsoft.Json.Linq.JToken tokenDoc, out List<MOTORDB_DATA> cmdlist)
        {
            cmdlist = new List<MOTORDB_DATA>();

            if (tokenDoc == null)
            {
                return DOWNLOAD_RESULT.FILEOPEN;
            }

            uint cmd_counter = 0;
            uint unknown_counter = 0;

            // A document without an Operations token is WRONGFILE.
            Newtonsoft.Json.Linq.JToken tokenOps = tokenDoc.SelectToken("Operations");
            if (tokenOps == null)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            foreach (Newtonsoft.Json.Linq.JToken token in tokenOps)
            {
                string op = token.Value<string>("Operation");
                if (op == null)
                    return DOWNLOAD_RESULT.WRONGFILE;
                // Index is read as a ushort and Data as a long that is cast to int. In an
                // unchecked context the cast keeps the low 32 bits, so a Data of 4294967295
                // becomes -1.
                ushort addr = token.Value<ushort>("Index");
                int data = (int)token.Value<long>("Data");
                // Only an Operation of exactly MDA, compared case-sensitively, becomes a write
                // command, and every other operation is counted as unknown.
                if (op.Equals("MDA"))
                {
                    cmd_counter++;
                    cmdlist.Add(new MOTORDB_DATA(MOTORDB_CMD.WRITE, addr, data));
                }
                else
                {
                    unknown_counter++;
                }
            }

            // There must be more MDA entries than other entries. For example, 3 MDA and 2 others
            // succeed with 3 commands, 3 and 3 fail, and an empty Operations array fails with 0
            // and 0.
            if (cmd_counter <= unknown_counter)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            return DOWNLOAD_RESULT.SUCCESS;
        }
    }
}
