/*
 * Holds one motor database parameter, filled either from an address and a name or from an XML
 * element. That element's children and attributes give the address, name, category, unit, display
 * type, limits and flags, and each nested child becomes a NestMotorDBItem. Setting Value also
 * passes the value, as an unsigned number, to every nested item. ToString formats the value as
 * signed decimal, unsigned decimal or eight-digit hex according to the Type element.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace NetworkModule
{
    /// <summary>
    /// parameter defined in MotorDB
    /// </summary>
    public class MotorDBItem
    {
        /// <summary>
        /// Chosen from the XML Type element and used only by ToString to pick the output format.
        /// </summary>
        private enum OBJ_TYPE
        {
            TYPE_INT = 0,
            TYPE_UINT = 1,
            TYPE_HEX = 2
        }

        /// <summary>
        /// parameter address
        /// </summary>
        public ushort Address;
        /// <summary>
        /// parameter short name
        /// </summary>
        public string Name;
        /// <summary>
        /// parameter category
        /// </summary>
        public string Category;
        /// <summary>
        /// parameter unit
        /// </summary>
        public string Unit;
        /// <summary>
        /// miniumn value of parameter
        /// </summary>
        public int Min;
        /// <summary>
        /// maximum value of parameter
        /// </summary>
        public int Max;
        /// <summary>
        /// Stays TYPE_INT when the Type element is absent or when the address-and-name constructor
        /// is used.
        /// </summary>
        private OBJ_TYPE m_type;
        /// <summary>
        /// is parameter for reserved
        /// </summary>
        public bool Reserved;
        /// <summary>
        /// is parameter readonly
        /// </summary>
        public bool Readonly;
        /// <summary>
        /// nested parameters
        /// </summary>
        public IList<NestMotorDBItem> Nested { get { return m_listNested.AsReadOnly(); } }
        /// <summary>
        /// Filled only by the XML constructor, with one entry per nested element in document order.
        /// </summary>
        private List<NestMotorDBItem> m_listNested = new List<NestMotorDBItem>();
        /// <summary>
        /// value of parameter
        /// </summary>
        private int m_value;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">parameter address</param>
        /// <param name="name">parameter short name</param>
        public MotorDBItem(ushort address, string name)
        {
            Address = address;
            Name = name;
        }

        public MotorDBItem(XmlNode node)
        {
            XmlNode nodeAddress = node.SelectSingleNode("Address");
            XmlNode nodeName = node.SelectSingleNode("Name");
            XmlNode nodeCategory = node.SelectSingleNode("Category");
            XmlNode nodeUnit = node.SelectSingleNode("Unit");
            XmlNode nodeType = node.SelectSingleNode("Type");
            XmlAttribute nodeMin = node.Attributes["min"];
            XmlAttribute nodeMax = node.Attributes["max"];
            XmlAttribute nodeReserved = node.Attributes["reserved"];
            XmlAttribute nodeReadonly = node.Attributes["readonly"];
            // Without both an Address element and a Name element, every field is left at its
            // default value.
            if (nodeAddress != null && nodeName != null)
            {
                Address = Convert.ToUInt16(nodeAddress.InnerText);
                Name = nodeName.InnerText;
                Category = nodeCategory.InnerText;
                //when unit is null
                if (nodeUnit != null)
                {
                    Unit = nodeUnit.InnerText;
                }
                if (nodeType != null)
                {
                    // The Type text is compared case-sensitively: HEX and INT select those
                    // formats, and any other text, such as hex, means unsigned.
                    if (nodeType.InnerText.Equals("HEX"))
                        m_type = OBJ_TYPE.TYPE_HEX;
                    else if (nodeType.InnerText.Equals("INT")) 
                        m_type = OBJ_TYPE.TYPE_INT;
                    else
                        m_type= OBJ_TYPE.TYPE_UINT;
                }

                if (nodeMin != null)
                {
                    // min and max are parsed with Convert.ToInt32, so text that is not a whole
                    // number throws.
                    Min = Convert.ToInt32(nodeMin.Value);
                }
                if (nodeMax != null)
                {
                    Max = Convert.ToInt32(nodeMax.Value);
                }
                if (nodeReserved != null)
                {
                    // Only the exact lowercase text true sets the flag, so True or 1 leave it
                    // false.
                    Reserved = nodeReserved.Value.Equals("true");
                }
                if (nodeReadonly != null)
                {
                    Readonly = nodeReadonly.Value.Equals("true");
                }

                XmlNodeList nodeList = node.SelectNodes("nested");
                if (nodeList.Count > 0)
                {
                    foreach (XmlNode m_node in nodeList)
                    {
                        NestMotorDBItem item = new NestMotorDBItem( m_node);
                        m_listNested.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Parameter value
        /// </summary>
        public int Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                if (m_listNested.Count > 0)
                {
                    foreach (NestMotorDBItem item in m_listNested)
                    {
                        // The value is passed on as a uint, so a Value of -1 becomes 4294967295
                        // for each nested item.
                        item.parent_value = (uint)value;
                    }
                }
            }
        }

        /// <summary>
        /// The nested item at this bit offset and size, or null.
        /// </summary>
        public NestMotorDBItem GetItem(byte offset, byte size)
        {
            // Both offset and size must match, and the first such item in list order is returned.
            return m_listNested.Find(item => item.Offset == offset && item.Size == size);
        }

        public override string ToString()
        {
            // For a value of -1, TYPE_INT gives -1, TYPE_UINT gives 4294967295 and TYPE_HEX gives
            // 0xFFFFFFFF. In hex, 255 gives 0x000000FF.
            if (m_type == OBJ_TYPE.TYPE_INT)
                return m_value.ToString();
            else if (m_type == OBJ_TYPE.TYPE_UINT)
                return ((uint)m_value).ToString();
            else
                return string.Format("0x{0:X8}", m_value);
        }

    }
}
