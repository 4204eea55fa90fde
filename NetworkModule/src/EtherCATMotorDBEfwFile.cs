/*
 * Turns a text motor database into an .efw file of type 0x121 with the base class's header.
 * GetMotorDBBuffer scans the text for index and address lines and packs each accepted pair into
 * eight bytes; ConvertMotorDBFile checksums those bytes and writes header plus data.
 * GenerateOutputFileName builds the output name from a six-digit prefix and a motor type found in
 * the input name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NetworkModule
{
    public class EtherCATMotorDBEfwFile : EtherCATEfwFile
    {
        private const uint FILETYPE = 0x121;

        static string GetMotorType(string sMotorDBFileName)
        {
            // Returns the whole matched motor type name, .txt included, or an empty string.
            Regex modelTypeSearchPattern = new Regex("(M[0-9]+_([A-Z]){3}_([0-9]){2}(S|M|L|XL)_(A|B|C|D|E|F)_V[0-9]+.txt)");
            Match m = modelTypeSearchPattern.Match(sMotorDBFileName);
            if (!m.Success)
                return "";
            return m.Value;
        }
        static string GetDate(string sMotorDBFileName)
        {
            // The first six digits followed by an underscore, with the underscore kept so it can
            // be prefixed directly.
            Regex dateSearchPattern = new Regex("(([0-9]){6}_)");
            Match m = dateSearchPattern.Match(sMotorDBFileName);
            if (!m.Success)
                return ""; 
            return m.Value;
        }
        public static string GenerateOutputFileName(string sMotorDBFilePathName)
        {
            var sMotorDBFileName = Path.GetFileName(sMotorDBFilePathName);
            var motortype = GetMotorType(sMotorDBFileName);
            var date = GetDate(sMotorDBFileName);
            // For 123456_M1_ABC_12S_A_V2.txt both parts match, the name stays
            // 123456_M1_ABC_12S_A_V2.txt and ends as ECATFW__123456_M1_ABC_12S_A_V2.efw; with no
            // motor type it becomes ECATFW__MotorDB.efw even if digits were found.
            if(motortype.Length > 0 && date.Length > 0)
                sMotorDBFileName = date + motortype;
            else if (motortype.Length > 0)
                sMotorDBFileName = motortype;
            else
                sMotorDBFileName = "MotorDB";

            sMotorDBFileName = Path.GetFileNameWithoutExtension(sMotorDBFileName) + ".efw";

            if(!sMotorDBFileName.StartsWith("ECATFW__"))
                sMotorDBFileName = "ECATFW__" + sMotorDBFileName;
            return sMotorDBFileName;
        }

        static byte[] GetMotorDBBuffer(string sMotorDBFilePathName)
        {
            List<byte> buffers = new List<byte>();

            StreamReader file = null;
            try
            {
                file = new StreamReader(sMotorDBFilePathName);
                string strline;
                int iIndex = 0;
                int iDataAddr = 0;
                int iData = 0;
                // Lines of three characters or fewer after trimming are skipped, as is any line
                // not starting with mad or mda in any case; the number after the prefix may carry
                // spaces.
                while ((strline = file.ReadLine()) != null)
                {
                    strline = strline.Trim();
                    if (strline.Length <= 3)
                        continue;
                    if (strline.StartsWith("mad", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // An unparsable mad line leaves the current index as it was; it starts at
                        // 0.
                        if (Int32.TryParse(strline.Substring(3), out iData))
                            iIndex = iData;
                        continue;
                    }
                    if (strline.StartsWith("mda", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (Int32.TryParse(strline.Substring(3), out iData))
                        {
                            iDataAddr = iData;
                            // A pair is kept only for index 0 to 32 or 40 to 90. With mad 5 then
                            // mda 1200 the bytes are 05 00 00 00 B0 04 00 00 on a little-endian
                            // machine; later mda lines reuse the same index.
                            if ((iIndex >= 0 && iIndex < 33) || (iIndex >= 40 && iIndex < 91))
                            {
                                byte[] buffindex = BitConverter.GetBytes(iIndex);
                                buffers.Add(buffindex[0]);
                                buffers.Add(buffindex[1]);
                                buffers.Add(buffindex[2]);
                                buffers.Add(buffindex[3]);
                                byte[] buffaddr = BitConverter.GetBytes(iDataAddr);
                                buffers.Add(buffaddr[0]);
                                buffers.Add(buffaddr[1]);
                                buffers.Add(buffaddr[2]);
                                buffers.Add(buffaddr[3]);
                            }
                        }
                        continue;
                    }
                }
                file.Close();
            }
            catch(Exception ) { file?.Close(); }

            return buffers.ToArray();
        }

        public static bool ConvertMotorDBFile(string sMotorDBFilePathName, string sOutFilePathName)
        {
            string filename = Path.GetFileName(sMotorDBFilePathName);
            byte[] srcbytes = GetMotorDBBuffer(sMotorDBFilePathName);
            // No accepted pairs means no output file is created.
            if (srcbytes.Length == 0)
                return false;

            uint checksum = 0;
            for (int i = 0; i < srcbytes.Length; ++i)
                checksum += srcbytes[i];
            checksum = ~checksum;


            // Unlike the base conversion, the header name keeps its extension.
            byte[] efwheaderbytes = FW_HEADER.GetBytes(FILETYPE, (uint)srcbytes.Length, checksum, filename);


            BinaryWriter writer = null;
            bool bRet = true;
            try
            {
                writer = new BinaryWriter(File.Open(sOutFilePathName, FileMode.Create));
                writer.Write(efwheaderbytes);
                writer.Write(srcbytes);
            }
            catch(Exception)
            {
                bRet = false;
            }

            if (writer != null)
                writer.Close();
            return bRet;

        }
    }
}
