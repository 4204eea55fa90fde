/*
 * Downloads a motor database file to a drive over an IVCPComm link, and in DownloadFromFile proves
 * each write by reading it back. Only the JSON file format is accepted. When the drive offers the
 * MotorDBROM commands, a ROM session is opened before any parameter traffic. Each list entry is
 * then committed to ROM after the save sequence. SaveToDevice issues the same three save commands,
 * in the same order, on their own.
 */
using System.IO;
using System.Threading;

using Newtonsoft.Json;
using USB_VCP;

namespace NetworkModule
{
    public class MotorDBPOS
    {
        public static DOWNLOAD_RESULT DownloadFromFile(IVCPComm comm, string sFileName)
        {
            IMotorDBFile motorDBFile = null;
            if (MotorDBFile_json.Verify(sFileName))
            {
                motorDBFile = new MotorDBFile_json();
            }

            if (motorDBFile == null)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            // Stays 0 when the drive lacks ROM commands or Init returns false. Only ERROR stops
            // the download.
            MOTORDBROM_ACCESS memory_access = 0;

            //File Open and check
            DOWNLOAD_RESULT rVal = motorDBFile.LoadFile(sFileName);
            if (rVal != DOWNLOAD_RESULT.SUCCESS)
                return rVal;

            if (comm.isCMD_Available_MotorDBROM)
            {
                if (comm.Command_MotorDBROM_Init(out memory_access))
                {
                    // Polls once per millisecond while the state reads BUSY. A failed Is_Ready
                    // call also ends the wait and leaves the last state in place.
                    do
                    {
                        Thread.Sleep(1);
                    }
                    while (comm.Command_MotorDBROM_Is_Ready(out memory_access) && memory_access == MOTORDBROM_ACCESS.BUSY);
                }

                // Checked once after the wait, so an ERROR from either Init or the last Is_Ready
                // call aborts before any parameter is written.
                if (memory_access == MOTORDBROM_ACCESS.ERROR)
                    return DOWNLOAD_RESULT.CMDFAILED;
            }

            //DO NOT use SDO/BUFF Command if you can Use MAP Command
            foreach (MOTORDB_DATA data in motorDBFile.CmdList)
            {
                if (data.Command == MOTORDB_CMD.WRITE)
                {
                    if (!comm.CmdEx_MotorDBWriteParam(data.Address, data.Value))
                    {
                        rVal = DOWNLOAD_RESULT.CMDFAILED;
                        break;
                    }
                }
            }

            // The read-back pass runs even if the write pass already failed, and it can only turn
            // rVal to CMDFAILED, never back to SUCCESS. Entries other than WRITE are skipped in
            // both passes.
            foreach (MOTORDB_DATA data in motorDBFile.CmdList)
            {
                if (data.Command == MOTORDB_CMD.WRITE)
                {
                    int checkValue;
                    if (!comm.CmdEx_MotorDBReadParam(data.Address, out checkValue))
                    {
                        rVal = DOWNLOAD_RESULT.CMDFAILED;
                        break;
                    }
                    int targetValue = data.Value;

                    if (checkValue != targetValue)
                    {
                        rVal = DOWNLOAD_RESULT.CMDFAILED;
                        break;
                    }
                }
            }

            //SDO/BUFF Command can be a slow command, so need to delay
            if (rVal == DOWNLOAD_RESULT.SUCCESS)
            {
                // Runs only when every write and read-back matched. Unlike the passes above, a
                // failure here returns at once and skips the ROM commit below.
                if (!comm.CmdEx_MotorDBSaveDriveParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                if (!comm.CmdEx_MotorDBVerifyMotorParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                if (!comm.CmdEx_MotorDBSaveMotorParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                Thread.Sleep(100);
            }

            // The ROM commit runs whatever rVal holds, so a failed write or read-back still
            // reaches WriteItem and the returned value then carries that failure. Indices cover
            // every list entry, WRITE or not, from 0 to Count-1.
            if (comm.isCMD_Available_MotorDBROM)
            {
                for (ushort i = 0; i < motorDBFile.CmdList.Count; i++)
                {
                    if (!comm.Command_MotorDBROM_WriteItem(i, out memory_access))
                        return DOWNLOAD_RESULT.CMDFAILED;

                    if (memory_access == MOTORDBROM_ACCESS.ERROR)
                        return DOWNLOAD_RESULT.CMDFAILED;
                }

                if (!comm.Command_MotorDBROM_WriteDone(out memory_access))
                    return DOWNLOAD_RESULT.CMDFAILED;

                if (memory_access == MOTORDBROM_ACCESS.ERROR)
                    return DOWNLOAD_RESULT.CMDFAILED;
            }

            return rVal;
        }

        /// <summary>
        /// Runs the three-step save without touching any parameter or the ROM, and stops at the
        /// first failing step.
        /// </summary>
        public static DOWNLOAD_RESULT SaveToDevice(IVCPComm comm)
        {
            if (!comm.CmdEx_MotorDBSaveDriveParam())
                return DOWNLOAD_RESULT.CMDFAILED;

            if (!comm.CmdEx_MotorDBVerifyMotorParam())
                return DOWNLOAD_RESULT.CMDFAILED;

            if (!comm.CmdEx_MotorDBSaveMotorParam())
                return DOWNLOAD_RESULT.CMDFAILED;

            return DOWNLOAD_RESULT.SUCCESS;
        }
    }
}
