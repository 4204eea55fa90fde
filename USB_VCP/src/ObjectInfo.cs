/*
 * Builds the description of one slave object from an XML element, then merges in the attributes,
 * range and value reported by the device, and turns values into display text. The constructor
 * reads required child elements plus one of three optional comment styles under Value_comments: a
 * value-to-text table, single bits, or bit fields. UpdateAttributes must run before the attribute
 * flags, range and value mean anything; until then attribute is 0 and IsExist is false. ToString
 * formats value by DataType, and GetValueComment and GetKey map between values and comment text in
 * both directions. COMMENT_BIT pulls one bit or field out of a parent value for display.
 */
using System.Collections.Generic;
using System.Xml;

namespace USB_VCP
{
    /// <summary>
    /// Class definition for slave object information
    /// </summary>
    public class ObjectInfo : IEditableItem
    {
        /// <summary>
        /// Index operation
        /// </summary>
        public ushort Index { get; private set; } = 0;
        /// <summary>
        /// Object ID
        /// </summary>
        public ushort ID { get; }
        /// <summary>
        /// Object name only
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Procedure packet number
        /// </summary>
        public ushort objPack { get; private set; } = 1;
        /// <summary>
        /// Time, Version, Check, Authority...
        /// </summary>
        public ushort attribute { get; private set; } = 0;
        /// <summary>
        /// Object name with prefix
        /// </summary>
        public string DetailName
        {
            get { return string.Format("Object: {0}", Name); }
        }
        public string Category { get; }
        /// <summary>
        /// Object description
        /// </summary>
        public string Desc { get; }

        public OBJ_DATA_TYPE DataType { get; }

        /// <summary>
        /// Minimum value
        /// </summary>
        public int min { get; private set; } = 0;
        /// <summary>
        /// Maximum value
        /// </summary>
        public int max { get; private set; } = 0;

        /// <summary>
        /// Current value of an Object
        /// </summary>
        public int value = 0;

        public COMMENT_TYPE CommentType { get; }

        /// <summary>
        /// Default value reported by the device; set only by UpdateAttributes.
        /// </summary>
        int m_default_val = 0;
        /// <summary>
        /// False until UpdateAttributes runs, which marks the object as present on the device.
        /// </summary>
        public bool IsExist { get; private set; } = false;
        /// <summary>
        /// Editable only when RW is set and UPDATE is clear: attribute 0x0002 is editable, 0x0003
        /// is not.
        /// </summary>
        public bool IsEditable { get { return (attribute & (ATTR_UPDATE | ATTR_RW)) == ATTR_RW; } }
        public bool IsSaving { get { return ((attribute & ATTR_SAVE) != 0); } }
        public bool IsFixed { get { return ((attribute & ATTR_FIX) != 0); } }
        public const int TYPE_INT = 0;
        public const int TYPE_UINT = 1;
        public const int TYPE_HEX = 2;

        /// <summary>
        /// Bit masks that IsEditable, IsSaving and IsFixed test against the attribute word passed
        /// to UpdateAttributes.
        /// </summary>
        public const ushort ATTR_UPDATE = 0x0001;  // from ESC to Master
        public const ushort ATTR_RW = 0x0002;  // Available data
        public const ushort ATTR_FIX = 0x0020;  // Fix range
        public const ushort ATTR_SAVE = 0x0080;  // Save after set
        public const ushort ATTR_MASK_EDIT = 0x0022;

        /// <summary>
        /// Value-to-comment table, filled only when the comment type is VALUE: either from Value
        /// elements or with No and Yes for BOOL objects.
        /// </summary>
        private Dictionary<int, string> m_dictValue = new Dictionary<int, string>();

        /// <summary>
        /// Null unless the XML uses Bit or BitField comments.
        /// </summary>
        public List<COMMENT_BIT> BitsComment { get; }

        #region CONSTRUCTER
        public ObjectInfo(XmlNode node)
        {
            // ID, Name, Category, Type and Description are looked up as direct children of the
            // node.
            XmlNode nID = node.SelectSingleNode("ID");
            XmlNode nName = node.SelectSingleNode("Name");
            XmlNode nCtgr = node.SelectSingleNode("Category");
            XmlNode nType = node.SelectSingleNode("Type");
            XmlNode nDesc = node.SelectSingleNode("Description");

            // If any of them is missing, InvalidModelDescException is thrown before any property
            // is set. An ID starting with 0x is parsed as hex, any other as decimal, and malformed
            // text throws from the parse call.
            if (nID == null || nName == null || nCtgr == null || nType == null || nDesc == null)
            {
                throw new InvalidModelDescException();
            }

            // ID
            if (nID.InnerText.StartsWith("0x"))
                ID = System.Convert.ToUInt16(nID.InnerText, 16);
            else
                ID = ushort.Parse(nID.InnerText);

            // NAME
            Name = nName.InnerText;
            Category = nCtgr.InnerText;
            // The Type text below is matched exactly and is case-sensitive; anything other than
            // HEX, INT, BOOL, FLOAT10 or STRING becomes UINT.
            Desc = nDesc.InnerText;

            // Data type
            if (nType.InnerText.Equals("HEX"))
                DataType = OBJ_DATA_TYPE.HEX;
            else if (nType.InnerText.Equals("INT"))
                DataType = OBJ_DATA_TYPE.INT;
            else if (nType.InnerText.Equals("BOOL"))
                DataType = OBJ_DATA_TYPE.BOOL;
            else if (nType.InnerText.Equals("FLOAT10"))
                DataType = OBJ_DATA_TYPE.FLOAT10;
            else if (nType.InnerText.Equals("STRING"))
                DataType = OBJ_DATA_TYPE.STRING;
            else
                DataType = OBJ_DATA_TYPE.UINT;

            // Value Comments
            CommentType = COMMENT_TYPE.NONE;
            // These defaults hold when there is no Value_comments element and the type is not
            // BOOL.
            BitsComment = null;

            XmlNode nValCmts = node.SelectSingleNode("Value_comments");
            if (nValCmts != null)
            {
                // Only one comment style is used: Value elements take priority, then Bit, then
                // BitField, and the other kinds are ignored even if present.
                XmlNodeList nValCmtList = nValCmts.SelectNodes("Value");
                if (nValCmtList != null && nValCmtList.Count > 0)
                {
                    // Case of "Value"
                    CommentType = COMMENT_TYPE.VALUE;

                    int nValue;
                    string strCmt;

                    foreach (XmlNode nValCmt in nValCmtList)
                    {
                        if (nValCmt.Attributes == null) throw new InvalidModelDescException();
                        XmlAttribute nVal = nValCmt.Attributes["value"];

                        // Entries whose value attribute is missing or not an integer are skipped,
                        // as are empty comments. A repeated value makes Dictionary.Add throw
                        // ArgumentException out of the constructor.
                        if (nVal != null && int.TryParse(nVal.Value, out nValue))
                        {
                            strCmt = nValCmt.InnerText;
                            // No need to add empty string
                            if (strCmt.Length > 0)
                                m_dictValue.Add(nValue, strCmt);
                        }
                    }
                }
                else
                {
                    nValCmtList = nValCmts.SelectNodes("Bit");

                    if (nValCmtList != null && nValCmtList.Count > 0)
                    {
                        BitsComment = new List<COMMENT_BIT>();
                        // Case of "Bit"
                        CommentType = COMMENT_TYPE.BIT;

                        byte nBitPos;
                        string strBit;
                        foreach (XmlNode nValCmt in nValCmtList)
                        {
                            if (nValCmt.Attributes == null) throw new InvalidModelDescException();
                            XmlAttribute nPos = nValCmt.Attributes["value"];

                            // The position must parse as a byte; empty text is not skipped but
                            // makes the COMMENT_BIT a reserved entry.
                            if (nPos != null && byte.TryParse(nPos.Value, out nBitPos))
                            {
                                strBit = nValCmt.InnerText;
                                BitsComment.Add(new COMMENT_BIT(strBit, nBitPos));
                            }
                        }
                    }
                    else
                    {
                        nValCmtList = nValCmts.SelectNodes("BitField");

                        if (nValCmtList != null && nValCmtList.Count > 0)
                        {
                            BitsComment = new List<COMMENT_BIT>();
                            // Case of "BitField"
                            CommentType = COMMENT_TYPE.BITFIELD;

                            byte nBitStartBit, nBitSize;
                            string strBit;
                            foreach (XmlNode nValCmt in nValCmtList)
                            {
                                if (nValCmt.Attributes == null) throw new InvalidModelDescException();
                                XmlAttribute nOffst = nValCmt.Attributes["offset"];
                                XmlAttribute nSize = nValCmt.Attributes["size"];

                                // Both offset and size must be present and must parse as bytes;
                                // otherwise the field is skipped without error.
                                if (nOffst != null && nSize != null)
                                {
                                    if (byte.TryParse(nOffst.Value, out nBitStartBit)
                                        && byte.TryParse(nSize.Value, out nBitSize))
                                    {
                                        strBit = nValCmt.InnerText;
                                        BitsComment.Add(new COMMENT_BIT(strBit, nBitStartBit, nBitSize));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (DataType == OBJ_DATA_TYPE.BOOL)
            {
                // BOOL objects without their own comments get 0 as No and 1 as Yes.
                CommentType = COMMENT_TYPE.VALUE;

                m_dictValue.Add(0, "No");
                m_dictValue.Add(1, "Yes");
            }
        }

        /// <summary>
        /// Copies the device-reported index, attribute word, range, value and default into this
        /// object and marks it as existing; call it before relying on IsEditable, min, max or
        /// value.
        /// </summary>
        public void UpdateAttributes(MOBJINFO objinfo)
        {
            Index = objinfo.Index;
            attribute = objinfo.Attribute;
            min = objinfo.RangeMin;
            max = objinfo.RangeMax;
            value = objinfo.Value;
            m_default_val = objinfo.DefaultValue;
            IsExist = true;
        }
        #endregion CONSTRUCTER

        #region METHODS

        /// <summary>
        /// Overrided ToString() function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: value 123 shows as "123" for INT, "0x0000007B" for HEX and "12.3" for
            // FLOAT10, and value -1 shows as "4294967295" for UINT. STRING and any type not listed
            // give an empty string.
            switch (DataType)
            {
                case OBJ_DATA_TYPE.BOOL:    return value.ToString();
                case OBJ_DATA_TYPE.INT:     return value.ToString();
                case OBJ_DATA_TYPE.UINT:    return ((uint)value).ToString();
                case OBJ_DATA_TYPE.HEX:     return string.Format("0x{0:X8}", value);

                case OBJ_DATA_TYPE.INT8:    return ((sbyte)value).ToString();
                case OBJ_DATA_TYPE.INT16:   return ((short)value).ToString();
                case OBJ_DATA_TYPE.UINT8:   return ((byte)value).ToString();
                case OBJ_DATA_TYPE.UINT16:  return ((ushort)value).ToString();
                case OBJ_DATA_TYPE.HEX8:    return string.Format("0x{0:X2}", (byte)value);
                case OBJ_DATA_TYPE.HEX16:   return string.Format("0x{0:X4}", (ushort)value);
                case OBJ_DATA_TYPE.FLOAT10: return string.Format("{0:0.0}", (float)value / 10);
            }
            return "";
        }

        /// <summary>
        /// To get a comment of the current value
        /// </summary>
        /// <returns></returns>
        public string GetValueComment()
        {
            return GetValueComment(this.value);
        }

        /// <summary>
        /// To get a comment of a key type value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetValueComment(int value)
        {
            // Returns an empty string for BIT, BITFIELD and NONE comment types, and for values
            // that have no entry.
            if (CommentType == COMMENT_TYPE.VALUE)
            {
                string strCmt;
                m_dictValue.TryGetValue(value, out strCmt);
                if (strCmt != null)
                    return strCmt;
            }

            return "";
        }

        /// <summary>
        /// To get list of value comments
        /// </summary>
        /// <returns></returns>
        public List<int> GetKeyList()
        {
            List<int> keyList = new List<int>();

            // The order follows the dictionary's enumeration, which is not guaranteed to be
            // sorted.
            foreach (int key in m_dictValue.Keys)
            {
                keyList.Add(key);
            }

            return keyList;
        }

        /// <summary>
        /// To find key value from the comment string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool GetKey(string value, out int key)
        {
            // Linear search with an exact, case-sensitive text match; the first match wins, and
            // key is 0 when nothing matches.
            foreach (KeyValuePair<int, string> entry in m_dictValue)
            {
                if (entry.Value.Equals(value))
                {
                    key = entry.Key;
                    return true;
                }
            }

            key = 0;
            return false;
        }

        #endregion METHODS
    }

    /// <summary>
    /// Class definition for parsing an bitfield value comment
    /// </summary>
    public class COMMENT_BIT
    {
        /// <summary>
        /// offset is the lowest bit of the field, size its bit count, and mask a run of size
        /// one-bits.
        /// </summary>
        private byte offset;
        private byte size;
        private uint mask;
        private string name;
        private bool reserved;

        /// <summary>
        /// Starts at 0 and must be set through ParentValue before Value or ToString give a
        /// meaningful result.
        /// </summary>
        private int parent_val = 0;

        /// <summary>
        /// Constructor for single bit type of value comment
        /// </summary>
        /// <param name="newname"></param>
        /// <param name="newoffset"></param>
        public COMMENT_BIT(string newname, byte newoffset)
        {
            this.offset = newoffset;
            this.size = 1;
            // An empty or null name marks the entry as reserved and displays it as "- reserved -".
            this.reserved = string.IsNullOrEmpty(newname);
            // Example: offset 3 named Ready gives "3: Ready".
            this.name = string.Format("{0}: {1}", this.offset, (this.reserved) ? "- reserved -" : newname);
            
            for (byte i = 0; i < this.size; i++)
                this.mask = (uint)((this.mask << 1) | 1);
        }

        /// <summary>
        /// Constructor for multi bits type of value comment
        /// </summary>
        /// <param name="newname"></param>
        /// <param name="newoffset"></param>
        /// <param name="newsize"></param>
        public COMMENT_BIT(string newname, byte newoffset, byte newsize)
        {
            this.offset = newoffset;
            this.size = newsize;
            this.reserved = string.IsNullOrEmpty(newname);
            // Example: offset 4 and size 3 named Mode give "4-6: Mode".
            this.name = string.Format("{0}-{1}: {2}", this.offset, this.offset + this.size - 1, (this.reserved) ? "- reserved -" : newname);

            // Each pass shifts in one set bit, so size 3 builds the mask 0b111.
            for (byte i = 0; i < this.size; i++)
                this.mask = (uint)((this.mask << 1) | 1);
        }

        /// <summary>
        /// Name of value comment
        /// </summary>
        public string Name { get { return this.name; } }
        /// <summary>
        /// Parent object value comment belongs to
        /// </summary>
        public int ParentValue { set { this.parent_val = value; } }
        /// <summary>
        /// Offset of value comment
        /// </summary>
        public byte Offset { get { return this.offset; } }
        
        /// <summary>
        /// Value comment reserved or not
        /// </summary>
        public bool IsReserved { get { return this.reserved; } }
        /// <summary>
        /// Current value comment
        /// </summary>
        public int Value
        {
            // Example: parent value 0x50 with offset 4 and mask 0b111 gives (0x50 >> 4) & 7 = 5.
            get { int i = (int)((this.parent_val >> this.offset) & this.mask); return i; }
        }

        /// <summary>
        /// Overrided ToString() function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A single bit shows as "no" or "YES"; wider fields show their decimal value.
            if (this.size == 1)
                return (this.Value == 0) ? "no" : "YES";
            else return this.Value.ToString();
        }
    }
}
