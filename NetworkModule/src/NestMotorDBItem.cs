/*
 * Describes one bit field packed inside a 32-bit parent_value and reads or writes that field
 * through shifts and val_mask. It is built either from an explicit offset, size and name or from
 * an XML node, and both constructors derive the mask the same way. Callers set parent_value before
 * reading Value or ToString, and read parent_value back after writing Value.
 */
using System;
using System.Xml;

using USB_VCP;

namespace NetworkModule
{
    public class NestMotorDBItem
    {
        public string Name = "";
        public string unit = "";
        public string comment = "";
        
        public byte Offset;
        public byte Size;
        public bool reserved = false;
        public bool _readonly = false;
        public bool _unsigned = false;
        public int min = 0;
        public int max = 0;
        public uint parent_value = 0;
        
        /// <summary>
        /// Has the Size low bits set: Size 3 gives 0b111 = 7 and Size 32 gives 0xFFFFFFFF, while
        /// Size 0 and Size 1 both give 1.
        /// </summary>
        public uint val_mask;

        public NestMotorDBItem(byte offset, byte size, string name)
        {
            Offset = offset;
            Size = size;

            Name = name;

            val_mask = 1;
            for (int i = 1; i < Size; i++)
                val_mask = (val_mask << 1) | 1;
        }

        public NestMotorDBItem(XmlNode node)
        {
            XmlNode xml_offset = node.SelectSingleNode("offset");
            XmlNode xml_size = node.SelectSingleNode("size");
            XmlNode xml_name = node.SelectSingleNode("name");
            XmlNode xml_unit = node.SelectSingleNode("unit");
            XmlAttribute xml_min = node.Attributes["min"];
            XmlAttribute xml_max = node.Attributes["max"];
            XmlAttribute xml_reserved = node.Attributes["reserved"];
            XmlAttribute xml_readonly = node.Attributes["readonly"];
            XmlAttribute xml_comment = node.Attributes["comment"];
            XmlAttribute xml_type = node.Attributes["Type"];

            // If offset or size is missing, no other field is read, and Offset and Size stay 0,
            // giving a one-bit mask at bit 0.
            if ((xml_offset != null) && (xml_size != null))
            {
                Offset = Convert.ToByte(xml_offset.InnerText);
                Size = Convert.ToByte(xml_size.InnerText);
                if (xml_name != null)
                    Name = xml_name.InnerText;
                if (xml_unit != null)
                    unit = xml_unit.InnerText;
                if (xml_min != null)
                    min = Convert.ToInt32(xml_min.Value);
                if (xml_max != null)
                    max = Convert.ToInt32(xml_max.Value);
                if (xml_reserved != null)
                    reserved = xml_reserved.Value.Equals("true");
                if (xml_readonly != null)
                    _readonly = xml_readonly.Value.Equals("true");
                if (xml_comment != null)
                    comment = xml_comment.Value;
                // Any Type other than exactly INT counts as unsigned, and with no Type attribute
                // the item stays signed. The reserved and readonly checks are exact,
                // case-sensitive matches on true.
                if (xml_type != null)
                    _unsigned = !xml_type.Value.Equals("INT");
            }

            val_mask = 1;
            for (int i = 1; i < Size; i++)
                val_mask = (val_mask << 1) | 1;
        }
        
        public override string ToString()
        {
            uint val = (parent_value >> Offset) & val_mask;
            // The cast to int yields a negative number only when the field spans bit 31, because a
            // narrower masked value has its top bit clear.
            if (_unsigned)
                return val.ToString();
            else
                return ((int)val).ToString();
        }

        public uint Value
        {
            get
            {
                return (parent_value >> Offset) & val_mask;
            }
            set
            {
                // Clears the field, then ORs in the masked new value, so bits of value above Size
                // are dropped. Example: with Offset 4, Size 3, parent 0xFF and value 2, 0xFF &
                // ~0x70 = 0x8F, and 0x8F | 0x20 gives 0xAF.
                parent_value = (parent_value & ~(val_mask << Offset)) | ((value & val_mask) << Offset);
            }
        }
    }
}
