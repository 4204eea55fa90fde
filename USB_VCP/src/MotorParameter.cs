/*
 * Plain data types for motor parameters read from a model description: display text with a key,
 * value bounds with an option table, parameter items with their location and current value, and
 * named categories that group items. MotorParameterItem resolves its current Value against the
 * option table to produce a label.
 */
using System.Collections.Generic;

namespace USB_VCP
{
    public class TextAttribute
    {
        public string Text { get; set; }
        public string Key { get; set; }
    }

    public class ValueMetadata
    {
        public int Maximum { get; set; }
        public int Minimum { get; set; }
        public Dictionary<int, TextAttribute> OptionDictionary { get; set; }
    }

    /// <summary>
    /// One parameter. Address, Offset and Size come from the description; Value holds the current
    /// number and starts at 0 when parsed.
    /// </summary>
    public class MotorParameterItem
    {
        public string ID { get; set; }

        public int Address { get; set; }
        public int Offset { get; set; }
        public int Size { get; set; }

        public TextAttribute Name { get; set; }
        public TextAttribute Unit { get; set; }
        public TextAttribute Description { get; set; }

        public ValueMetadata ValueMetadata { get; set; }

        public int Value { get; set; }

        /// <summary>
        /// 'ValueMetadata'의 매개변수 Option에서 'Value'에 해당 하는 항목을 조회한다.
        /// </summary>
        /// <returns></returns>
        public TextAttribute GetValueAttribute() {
            // Returns the option whose key equals Value, or null when there is no table or no
            // matching entry.
            if (ValueMetadata?.OptionDictionary != null)
            {
                TextAttribute textAttribute;

                if(ValueMetadata.OptionDictionary.TryGetValue(Value, out textAttribute))
                {
                    return textAttribute;
                }
            }
            // NOTE: null을 리턴하는 경우는 'OptionDictionary'에 'Value'값과 같은 'Value 해쉬키값이 없는 경우
            return null;
        }

        /// <summary>
        /// 'ValueMetadata' Option의 key값을 구한다.
        /// </summary>
        /// <returns></returns>
        public string GetKey()
        {
            return GetValueAttribute()?.Key;
        }

        public override string ToString()
        {
            // Shows the option text for Value if one exists, otherwise the number: with options
            // {1: "On"}, Value 1 prints On and Value 7 prints 7.
            var optionString = GetValueAttribute()?.Text ?? Value.ToString();

            return optionString;
        }

    }

    public class MotorParameterCategory
    {
        public string ID { get; }

        public TextAttribute Name { get; }
        public TextAttribute Description { get; }

        /// <summary>
        /// Holds the caller's list itself, not a copy, and its items may be shared with other
        /// categories.
        /// </summary>
        public List<MotorParameterItem> Items { get; }

        public MotorParameterCategory(string id, TextAttribute nameAttr, TextAttribute descriptionAttr, List<MotorParameterItem> items)
        {
            ID = id;

            Name = nameAttr;
            Description = descriptionAttr;
            Items = items;
        }

    }
}
