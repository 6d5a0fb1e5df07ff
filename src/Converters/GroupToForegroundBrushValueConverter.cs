namespace PassMate.Converters
{
    using PassMate.Models;
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    
    /// <summary>
    /// Converter class to get the foreground brush of a group.
    /// </summary>
    public class GroupToForegroundBrushValueConverter : IValueConverter
    {
        /// <summary>
        /// Convert method.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Target of convert.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Converted object.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a GroupedAccount, including null, falls through and returns
            // null, so the binding gets no brush.
            GroupedAccount account = value as GroupedAccount;
            object returnValue = null;

            // Null object check.
            if (account != null)
            {
                // A group with no items is drawn in the theme's disabled brush. The cast throws if
                // that resource is not a SolidColorBrush.
                if (!account.HasItems)
                {
                    returnValue = (SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"];                     
                }
                else
                {
                    // Groups that have items always get plain white, as a new brush on each call.
                    returnValue = new SolidColorBrush(Colors.White);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Convert back method.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Target of convert.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Original object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a TwoWay binding would throw here.
            throw new NotImplementedException();
        }
    }
}
