/*
 * Packs a raw firmware image into an .efw file: a 256-byte header followed by the source bytes
 * unchanged. ConvertFirmwareFile reads the whole source, computes the checksum and has
 * FW_HEADER.GetBytes lay out the header, whose fields VerifyROMFile in DevicePOS reads back. It
 * returns false when the source cannot be read or the output cannot be written.
 */
using System;
using System.IO;
using System.Text;

namespace NetworkModule
{
    public class EtherCATEfwFile
    {
        public static bool ConvertFirmwareFile(string sSrcFilePathName, uint filetype, string sOutFilePathName)
        {
            byte[] srcbytes;
            try
            {
                srcbytes = File.ReadAllBytes(sSrcFilePathName);
            }
            catch(Exception)
            {
                return false;
            }

            string srcfilename = Path.GetFileNameWithoutExtension(sSrcFilePathName);
            uint filelength = (uint)srcbytes.Length;
            uint checksum = 0;
            // Bitwise NOT of the byte sum: bytes 0x10 and 0x20 sum to 0x30, giving 0xFFFFFFCF.
            for (uint i = 0; i < filelength; ++i)
                checksum += (byte)srcbytes[i];
            checksum = ~checksum;

            byte[] efwheaderbytes = FW_HEADER.GetBytes(filetype, filelength, checksum, srcfilename);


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

            // The writer is closed on both paths; a failed write can leave a partial output file.
            if (writer != null)
                writer.Close();
            return bRet;
        }

        public class FW_HEADER
        {
            public static byte[] GetBytes(uint filetype, uint filelength, uint filechecksum, string filename)
            {
                // Each integer takes four bytes in machine byte order: header size 256 at 0,
                // version 1 at 4, type at 8, length at 12, checksum at 16, then the name from byte
                // 20; the rest stays zero.
                byte[] buffer = new byte[MAX_FW_HEADER_SIZE];
                for (int i = 0; i < MAX_FW_HEADER_SIZE; ++i)
                    buffer[i] = 0;
                Array.Copy(BitConverter.GetBytes(MAX_FW_HEADER_SIZE), 0, buffer, 0, 4);
                Array.Copy(BitConverter.GetBytes(HEADER_VERSION), 0, buffer, 4, 4);
                Array.Copy(BitConverter.GetBytes(filetype), 0, buffer, 8, 4);
                Array.Copy(BitConverter.GetBytes(filelength), 0, buffer, 12, 4);
                Array.Copy(BitConverter.GetBytes(filechecksum), 0, buffer, 16, 4);
                // The copy length counts UTF-8 bytes, capped at 128 and kept on a character
                // boundary.
                byte[] namebytes = Encoding.UTF8.GetBytes(filename);
                int namelen = Math.Min(namebytes.Length, MAX_FW_FNAME_SIZE);
                // A three-byte character starting at byte 127 would be cut at 128, so namelen
                // backs up to 127 and that character is left out.
                while (namelen > 0 && namelen < namebytes.Length && (namebytes[namelen] & 0xC0) == 0x80)
                    --namelen;
                Array.Copy(namebytes, 0, buffer, 20, namelen);
                return buffer;
            }

            private const int MAX_FW_HEADER_SIZE = 256;
            private const int MAX_FW_FNAME_SIZE = 128;
            private const int HEADER_VERSION = 1;
       }
    }
}
