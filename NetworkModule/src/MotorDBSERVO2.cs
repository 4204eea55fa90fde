/*
 * Moves motor and encoder settings between a drive reached through IVCPComm and either a parameter
 * file or a cached parameter table. The static download methods load a file, write its WRITE
 * entries and then persist them with save commands. The instance side works in two calls.
 * LoadEncoderFromDevice fills m_dictParam with the mechanism type, the pitch and a derived encoder
 * resolution, and the Param_ properties edit those cached values. SaveEncoderToDevice then writes
 * them back and saves. IsEncoderResolutionAvailable checks a resolution against a fixed limit for
 * each mechanism type.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using USB_VCP;

namespace NetworkModule
{
    //Data MotorDB/SERVO2 File Structure
    // |NMOT| Command Address 	Value
    // |NMOT| ENCRESOL [E_PRESLO]_[E_PRES] [E_MECHTYPE] [E_PITCH] [E_GEARRATIO]
    // |NMOT| Command Address 	Value
    // |NMOT| Command Address 	Value
    public class MotorDBSERVO2
    {
        /// <summary>
        /// Drive parameter addresses; the same numbers serve as keys in m_dictParam.
        /// </summary>
        const ushort ADDR_ENCRES = 55; // SDO
        const ushort ADDR_FB_STEPSIZE = 56;
        const ushort ADDR_MECHTYPE = 1000; // MAP
        const ushort ADDR_PITCHSIZE = 1001;

        /// <summary>
        /// Filled only by LoadEncoderFromDevice. An empty cache is how SaveEncoderToDevice tells
        /// that no load has happened.
        /// </summary>
        private Dictionary<ushort, int> m_dictParam = new Dictionary<ushort, int>();

        public MotorDBSERVO2()
        {
        }

        public static DOWNLOAD_RESULT DownloadFromFile(IVCPComm comm, string sFileName)
        {
            IMotorDBFile motorDBFile = null;
            // The JSON check comes first, so a file that passes both checks is read as JSON.
            if (MotorDBFile_json.Verify(sFileName))
            {
                motorDBFile = new MotorDBFile_json();
            }
            else if (MotorDBFile_SERVO2.Verify(sFileName))
            {
                motorDBFile = new MotorDBFile_SERVO2();
            }

            if (motorDBFile == null)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            //File Open and check
            DOWNLOAD_RESULT rVal = motorDBFile.LoadFile(sFileName);
            if (rVal != DOWNLOAD_RESULT.SUCCESS)
                return rVal;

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

            //SDO/BUFF Command can be a slow command, so need to delay
            if (rVal == DOWNLOAD_RESULT.SUCCESS)
            {
                // Unlike MotorDBPOS, no read-back is done here. Any write failure skips all three
                // saves and the 100 ms delay.
                if (!comm.CmdEx_MotorDBSaveDriveParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                if (!comm.CmdEx_MotorDBVerifyMotorParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                if (!comm.CmdEx_MotorDBSaveMotorParam())
                    return DOWNLOAD_RESULT.CMDFAILED;

                Thread.Sleep(100);
            }

            return rVal;
        }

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

        //CTRL-Z POS Only
        public static bool IsEncoderResolutionAvailable(byte mechtype, UInt32 pitchsize, UInt32 encres)
        {
            // Rotary compares encres directly, while linear and belt first convert it to a
            // per-pitch figure. For linear, pitch 10 with encres 1 gives 10*1000/1 = 10000, which
            // is within 12500. For belt, pitch 1 with encres 3 gives 50000/3 = 16666, which is
            // rejected. Any mechtype other than 0, 1 or 2 is rejected.
            if (0 == mechtype) //ROTARY_TYPE
            {
                if (encres > 12500) //60 rpm
                    return false;
            }
            else if (1 == mechtype) //LINEAR_TYPE
            {
                if (encres == 0) //overflow
                    return false;

                UInt32 lVal2 = (pitchsize * 1000) / encres;
                if (lVal2 > 12500) //60 fps
                    return false;
            }
            else if (2 == mechtype) //BELT_TYPE
            {
                if (encres == 0) //overflow
                    return false;

                UInt32 lVal2 = (pitchsize * 50000) / encres;
                if (lVal2 > 12500) //60 fps
                    return false;
            }
            else
            {
                return false;
            }

            return true;
        }

        //CTRL-Z POS Only
        public static DOWNLOAD_RESULT LoadFBStepSizeFromDevice(IVCPComm comm, out int fbstepsize)
        {
            if (!comm.CmdEx_MotorDBReadParam(ADDR_FB_STEPSIZE, out fbstepsize))
                return DOWNLOAD_RESULT.CMDFAILED;

            return DOWNLOAD_RESULT.SUCCESS;
        }

        public DOWNLOAD_RESULT LoadEncoderFromDevice(IVCPComm comm)
        {
            // Cleared first, so a failed read leaves the cache empty and SaveEncoderToDevice then
            // returns NOTLOADED instead of writing stale values.
            m_dictParam.Clear();

            int mechtype;
            if (!comm.CmdEx_MotorDBReadParam(ADDR_MECHTYPE, out mechtype))
                return DOWNLOAD_RESULT.CMDFAILED;
            int pitchsize;
            if (!comm.CmdEx_MotorDBReadParam(ADDR_PITCHSIZE, out pitchsize))
                return DOWNLOAD_RESULT.CMDFAILED;
            int encoderresol;
            if (!comm.CmdEx_MotorDBReadParam(ADDR_ENCRES, out encoderresol))
                return DOWNLOAD_RESULT.CMDFAILED;

            // For linear (1) and belt (2), the raw value is turned into the same per-pitch form
            // that IsEncoderResolutionAvailable tests; for example, linear pitch 10 with raw 5
            // gives 2000. Rotary or any other type keeps the raw value, and a raw 0 stays 0, which
            // avoids dividing by zero.
            if (encoderresol != 0)
            {
                if (mechtype == 1)
                    encoderresol = pitchsize * 1000 / encoderresol;
                else if (mechtype == 2)
                    encoderresol = pitchsize * 50000 / encoderresol;
            }

            m_dictParam[ADDR_MECHTYPE] = mechtype;
            m_dictParam[ADDR_PITCHSIZE] = pitchsize;
            m_dictParam[ADDR_ENCRES] = encoderresol;

            return DOWNLOAD_RESULT.SUCCESS;
        }

        public DOWNLOAD_RESULT SaveEncoderToDevice(IVCPComm comm)
        {
            if (m_dictParam.Count <= 0)
            {
                return DOWNLOAD_RESULT.NOTLOADED;
            }

            // Every cached key except ADDR_ENCRES goes out as a plain parameter write, in the
            // dictionary's enumeration order. The first failure returns without saving.
            foreach (KeyValuePair<ushort, int> pair in m_dictParam)
            {
                if (pair.Key == ADDR_ENCRES) //need to use ECAT_Set_EncoderResolution
                    continue;

                if (!comm.CmdEx_MotorDBWriteParam(pair.Key, pair.Value))
                {
                    return DOWNLOAD_RESULT.CMDFAILED;
                }
            }

            // The resolution is sent after the other writes, through its own command and cast to
            // UInt32.
            if (m_dictParam.ContainsKey(ADDR_ENCRES))
            {
                if (!comm.CmdEx_MotorDBEncoderResolution((UInt32)m_dictParam[ADDR_ENCRES]))
                {
                    return DOWNLOAD_RESULT.CMDFAILED;
                }
            }

            // Saves drive parameters, then motor parameters; unlike SaveToDevice there is no
            // verify step between them.
            if (!comm.CmdEx_MotorDBSaveDriveParam())
                return DOWNLOAD_RESULT.CMDFAILED;
            if (!comm.CmdEx_MotorDBSaveMotorParam())
                return DOWNLOAD_RESULT.CMDFAILED;

            int encoderresol;
            comm.CmdEx_MotorDBReadParam(ADDR_ENCRES, out encoderresol); // Encoder Resolution = 0 in Linear

            return DOWNLOAD_RESULT.SUCCESS;
        }

        /// <summary>
        /// Returns 0 for a key not in the cache, so the Param_ getters read 0 before a load.
        /// </summary>
        int GetParameter(UInt16 index)
        {
            int val;
            m_dictParam.TryGetValue(index, out val);
            return val;
        }

        /// <summary>
        /// Only updates keys that are already present, so setting a Param_ property before
        /// LoadEncoderFromDevice has no effect.
        /// </summary>
        void SetParameter(UInt16 index, int lValue)
        {
            if (m_dictParam.ContainsKey(index))
            {
                m_dictParam[index] = lValue;
            }
        }

        public int Param_EncoderResolution
        {
            get { return GetParameter(ADDR_ENCRES); }
            set { SetParameter(ADDR_ENCRES, value); }
        }

        //Encoder
        public int Param_MechType
        {
            get { return GetParameter(ADDR_MECHTYPE); }
            set { SetParameter(ADDR_MECHTYPE, value); }
        }
        public int Param_PitchSize
        {
            get { return GetParameter(ADDR_PITCHSIZE); }
            set { SetParameter(ADDR_PITCHSIZE, value); }
        }


        //CTRL-Z MOTOR
        public static DOWNLOAD_RESULT DownloadMotorInfoFromFile(IVCPComm comm, string file)
        {
            IMotorDBFile motorDBFile = null;
            // Only the SERVO2 text format is accepted here, not JSON.
            if (MotorDBFile_SERVO2.Verify(file))
            {
                motorDBFile = new MotorDBFile_SERVO2();
            }

            if (motorDBFile == null)
            {
                return DOWNLOAD_RESULT.WRONGFILE;
            }

            //File Open and check
            DOWNLOAD_RESULT rVal = motorDBFile.LoadFile(file);
            if (rVal != DOWNLOAD_RESULT.SUCCESS)
                return rVal;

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
                else
                {
                    // A non-WRITE entry marks the result FILEVERIFY, but the loop keeps writing
                    // later entries, and a later write failure replaces it with CMDFAILED. Either
                    // result skips SaveMotorInfo.
                    rVal = DOWNLOAD_RESULT.FILEVERIFY;
                }
            }

            if (rVal == DOWNLOAD_RESULT.SUCCESS)
            {
                if (!comm.CmdEx_MotorDBSaveMotorInfo())
                    return DOWNLOAD_RESULT.CMDFAILED;
            }

            return rVal;
        }
    }
}
