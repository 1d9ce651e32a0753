/*
 * Picks an icon for a boolean: true yields the external-link arrow and false the chevron. Both are
 * looked up through a KeyToResourceConverter, which is created on the first call if none was
 * assigned.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Common.Logging;

namespace LanteLor.Converters
{
    public class RemediationTypeToImageSourceConverter : IValueConverter
    {
        public IValueConverter KeyToResourceConverter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            KeyToResourceConverter = KeyToResourceConverter ?? new KeyToResourceConverter();
            // The value must be a bool; the cast throws for anything else.
            string imageKey = (bool)value ? "valnovan_external_link_arrowDrawingImage" : "valnovan_chevron_darkDrawingImage";
            return KeyToResourceConverter.Convert(imageKey, null, null, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
