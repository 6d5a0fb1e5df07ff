/*
 * Binding converter that flips a bool, so a view can react to a flag being false; converting back
 * is not supported.
 */
using System;
using System.Windows.Data;

namespace PassMate.Converters
{
	public class NotConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool b = (bool)value;
			return (!b);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
