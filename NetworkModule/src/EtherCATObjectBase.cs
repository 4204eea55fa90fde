/*
 * Holds one CoE object's or SDO's description (name, bit length, access mask and internal data
 * type) together with a raw value buffer. It converts between that buffer and numbers, display
 * text and hex strings. UpdateObjectInfo must run first, because it sets the internal type that
 * every conversion switches on. The static ConvertType overloads turn an ESI type name into a
 * numeric code, then a code plus bit length into the internal type. Optional value and bit
 * comments loaded from an XML node give callers a label for a stored number or for individual
 * bits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using USB_VCP;

namespace NetworkModule
{
    /// <summary>
    /// Object info 혹은 SDO info 를 저장하는 모듈
    /// </summary>
    public class EtherCATObjectBase : IEditableItem
    {
        #region variable
        //Access Flags
        public const ushort ACCESS_READ = 0x0007;
        /// <summary>
        /// ACCESS_WRITE is the union of the three state-specific write bits (0x0008 | 0x0010 |
        /// 0x0020 = 0x0038), so a test against it is true if writing is allowed in any one state.
        /// </summary>
        public const ushort ACCESS_WRITE = 0x0038;
        public const ushort ACCESS_WRITE_PREOP = 0x0008;
        public const ushort ACCESS_WRITE_SAFEOP = 0x0010;
        public const ushort ACCESS_WRITE_OP = 0x0020;
        /// <summary>
        /// The backup bit lies outside the read, write and mapping bits, so it combines freely with
        /// them.
        /// </summary>
        public const ushort ACCESS_BACKUP = 0x0100;
        /// <summary>
        /// ACCESS_PDOMAPPING is RX | TX (0x0040 | 0x0080); IsPDOmappable tests it for either
        /// direction.
        /// </summary>
        public const ushort ACCESS_PDOMAPPING = 0x00C0;
        public const ushort ACCESS_PDOMAPPING_RX = 0x0040;
        public const ushort ACCESS_PDOMAPPING_TX = 0x0080;
        /// <summary>
        /// Name is empty, length and access are 0, and the type is UNKNOWN until UpdateObjectInfo
        /// is called, so conversions return their defaults before then.
        /// </summary>
        string m_name = string.Empty;
        /// <summary>
        /// Object Name
        /// </summary>
        public string Name { get { return m_name; } }
        /// <summary>
        /// ID and SubIndex default to 0 and DetailName to an empty string; derived types may
        /// override them.
        /// </summary>
        public virtual ushort ID { get { return 0; } }
        public virtual byte SubIndex { get { return 0; } }
        /// <summary>
        /// 상세 이름 (상세설명이 없는 경우 이름)
        /// </summary>
        public virtual string DetailName
        {
            get { return ""; }
        }
        /// <summary>
        /// data type
        /// </summary>
        public OBJ_DATA_TYPE DataType
        {
            // Types with no mapping, including UNKNOWN, are reported as INT.
            get
            {
                switch (m_type)
                {
                    case ECAT_DATA_TYPE.BOOL: return OBJ_DATA_TYPE.BOOL;
                    case ECAT_DATA_TYPE.INT8: return OBJ_DATA_TYPE.INT8;
                    case ECAT_DATA_TYPE.INT16: return OBJ_DATA_TYPE.INT16;
                    case ECAT_DATA_TYPE.INT: return OBJ_DATA_TYPE.INT;
                    case ECAT_DATA_TYPE.UINT8: return OBJ_DATA_TYPE.UINT8;
                    case ECAT_DATA_TYPE.UINT16: return OBJ_DATA_TYPE.UINT16;
                    case ECAT_DATA_TYPE.UINT: return OBJ_DATA_TYPE.UINT;
                    case ECAT_DATA_TYPE.UINT64: return OBJ_DATA_TYPE.UINT64;
                    case ECAT_DATA_TYPE.STRING: return OBJ_DATA_TYPE.STRING;
                    case ECAT_DATA_TYPE.HEX8: return OBJ_DATA_TYPE.HEX8;
                    case ECAT_DATA_TYPE.HEX16: return OBJ_DATA_TYPE.HEX16;
                    case ECAT_DATA_TYPE.HEX: return OBJ_DATA_TYPE.HEX;
                }
                return OBJ_DATA_TYPE.INT;
            }
        }
        ECAT_DATA_TYPE m_type = ECAT_DATA_TYPE.UNKNOWN;
        public ECAT_DATA_TYPE ECATDataType { get { return m_type; } }
        /// <summary>
        /// Holds a size in bits as read from BitSize; TypeName divides it by 8 for strings.
        /// </summary>
        ushort m_length;
        public ushort Length { get { return m_length; } }
        ushort m_access = 0;
        public ushort Access { get { return m_access; } }
        /// <summary>
        /// Both the buffer setter and UpdateValueBuffer store the caller's array reference, so
        /// later changes to that array show up in Value and ToString.
        /// </summary>
        byte[] m_buffer = null;
        public byte[] buffer { get { return m_buffer; } set { m_buffer = value; } }
        #endregion
        public EtherCATObjectBase()
        {

        }
        /// <summary>
        /// Call this before any value conversion: the raw type code is combined with the bit length
        /// to choose m_type, which Value, ToString, ToHexString and both SetValue overloads switch
        /// on. Example: code 0x0FFF with length 16 gives UINT16.
        /// </summary>
        public void UpdateObjectInfo(string name, ushort type, ushort length, ushort access)
        {
            m_name = name;
            m_length = length;
            m_type = ConvertType(type, length);
            m_access = access;
        }
        public void UpdateValueBuffer(byte[] buff)
        {
            m_buffer = buff;
        }
        /// <summary>
        /// data type의 이름 
        /// </summary>
        public string TypeName
        {
            get
            {
                switch (m_type)
                {
                    case ECAT_DATA_TYPE.BOOL: return "BOOL";
                    case ECAT_DATA_TYPE.INT8: return "INT8";
                    case ECAT_DATA_TYPE.INT16: return "INT16";
                    case ECAT_DATA_TYPE.INT: return "INT32";
                    case ECAT_DATA_TYPE.UINT8: return "UINT8";
                    case ECAT_DATA_TYPE.UINT16: return "UINT16";
                    case ECAT_DATA_TYPE.UINT: return "UINT32";
                    case ECAT_DATA_TYPE.UINT64: return "UINT64";
                    // Example: an 80-bit string is shown as STRING(10).
                    case ECAT_DATA_TYPE.STRING: return string.Format("STRING({0})", m_length/8);
                    case ECAT_DATA_TYPE.HEX8: return "BYTE";
                    case ECAT_DATA_TYPE.HEX16: return "WORD";
                    case ECAT_DATA_TYPE.HEX: return "DWORD";
                }
                // Types without a label, such as UNKNOWN, fall back to the enum member's name.
                return m_type.ToString();
            }
        }
        /// <summary>
        /// 버퍼 데이터를 데이터 타입에 알맞게 object로 변환
        /// </summary>
        public object Value()
        {
            // The buffer must hold at least the type's size from offset 0 or BitConverter throws;
            // extra bytes are ignored, and multi-byte values are read in the machine's byte order.
            if (m_buffer != null)
            {
                switch (m_type)
                {
                    case ECAT_DATA_TYPE.INT8: return (sbyte)m_buffer[0];
                    case ECAT_DATA_TYPE.INT16: return (BitConverter.ToInt16(m_buffer, 0));
                    case ECAT_DATA_TYPE.INT: return (BitConverter.ToInt32(m_buffer, 0));
                    case ECAT_DATA_TYPE.BOOL:
                    case ECAT_DATA_TYPE.UINT8:
                    case ECAT_DATA_TYPE.HEX8: return m_buffer[0];
                    case ECAT_DATA_TYPE.UINT16:
                    case ECAT_DATA_TYPE.HEX16: return (BitConverter.ToUInt16(m_buffer, 0));
                    case ECAT_DATA_TYPE.UINT:
                    case ECAT_DATA_TYPE.HEX: return (BitConverter.ToUInt32(m_buffer, 0));
                    case ECAT_DATA_TYPE.UINT64: return (BitConverter.ToUInt64(m_buffer, 0));
                    case ECAT_DATA_TYPE.STRING:
                        // Encoding.Default is the system ANSI code page. The text is cut at the
                        // first NUL.
                        string sVal = Encoding.Default.GetString(m_buffer);
                        int index = sVal.IndexOf('\x00');
                        if (index >= 0)
                            sVal = sVal.Remove(index);
                        return sVal;
                }
            }
            // A null buffer, or a type with no case such as UNKNOWN, yields a boxed int 0 rather
            // than null.
            return 0;
        }
        /// <summary>
        /// Decodes like Value, but hex types become zero-padded 0x text (a HEX16 of 0x1234 reads
        /// "0x1234") and BOOL shows its byte number; a null buffer or an unhandled type gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            if (m_buffer != null)
            {
                switch (m_type)
                {
                    case ECAT_DATA_TYPE.INT8: return ((sbyte)m_buffer[0]).ToString();
                    case ECAT_DATA_TYPE.INT16: return (BitConverter.ToInt16(m_buffer, 0)).ToString();
                    case ECAT_DATA_TYPE.INT: return (BitConverter.ToInt32(m_buffer, 0).ToString());
                    case ECAT_DATA_TYPE.BOOL:
                    case ECAT_DATA_TYPE.UINT8: return m_buffer[0].ToString();
                    case ECAT_DATA_TYPE.UINT16: return (BitConverter.ToUInt16(m_buffer, 0)).ToString();
                    case ECAT_DATA_TYPE.UINT: return (BitConverter.ToUInt32(m_buffer, 0)).ToString();
                    case ECAT_DATA_TYPE.UINT64: return (BitConverter.ToUInt64(m_buffer, 0)).ToString();
                    case ECAT_DATA_TYPE.HEX8: return string.Format("0x{0:X2}", m_buffer[0]);
                    case ECAT_DATA_TYPE.HEX16: return string.Format("0x{0:X4}", BitConverter.ToUInt16(m_buffer, 0));
                    case ECAT_DATA_TYPE.HEX: return string.Format("0x{0:X8}", BitConverter.ToUInt32(m_buffer, 0));
                    case ECAT_DATA_TYPE.STRING:                     
                        string sVal = Encoding.Default.GetString(m_buffer);
                        int index = sVal.IndexOf('\x00');
                        if (index >= 0)
                            sVal = sVal.Remove(index);
                        return sVal;
                }
            }
            return "";
        }
        /// <summary>
        /// 버퍼 데이터를 HEX String 으로 표현
        /// </summary>
        public string ToHexString()
        {
            // Signed types are shown by their raw bits, so an INT16 holding -1 gives "0xFFFF";
            // STRING and unhandled types fall through to ToString, so strings still show as text.
            if (m_buffer != null)
            {
                switch (m_type)
                {
                    case ECAT_DATA_TYPE.BOOL:
                    case ECAT_DATA_TYPE.INT8:
                    case ECAT_DATA_TYPE.UINT8:
                    case ECAT_DATA_TYPE.HEX8: return string.Format("0x{0:X2}", m_buffer[0]);
                    case ECAT_DATA_TYPE.INT16:
                    case ECAT_DATA_TYPE.UINT16:
                    case ECAT_DATA_TYPE.HEX16: return string.Format("0x{0:X4}", BitConverter.ToUInt16(m_buffer, 0));
                    case ECAT_DATA_TYPE.INT:
                    case ECAT_DATA_TYPE.UINT:
                    case ECAT_DATA_TYPE.HEX: return string.Format("0x{0:X8}", BitConverter.ToUInt32(m_buffer, 0));
                    case ECAT_DATA_TYPE.UINT64: return string.Format("0x{0:X16}", BitConverter.ToUInt64(m_buffer, 0));
                }
            }
            return ToString();
        }
        /// <summary>
        /// 객체 변수의 데이터 타입에 맞게 int를 버퍼 형태로 변환
        /// </summary>
        public bool SetValue(int iVal)
        {
            // The buffer is allocated only when null; an existing buffer is overwritten in place
            // from offset 0 and never resized. Values are cut to the type's width without range
            // checks: 300 stored as UINT8 becomes 44, and -1 stored as UINT64 sign-extends to
            // 0xFFFFFFFFFFFFFFFF. STRING and UNKNOWN return false and leave the buffer untouched.
            switch (m_type)
            {
                case ECAT_DATA_TYPE.INT8: //해당 데이터 타입이 설정된 변수의 길이와 맞지 않으면 잘못 작성되지 않도록 주의!!!
                    if (m_buffer == null) m_buffer = new byte[1];
                    m_buffer[0] = (byte)iVal;
                    return true;
                case ECAT_DATA_TYPE.INT16:
                    if (m_buffer == null) m_buffer = new byte[2];
                    Buffer.BlockCopy(BitConverter.GetBytes((short)iVal), 0, m_buffer, 0, 2);
                    return true;
                case ECAT_DATA_TYPE.INT:
                    if (m_buffer == null) m_buffer = new byte[4];
                    Buffer.BlockCopy(BitConverter.GetBytes(iVal), 0, m_buffer, 0, 4);
                    return true;
                case ECAT_DATA_TYPE.BOOL:
                case ECAT_DATA_TYPE.UINT8:
                case ECAT_DATA_TYPE.HEX8:
                    if (m_buffer == null) m_buffer = new byte[1];
                    m_buffer[0] = (byte)iVal;
                    return true;
                case ECAT_DATA_TYPE.UINT16:
                case ECAT_DATA_TYPE.HEX16:
                    if (m_buffer == null) m_buffer = new byte[2];
                    Buffer.BlockCopy(BitConverter.GetBytes((ushort)iVal), 0, m_buffer, 0, 2);
                    return true;
                case ECAT_DATA_TYPE.UINT:
                case ECAT_DATA_TYPE.HEX:
                    if (m_buffer == null) m_buffer = new byte[4];
                    Buffer.BlockCopy(BitConverter.GetBytes((uint)iVal), 0, m_buffer, 0, 4);
                    return true;
                case ECAT_DATA_TYPE.UINT64:
                    if (m_buffer == null) m_buffer = new byte[8];
                    Buffer.BlockCopy(BitConverter.GetBytes((ulong)iVal), 0, m_buffer, 0, 8);
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 객체 변수의 데이터 타입에 맞게 string을 버퍼 형태로 변환
        /// </summary>
        public bool SetValue(string sVal)
        {
            // Unlike the int overload, text outside the type's range fails to parse and returns
            // false with the buffer unchanged. Parsing is decimal in the current culture even for
            // HEX types, so text such as "0x10" is rejected, and STRING values cannot be set here.
            switch (m_type)
            {
                case ECAT_DATA_TYPE.INT8: //해당 데이터 타입이 설정된 변수의 길이와 맞지 않으면 잘못 작성되지 않도록 주의!!!
                    sbyte nVal8;
                    if (!sbyte.TryParse(sVal, out nVal8)) return false;
                    if (m_buffer == null) m_buffer = new byte[1];
                    m_buffer[0] = (byte)nVal8;
                    return true;
                case ECAT_DATA_TYPE.INT16:
                    short nVal16;
                    if (!short.TryParse(sVal, out nVal16)) return false;
                    if (m_buffer == null) m_buffer = new byte[2];
                    Buffer.BlockCopy(BitConverter.GetBytes(nVal16), 0, m_buffer, 0, 2);
                    return true;
                case ECAT_DATA_TYPE.INT:
                    int nVal32;
                    if (!int.TryParse(sVal, out nVal32)) return false;
                    if (m_buffer == null) m_buffer = new byte[4];
                    Buffer.BlockCopy(BitConverter.GetBytes(nVal32), 0, m_buffer, 0, 4);
                    return true;
                case ECAT_DATA_TYPE.BOOL:
                case ECAT_DATA_TYPE.UINT8:
                case ECAT_DATA_TYPE.HEX8:
                    byte unVal8;
                    if (!byte.TryParse(sVal, out unVal8)) return false;
                    if (m_buffer == null) m_buffer = new byte[1];
                    m_buffer[0] = unVal8;
                    return true;
                case ECAT_DATA_TYPE.UINT16:
                case ECAT_DATA_TYPE.HEX16:
                    ushort unVal16;
                    if (!ushort.TryParse(sVal, out unVal16)) return false;
                    if (m_buffer == null) m_buffer = new byte[2];
                    Buffer.BlockCopy(BitConverter.GetBytes(unVal16), 0, m_buffer, 0, 2);
                    return true;
                case ECAT_DATA_TYPE.UINT:
                case ECAT_DATA_TYPE.HEX:
                    uint unVal32;
                    if (!uint.TryParse(sVal, out unVal32)) return false;
                    if (m_buffer == null) m_buffer = new byte[4];
                    Buffer.BlockCopy(BitConverter.GetBytes(unVal32), 0, m_buffer, 0, 4);
                    return true;
                case ECAT_DATA_TYPE.UINT64:
                    ulong unVal64;
                    if (!ulong.TryParse(sVal, out unVal64)) return false;
                    if (m_buffer == null) m_buffer = new byte[8];
                    Buffer.BlockCopy(BitConverter.GetBytes(unVal64), 0, m_buffer, 0, 8);
                    return true;
            }
            return false;
        }
        #region
        /// <summary>
        /// LoadComments sets this to VALUE or BIT, and it stays NONE until one of those branches
        /// succeeds.
        /// </summary>
        private COMMENT_TYPE nCommentType = COMMENT_TYPE.NONE;
        public COMMENT_TYPE CommentType { get { return nCommentType; } }
        /// <summary>
        /// 숫자값에 해당하는 코멘트를 표시
        /// </summary>
        public string GetValueComment()
        {
            if (m_buffer != null)
            {
                // STRING is excluded because its Value is text; every other type is boxed by Value
                // and converted to int for the lookup.
                if (m_type != ECAT_DATA_TYPE.STRING)
                {
                    int value = Convert.ToInt32(this.Value());
                    if (ValueComments.ContainsKey(value))
                        return ValueComments[value];
                }
            }
            return "";
        }
        /// <summary>
        /// Looks up the label for a given number without touching the buffer, and returns an empty
        /// string when none is stored.
        /// </summary>
        public string GetValueComment(int value)
        {
            if (ValueComments.ContainsKey(value))
                return ValueComments[value];
            return "";
        }
        /// <summary>
        /// Returns a new list, so callers may change it without affecting the stored comments.
        /// </summary>
        public List<int> GetKeyList()
        {
            List<int> listKey = new List<int>();
            foreach (int key in ValueComments.Keys)
                listKey.Add(key);
            return listKey;
        }
        /// <summary>
        /// Reverse lookup by exact, case-sensitive label text; it returns the first match in
        /// dictionary order, or false with key set to 0.
        /// </summary>
        public bool GetKey(string value, out int key)
        {
            foreach (KeyValuePair<int, string> kvp in ValueComments)
            {
                if (kvp.Value.Equals(value))
                {
                    key = kvp.Key;
                    return true;
                }
            }
            key = 0;
            return false;
        }
        /// <summary>
        /// Keys are the numeric values from Comment elements, and only LoadComments fills it.
        /// </summary>
        Dictionary<int, string> ValueComments = new Dictionary<int, string>();
        #endregion
        /// <summary>
        /// 해당 비트에 해당하는 코멘트를 표시, 한개 비트에 여러 코멘트를 불러오도록 함 (Comments List)
        /// </summary>
        public List<COMMENT_BIT> BitsComment
        { get { return BitComments; } }
        /// <summary>
        /// Several entries may share a bit number, because each Bit element adds its own entry.
        /// </summary>
        List<COMMENT_BIT> BitComments = new List<COMMENT_BIT>();
        //객체의 존재유무를 나타냄: 디바이스에 의해 지원여부에 따라 이 값을 참조하여 표시하지 않아도 됨
        bool bExist = true;
        /// <summary>
        /// Defaults to true until a caller sets it.
        /// </summary>
        public bool IsExist
        { get { return bExist; } set { bExist = value; } }

        /// <summary>
        /// SDO를 수정 가능한지 판단함.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // True when any write bit is set, including a PreOP-only restriction (0x0008);
                // IsFixed below is always its negation.
                return ((m_access & ACCESS_WRITE) != 0);
            }
        }
        /// <summary>
        /// 자발적인 저장 지원유무 (정저장)
        /// </summary>
        public bool IsSaving { get { return ((m_access & ACCESS_BACKUP) != 0); } }
        /// <summary>
        /// PDOmapping
        /// </summary>
        public bool IsPDOmappable { get { return ((m_access & ACCESS_PDOMAPPING) != 0); } }
        /// <summary>
        /// 읽기 전용 확인
        /// </summary>
        public bool IsFixed { get { return ((m_access & EtherCATObjectBase.ACCESS_WRITE) == 0); } }

        /// <summary>
        /// ESI 파일에서 해당 COE 타입을 읽고 
        /// 프로그램에서 지원하는 타입으로 변환함.
        /// </summary>
        public static ECAT_DATA_TYPE ConvertType(ushort typevalue, ushort length)
        {
            // Codes below 0x800 map by value, with 0x09 and 0x0A both mapping to STRING and any
            // other such code to UNKNOWN. Codes from 0x800 up ignore the value and pick an
            // unsigned type from the bit length alone.
            if (typevalue < 0x800)//표준 타입
            {
                switch (typevalue)
                {
                    case 0x01: return ECAT_DATA_TYPE.BOOL;
                    case 0x02: return ECAT_DATA_TYPE.INT8;
                    case 0x03: return ECAT_DATA_TYPE.INT16;
                    case 0x04: return ECAT_DATA_TYPE.INT;
                    case 0x05: return ECAT_DATA_TYPE.UINT8;
                    case 0x06: return ECAT_DATA_TYPE.UINT16;
                    case 0x07: return ECAT_DATA_TYPE.UINT;
                    case 0x1B: return ECAT_DATA_TYPE.UINT64;
                    case 0x09: return ECAT_DATA_TYPE.STRING;
                    case 0x0A: return ECAT_DATA_TYPE.STRING;
                }
                return ECAT_DATA_TYPE.UNKNOWN;
            }
            else //사용자 데이터 타입
            {
                // Only 8, 16 and 32 bits are handled, so any other length, such as 64, stays
                // UNKNOWN. Unrecognized names get 0x0FFF from ConvertType(string) and land here,
                // so an unknown 16-bit type becomes UINT16.
                if (length == 8)
                    return ECAT_DATA_TYPE.UINT8;
                else if (length == 16)
                    return ECAT_DATA_TYPE.UINT16;
                else if (length == 32)
                    return ECAT_DATA_TYPE.UINT;
            }
            return ECAT_DATA_TYPE.UNKNOWN;
        }
        /// <summary>
        /// DataType 변수 타입 명칭을 h값으로 변환함.
        /// </summary>
        public static ushort ConvertType(string typename)
        {
            // Names are matched whole and case-insensitively, so "INT" does not also catch "UINT"
            // or "DINT"; the codes returned are the ones ConvertType(ushort, ushort) reads.
            if (typename.Equals("BOOL", StringComparison.CurrentCultureIgnoreCase))			return 0x0001;
            if (typename.Equals("SINT", StringComparison.CurrentCultureIgnoreCase))			return 0x0002;
            if (typename.Equals("INT", StringComparison.CurrentCultureIgnoreCase))			return 0x0003;
            if (typename.Equals("DINT", StringComparison.CurrentCultureIgnoreCase))			return 0x0004;
            if (typename.Equals("USINT", StringComparison.CurrentCultureIgnoreCase))		return 0x0005;
            if (typename.Equals("UINT", StringComparison.CurrentCultureIgnoreCase))			return 0x0006;
            if (typename.Equals("UDINT", StringComparison.CurrentCultureIgnoreCase))		return 0x0007;

            // Any name starting with STRING, such as "STRING(10)", maps to 0x0009, and the length
            // in parentheses is not parsed here.
            if (typename.StartsWith("STRING", StringComparison.CurrentCultureIgnoreCase))	return 0x0009;
            // These patterns are not anchored, so they match anywhere inside the name; they map to
            // the USINT, UINT and UDINT codes respectively.
            if (System.Text.RegularExpressions.Regex.IsMatch(typename,@"DT08[0-9]{2}EN08")) return 0x0005;
            if (System.Text.RegularExpressions.Regex.IsMatch(typename, @"DT08[0-9]{2}EN10"))return 0x0006;
            if (System.Text.RegularExpressions.Regex.IsMatch(typename, @"DT08[0-9]{2}EN20"))return 0x0007;
            // 0x0FFF is above 0x800, so ConvertType(ushort, ushort) then picks the type from the
            // bit length.
            return 0x0FFF;
        }
        /// <summary>
        /// ESI XML Node Load
        /// </summary>
        /// <param name="nodeParamCmt"></param>
        /// <returns></returns>
        public bool LoadComments(XmlNode nodeParamCmt)
        {
            // Comment children take precedence, and Bit children are read only when there are
            // none. When neither kind is present it returns false and leaves existing comments and
            // CommentType as they were.
            XmlNodeList listCmt = nodeParamCmt.SelectNodes("Comment");
            XmlNode nodeRange;
            XmlNodeList listBit;
            if (listCmt.Count > 0) //비트가 아닌 값에 대한 코멘트
            {
                ValueComments.Clear();
                int value;
                foreach (XmlNode nodeValue in listCmt)
                {
                    // Each Comment needs a value attribute, read as decimal, and an unparseable
                    // value becomes 0; Dictionary.Add throws on a repeated value, including two
                    // values that both fail to parse.
                    int.TryParse(nodeValue.Attributes["value"].Value, out value);
                    ValueComments.Add(value, nodeValue.InnerText);
                }
                nCommentType = COMMENT_TYPE.VALUE;
                return true;
            }
            nodeRange = nodeParamCmt.SelectSingleNode("Range");
            listBit = nodeParamCmt.SelectNodes("Bit");
            if (listBit.Count > 0) //비트에 대한 코멘트
            {
                // Only the bit list is cleared here, so value comments from an earlier load stay
                // in ValueComments.
                BitComments.Clear();
                byte nBit;
                string sCmt;
                foreach (XmlNode nodeValue in listBit)
                {
                    // Each Bit needs a no attribute, and a number that does not parse as a byte
                    // becomes bit 0.
                    byte.TryParse(nodeValue.Attributes["no"].Value, out nBit);
                    sCmt = nodeValue.InnerText;
                    BitComments.Add(new COMMENT_BIT(sCmt, nBit));
                }
                nCommentType = COMMENT_TYPE.BIT;
                return true;
            }
            return false;
        }
    }
}
