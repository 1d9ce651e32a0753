/*
 * Looks up a resource by the string form of the bound value, in a resource dictionary the
 * constructor loads once from the application's SVG assets file. Only one-way conversion is
 * supported; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanteLor.Converters
{
    public class KeyToResourceConverter : IValueConverter
    {
        private ResourceDictionary resourceDictionary;

        public KeyToResourceConverter()
        {
            resourceDictionary = new ResourceDictionary()
            {
                Source = new Uri("/LanteLor;component/Assets/SvgAssets.xaml", UriKind.RelativeOrAbsolute)
            };
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key is value.ToString(), so any value is looked up by its text form.
            return resourceDictionary?[value.ToString()];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
