/*
 * Turns an enum value into display text: its member's non-empty Description attribute if present,
 * else the member name. ConvertBack parses the converter parameter, not the bound value, as a
 * member name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Data;
using System.Windows;
using System.Reflection;

namespace UiPath.Terminal.Activities.Design.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class EnumNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // An undefined value such as 5 has ToString "5", finds no field, and so yields the
                // empty string.
                FieldInfo fieldInfo = value.GetType().GetField(value.ToString());

                if (fieldInfo != null)
                {
                    var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].Description))
                        return value.ToString();
                    
                    return attributes[0].Description;
                        
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Enum.Parse throws if the parameter names no member of targetType.
            return Enum.Parse(targetType, parameterString);
        }
    }
}
