/*
 * Builds an object description from an XML node, then UpdateAttributes merges in attribute flags,
 * range, current value and default from a MOBJINFO record. Values are formatted according to the
 * data type. Comments come from one of three XML forms: value names, single bits or bit fields,
 * tried in that order, and only the first form found is used. BOOL objects with no comment element
 * get No/Yes value names. COMMENT_BIT extracts one bit or bit field from a parent value supplied
 * through ParentValue.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace USB_VCP
{
    public class ObjectInfo : IEditableItem
    {
        public const int TYPE_INT = 0;
        public const int TYPE_UINT = 1;
        public const int TYPE_HEX = 2;

        /// <summary>
        /// These are bit flags tested against the attribute word that UpdateAttributes stores.
        /// </summary>
        public const ushort ATTR_UPDATE = 0x0001;
        public const ushort ATTR_RW = 0x0002;
        public const ushort ATTR_FIX = 0x0020;
        public const ushort ATTR_SAVE = 0x0080;
        public const ushort ATTR_MASK_EDIT = ATTR_FIX | ATTR_RW;

        /// <summary>
        /// Maps numeric values to display text. It is filled only for VALUE comments or the BOOL
        /// defaults, and it is read by GetValueComment, GetKeyList and GetKey.
        /// </summary>
        private Dictionary<int, string> m_dictValue = new Dictionary<int, string>();

        public int value;
        private int m_default_val;

        public UInt16 ID { get; }
        /// <summary>
        /// Starts at 1 and is not reassigned in this class. WatchObjectPack writes it as the first
        /// two bytes of each watch entry.
        /// </summary>
        public ushort objPack { get; private set; } = 1;
        public ushort Index { get; private set; }
        public UInt16 attribute { get; private set; }

        public string Name { get; }
        public string DetailName { get => string.Format("Object: {0}", this.Name); }
        public string Category { get; }
        public string Desc { get; }
        public OBJ_DATA_TYPE DataType { get; }
        public COMMENT_TYPE CommentType { get; }
        public List<COMMENT_BIT> BitsComment { get; }

        
        /// <summary>
        /// Masking both bits and comparing with RW alone requires RW set and FIX clear. For
        /// example, attribute 0x0022 gives false and 0x0002 gives true.
        /// </summary>
        public bool IsEditable { get => (this.attribute & ATTR_MASK_EDIT) == ATTR_RW; }
        public bool IsSaving { get => (this.attribute & ATTR_SAVE) != 0; }
        public bool IsFixed { get => (this.attribute & ATTR_FIX) != 0; }
        public int min { get; private set; }
        public int max { get; private set; }

        /// <summary>
        /// Becomes true only in UpdateAttributes, so objects that were only described in XML report
        /// false.
        /// </summary>
        public bool IsExist { get; private set; }

        public ObjectInfo(XmlNode node)
        {
            XmlNode n_id = node.SelectSingleNode("ID");
            XmlNode n_name = node.SelectSingleNode("Name");
            XmlNode n_category = node.SelectSingleNode("Category");
            XmlNode n_type = node.SelectSingleNode("Type");
            XmlNode n_desc = node.SelectSingleNode("Description");

            // All five child elements are required, and any missing one throws
            // InvalidModelDescException.
            if (n_id == null || n_name == null || n_category == null || n_type == null || n_desc == null)
                throw new InvalidModelDescException();

            // An ID starting with "0x" is parsed as hex, which Convert.ToUInt16 accepts with the
            // prefix; otherwise it is parsed as decimal. Both "0x0010" and "16" give 16.
            if (n_id.InnerText.StartsWith("0x"))
                this.ID = Convert.ToUInt16(n_id.InnerText, 16);
            else
                this.ID = ushort.Parse(n_id.InnerText);

            this.Name = n_name.InnerText;
            this.Category = n_category.InnerText;
            this.Desc = n_desc.InnerText;

            // The type text must match exactly, including case. Anything else, including "UINT" or
            // a misspelling, becomes UINT.
            if (n_type.InnerText.Equals("HEX"))
                this.DataType = OBJ_DATA_TYPE.HEX;
            else if (n_type.InnerText.Equals("INT"))
                this.DataType = OBJ_DATA_TYPE.INT;
            else if (n_type.InnerText.Equals("BOOL"))
                this.DataType = OBJ_DATA_TYPE.BOOL;
            else if (n_type.InnerText.Equals("FLOAT10"))
                this.DataType = OBJ_DATA_TYPE.FLOAT10;
            else if (n_type.InnerText.Equals("STRING"))
                this.DataType = OBJ_DATA_TYPE.STRING;
            else
                this.DataType = OBJ_DATA_TYPE.UINT;

            // These defaults stay when there is no comment element, or when the element contains
            // none of the recognised children.
            this.CommentType = COMMENT_TYPE.NONE;
            this.BitsComment = null;
            XmlNode n_comment = node.SelectSingleNode("Value_comments");
            if (n_comment != null)
            {
                XmlNodeList n_value_list = n_comment.SelectNodes("Value");
                // The Value form is checked first. Bit is tried only if there are no Value
                // children, and BitField only if there are neither.
                if (n_value_list != null && n_value_list.Count > 0)
                {
                    int value;
                    string comment;
                    XmlAttribute value_attr;

                    this.CommentType = COMMENT_TYPE.VALUE;
                    foreach (XmlNode n_value in n_value_list)
                    {
                        // A node with no attribute collection aborts the whole parse, while a
                        // missing or unparsable value attribute only skips that entry.
                        if (n_value.Attributes == null)
                            throw new InvalidModelDescException();

                        value_attr = n_value.Attributes["value"];
                        if (value_attr == null || int.TryParse(value_attr.Value, out value) == false)
                            continue;

                        comment = n_value.InnerText;
                        // Entries with empty text are dropped. A repeated value makes
                        // Dictionary.Add throw ArgumentException.
                        if (comment.Length > 0)
                            this.m_dictValue.Add(value, comment);
                    }
                }
                else
                {
                    n_value_list = n_comment.SelectNodes("Bit");
                    if (n_value_list != null && n_value_list.Count > 0)
                    {
                        byte offset;
                        string name;
                        XmlAttribute offset_attr;

                        this.BitsComment = new List<COMMENT_BIT>();
                        this.CommentType = COMMENT_TYPE.BIT;
                        foreach (XmlNode n_value in n_value_list)
                        {
                            if (n_value.Attributes == null)
                                throw new InvalidModelDescException();

                            offset_attr = n_value.Attributes["value"];
                            // The offset must parse as a byte, 0 to 255, or the entry is skipped.
                            if (offset_attr == null || byte.TryParse(offset_attr.Value, out offset) == false)
                                continue;

                            name = n_value.InnerText;
                            // Empty names are kept, and COMMENT_BIT labels them as reserved.
                            this.BitsComment.Add(new COMMENT_BIT(name, offset));
                        }
                    }
                    else
                    {
                        n_value_list = n_comment.SelectNodes("BitField");
                        if (n_value_list != null && n_value_list.Count > 0)
                        {
                            byte offset, size;
                            string name;
                            XmlAttribute offset_attr, size_attr;

                            this.BitsComment = new List<COMMENT_BIT>();
                            this.CommentType = COMMENT_TYPE.BITFIELD;
                            foreach (XmlNode n_value in n_value_list)
                            {
                                if (n_value.Attributes == null)
                                    throw new InvalidModelDescException();

                                offset_attr = n_value.Attributes["offset"];
                                size_attr = n_value.Attributes["size"];

                                // Both offset and size must be present and parse as bytes, or the
                                // entry is skipped.
                                if (offset_attr == null || size_attr == null ||
                                    byte.TryParse(offset_attr.Value, out offset) == false ||
                                    byte.TryParse(size_attr.Value, out size) == false)
                                    continue;

                                name = n_value.InnerText;
                                this.BitsComment.Add(new COMMENT_BIT(name, offset, size));
                            }
                        }
                    }
                }
            }
            else if (this.DataType == OBJ_DATA_TYPE.BOOL)
            {
                this.CommentType = COMMENT_TYPE.VALUE;
                this.m_dictValue.Add(0, "No");
                this.m_dictValue.Add(1, "Yes");
            }
        }

        /// <summary>
        /// Copies every device field and sets IsExist. Until this runs, attribute is 0, so
        /// IsEditable, IsSaving and IsFixed all read false, and min, max and value are 0.
        /// </summary>
        public void UpdateAttributes(MOBJINFO objinfo)
        {
            this.Index = objinfo.Index;
            this.attribute = objinfo.Attribute;
            this.min = objinfo.RangeMin;
            this.max = objinfo.RangeMax;
            this.value = objinfo.Value;
            this.m_default_val = objinfo.DefaultValue;

            this.IsExist = true;
        }

        /// <summary>
        /// Chooses the text by DataType. The sized types keep only the low byte or word, so value
        /// 0x1FF gives 255 as UINT8 and -1 as INT8. UINT shows -1 as 4294967295. FLOAT10 divides by
        /// ten with one decimal, so 123 gives "12.3". STRING and any other unlisted type give an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            switch (this.DataType)
            {
                case OBJ_DATA_TYPE.BOOL: return this.value.ToString();
                case OBJ_DATA_TYPE.INT: return this.value.ToString();
                case OBJ_DATA_TYPE.UINT: return ((uint)this.value).ToString();
                case OBJ_DATA_TYPE.HEX: return string.Format("0x{0:X8}", this.value);

                case OBJ_DATA_TYPE.INT8: return ((sbyte)this.value).ToString();
                case OBJ_DATA_TYPE.INT16: return ((short)this.value).ToString();
                case OBJ_DATA_TYPE.UINT8: return ((byte)this.value).ToString();
                case OBJ_DATA_TYPE.UINT16: return ((ushort)this.value).ToString();
                case OBJ_DATA_TYPE.HEX8: return string.Format("0x{0:X2}", (byte)this.value);
                case OBJ_DATA_TYPE.HEX16: return string.Format("0x{0:X4}", (ushort)this.value);
                case OBJ_DATA_TYPE.FLOAT10: return ((float)this.value / 10f).ToString("0.0");

                default: return "";
            }
        }

        public string GetValueComment() { return GetValueComment(this.value); }
        /// <summary>
        /// Returns text only for VALUE comments. A missing key, or any other comment type, gives an
        /// empty string.
        /// </summary>
        public string GetValueComment(int value)
        {
            if (this.CommentType == COMMENT_TYPE.VALUE)
            {
                this.m_dictValue.TryGetValue(value, out string ret);
                if (ret != null)
                    return ret;
            }
            return "";
        }

        /// <summary>
        /// Returns a new list, so changing it does not touch the dictionary.
        /// </summary>
        public List<int> GetKeyList()
        {
            List<int> list = new List<int>();

            foreach (int key in this.m_dictValue.Keys)
                list.Add(key);

            return list;
        }

        /// <summary>
        /// Reverse lookup by exact text match, scanning the dictionary and returning the first hit.
        /// If nothing matches, it gives key 0 and false.
        /// </summary>
        public bool GetKey(string value, out int key)
        {
            foreach (KeyValuePair<int, string> pair in this.m_dictValue)
            {
                if (pair.Value.Equals(value))
                {
                    key = pair.Key;
                    return true;
                }
            }

            key = 0;
            return false;
        }
    }

    /// <summary>
    /// Describes one labelled bit or bit field inside a parent value. The parent must be set
    /// through ParentValue before Value or ToString is read, and it starts at 0.
    /// </summary>
    public class COMMENT_BIT
    {
        private byte offset;
        private byte size;
        private uint mask;
        private string name;
        private bool reserved;
        private int parent_val;

        public COMMENT_BIT(string newname, byte newoffset)
        {
            this.offset = newoffset;
            this.size = 1;
            this.reserved = (newname.Length == 0);
            // The label shows the offset, for example "5: Enable", or "5: - reserved -" when the
            // name is empty.
            this.name = string.Format("{0}: {1}", this.offset, (this.reserved ? "- reserved -" : newname));
            // Builds a mask of size ones; a single bit gives 1.
            for (byte i = 0; i < this.size; i++)
                this.mask = (this.mask << 1) | 1;
        }

        public COMMENT_BIT(string newname, byte newoffset, byte newsize)
        {
            this.offset = newoffset;
            this.size = newsize;
            this.reserved = (newname.Length == 0);
            // The label shows the inclusive bit range. For example, offset 4 with size 3 gives
            // "4-6: name".
            this.name = string.Format("{0}-{1}: {2}", this.offset, this.offset + this.size - 1, (this.reserved ? "- reserved -" : newname));
            // For example, size 3 gives mask 0b111, and size 0 leaves the mask at 0.
            for (byte i = 0; i < this.size; i++)
                this.mask = (this.mask << 1) | 1;
        }

        public string Name { get => this.name; }
        public int ParentValue { set { this.parent_val = value; } }
        public byte Offset { get => this.offset; }
        public bool IsReserved { get => this.reserved; }
        /// <summary>
        /// Shifts the parent right by the offset and applies the mask. For example, parent 0x0070
        /// with offset 4 and size 3 gives 7.
        /// </summary>
        public int Value { get => (int)((this.parent_val >> this.offset) & this.mask); }

        public override string ToString()
        {
            // Single bits read as YES or no, and wider fields as their number.
            if (this.size == 1)
            {
                if (this.Value != 0)
                    return "YES";
                else
                    return "no";
            }
            else
                return this.Value.ToString();
        }
    }
}
