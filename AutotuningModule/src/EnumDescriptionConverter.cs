using System;
using System.Globalization;
using System.Windows.Data;

namespace AutotuningModule
{
    /// <summary>
    /// Lets a list built by EnumerationManager.GetValues (Descriptions) select an enum property:
    /// the value is shown as its Description and the chosen text maps back through GetValue.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum e ? EnumerationManager.GetDescription(e.GetType(), e) ?? value : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as Enum ?? EnumerationManager.GetValue(targetType, value as string) ?? Binding.DoNothing;
        }
    }
}
