/*
 * Maps a bool to opacity for bindings: true dims to 0.5, false stays fully opaque at 1; converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PassMate.Converters
{
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes the unboxing cast throw.
            return ((bool)value) ? 0.5 : 1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
