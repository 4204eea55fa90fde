using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using USB_VCP;

namespace NetworkModule
{
    /// <summary>
    /// Turns the drive's log messages into readable text with the object list of the drive. A
    /// message may name an object as {O:id} and an error code as {E:code} (decimal or 0x hex);
    /// these become the object's name and the error's comment in OBJ_ERR_CODE's value comments.
    /// A token with no match stays as it is. For example "{O:16} lost, {E:0x12}" with object 16
    /// named OBJ_CUR_POS and error 18 commented "Position error" gives "OBJ_CUR_POS lost,
    /// Position error".
    /// </summary>
    public class VCPComm_LogTranslator
    {
        private static readonly Regex m_Token = new Regex(@"\{([OE]):(0x[0-9A-Fa-f]{1,8}|\d{1,9})\}");
        private readonly List<ObjectInfo> m_Objects;

        public VCPComm_LogTranslator(List<ObjectInfo> objects)
        {
            m_Objects = objects ?? new List<ObjectInfo>();
        }

        public void TranslateMessage(LOGMSG_PACKET pkt)
        {
            string message = pkt.Message ?? "";
            pkt.TranslateMessage(m_Token.Replace(message, match =>
            {
                string sval = match.Groups[2].Value;
                int value = sval.StartsWith("0x") ? Convert.ToInt32(sval, 16) : int.Parse(sval);
                string text;
                if (match.Groups[1].Value == "O")
                    text = m_Objects.Find(obj => obj.ID == value)?.Name;
                else
                    text = TranslateErrorCodeMessage(value);
                return string.IsNullOrEmpty(text) ? match.Value : text;
            }));
        }

        /// <summary>
        /// The comment of the error code in OBJ_ERR_CODE's value comments, or "" when there is none.
        /// </summary>
        public string TranslateErrorCodeMessage(int errorcode)
        {
            ObjectInfo objErr = m_Objects.Find(obj => obj.Name == "OBJ_ERR_CODE");
            return objErr != null ? objErr.GetValueComment(errorcode) : "";
        }
    }
}
