namespace PassMate.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// The not bool to visibility converter.
    /// </summary>
    public class NotBoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The convert.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverse of BoolToVisibilityConverter: true collapses, false shows. The cast throws
            // for null or a non-bool value.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The convert back.</returns>
        /// <exception cref="NotSupportedException">Converting back is not supported.
        /// </exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a two-way binding through this converter throws when the target
            // changes.
            throw new NotSupportedException();
        }
    }
}
