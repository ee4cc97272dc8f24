using System;
using System.Windows;
using System.Windows.Data;

namespace UiPath.Terminal.Activities.Design.Converters
{
    //returns true or false depending on whether value and parameter equals
    //used for radiobutton group for enums
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // A number with no named member gives UnsetValue instead of true or false.
            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            // Enum.Parse throws unless the parameter is a member name of the value's enum type.
            return Enum.Parse(value.GetType(), parameterString).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // An unchecked button writes nothing back; only the checked one sets the property.
            if (false.Equals(value))
                return Binding.DoNothing;

            // The parameter must name a member of the bound property's enum type.
            return Enum.Parse(targetType, parameterString);
        }
    }
}
