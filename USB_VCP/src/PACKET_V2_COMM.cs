/*
 * Packet for device-information and feature queries. Its payload is read either as two 32-bit
 * words at bytes 4 and 8 or as a NUL-terminated string from byte 4. Two static helpers turn a
 * packed 32-bit version word into its component bytes, dropping 0xFF filler in the high bytes, and
 * return them as a number array or a dotted string.
 */
using System;
using System.Collections.Generic;

namespace USB_VCP
{
    public class PACKET_V2_COMM : PACKET_V2_BASE
    {
        public enum FEATURE_TYPE
        {
            MOTOR_DB_ROM = 55,
            READ_ECAT_REGISTER = 182,
            USE_PACKET_TIMING = 186,
        }

        public enum INFO_TYPE
        {
            /// <summary>
            /// Device Type ID
            /// </summary>
            DEVICE_TYPE = (int)1,

            NETWORK_TYPE,

            MODEL_TYPE,

            CONFIG_NETWORK,

            DATA_STRUCT = (int)5,

            ROM_TYPE,

            HW_VERSION = (int)16,

            FW_VERSION,

            FW_2ND_VER,

            ID_VALUE,

            USERIN_CNT = (int)32,

            USEROUT_CNT,

            MOTOR_NO = 48,
        }

        /// <summary>
        /// Data Offset
        /// </summary>
        protected const byte OFFSET_DATA1 = 4;

        /// <summary>
        /// Data2 Offset
        /// </summary>
        protected const byte OFFSET_DATA2 = 8;

        /// <summary>
        /// No response or invalid command
        /// </summary>
        public const byte CMD_NOK = 0;

        /// <summary>
        /// Getting Device Informations
        /// </summary>
        public const byte CMD_DEVICE_INFO = 1;

        /// <summary>
        /// Getting Features Informations
        /// </summary>
        public const byte CMD_FEATURE_AVAIL = 2;

        public PACKET_V2_COMM()
            : base()
        {
        }

        public PACKET_V2_COMM(PACKET_V2_BASE frame)
            : base(frame)
        {
        }

        public UInt32 Data
        {
            get { return ReadFrameDataUint32(OFFSET_DATA1); }
            set { WriteFrameDataUint32(OFFSET_DATA1, value); }
        }

        /// <summary>
        /// Data2 and Text have no setters. Text starts at byte 4, so it overlaps Data and Data2.
        /// </summary>
        public UInt32 Data2
        {
            get { return ReadFrameDataUint32(OFFSET_DATA2); }
        }

        public string Text
        {
            get { return ReadFrameDataString(OFFSET_DATA1); }
        }

        /// <summary>
        /// Walks the version bytes from the highest index down and starts collecting at the first
        /// byte that is not 0xFF, so only leading 0xFF bytes are skipped; Reverse restores
        /// low-index-first order. Example on a little-endian host: 0xFFFF0201 gives bytes 01 02 FF
        /// FF, collects 2 then 1, and returns [1,2]. 0xFFFFFFFF returns an empty array, and an 0xFF
        /// between kept bytes is kept.
        /// </summary>
        public static UInt32[] ConvertVersionInfoToArray(UInt32 version)
        {
            List<UInt32> result = new List<uint>();
            byte[] vbytes = BitConverter.GetBytes(version);

            bool ischecked = true;
            for (int i=vbytes.Length-1; i>=0; i--)
            {
                if (vbytes[i] != 0xFF) ischecked = false;
                if (!ischecked) result.Add((UInt32)vbytes[i]);
            }
            result.Reverse();
            return result.ToArray();
        }

        public static string ConvertVersionInfoToString(UInt32 version)
        {
            List<UInt32> result = new List<uint>();
            byte[] vbytes = BitConverter.GetBytes(version);

            bool ischecked = true;
            string str = "";
            for (int i = vbytes.Length - 1; i >= 0; i--)
            {
                if (vbytes[i] != 0xFF) ischecked = false;
                if (!ischecked) result.Add((UInt32)vbytes[i]);
            }

            if (result.Count > 0)
            {
                result.Reverse();
                // Uses the same scan as ConvertVersionInfoToArray. Each part is zero-padded to two
                // digits and joined with dots, so [1,2] gives "01.02" while 255 stays "255"; an
                // all-0xFF version yields "".
                str = result[0].ToString("D2");
                for(int i=1; i<result.Count; i++)
                {
                    str += $".{result[i]:D2}";
                }
            }

            return str;
        }
    }
}
