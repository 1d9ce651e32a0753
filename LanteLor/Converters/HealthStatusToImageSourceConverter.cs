/*
 * Maps a HealthStatus to an icon from the shared SVG resource dictionary: Ok gives the check
 * image, Critical gives the critical image, and any other status gives null. A
 * KeyToResourceConverter does the key lookup; one is created on first use if none was assigned.
 */
using LanteLorLibrary.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LanteLor.Converters
{
    public class HealthStatusToImageSourceConverter : IValueConverter
    {
        public IValueConverter KeyToResourceConverter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Assigning the lazily created converter back keeps one instance, and its loaded
            // dictionary, for later calls.
            KeyToResourceConverter = KeyToResourceConverter ?? new KeyToResourceConverter();

            string imageKey = null;
            switch ((HealthStatus)value)
            {
                case HealthStatus.Ok:
                    imageKey = "valnovan_icon_checkDrawingImage";
                    break;
                case HealthStatus.Critical:
                    imageKey = "valnovan_icon_criticalDrawingImage";
                    break;
            }

            return imageKey != null ? KeyToResourceConverter.Convert(imageKey, null, null, null) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
