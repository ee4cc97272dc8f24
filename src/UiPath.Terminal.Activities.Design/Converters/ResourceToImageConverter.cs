/*
 * Builds an image from a vector icon in a shared resource dictionary, looked up by the converter
 * parameter rather than the bound value; any failure gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace UiPath.Terminal.Activities.Design.Converters
{
    internal class ResourceToImageConverter : IValueConverter
    {
        /// <summary>
        /// Static, so the icons dictionary is shared by all instances.
        /// </summary>
        private static readonly ResourceDictionary iconsDictionary = new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/UiPath.Terminal.Activities.Design;component/themes/icons.xaml", UriKind.RelativeOrAbsolute)
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter == null)
                    return null;

                var icon = iconsDictionary[parameter] as DrawingBrush;

                // If the key holds no DrawingBrush, icon is null, this line throws, and the catch
                // returns null.
                return new DrawingImage { Drawing = icon.Drawing };
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
