using System.Collections.Generic;

using USB_VCP;

namespace NetworkModule
{
    /// <summary>
    /// Gives the drive's log messages as the drive sent them, and the texts of error codes from
    /// the value comments of OBJ_ERR_CODE in the object list of the drive.
    /// </summary>
    public class VCPComm_LogTranslator
    {
        private readonly List<ObjectInfo> m_Objects;

        public VCPComm_LogTranslator(List<ObjectInfo> objects)
        {
            m_Objects = objects ?? new List<ObjectInfo>();
        }

        public void TranslateMessage(LOGMSG_PACKET pkt)
        {
            pkt.TranslateMessage(pkt.Message);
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
