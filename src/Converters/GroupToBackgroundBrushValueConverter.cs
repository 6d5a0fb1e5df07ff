/*
 * Chooses a background brush for a GroupedAccount from the application resources: the accent brush
 * when the group has items, the chrome brush when it has none.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PassMate.Models;

namespace PassMate.Converters
{
    /// <summary>
    /// Converts a grouped account's HasItems property to
    /// an Accent brush or the default phone chrome brush.
    /// </summary>
    public class GroupToBackgroundBrushValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var grouped = value as GroupedAccount;

            // Stays null for anything that is not a GroupedAccount, so such bindings get no brush.
            object convertedBrush = null;

            if (grouped != null)
            {
                if (grouped.HasItems)
                {
                    // The cast throws if the resource found is not a SolidColorBrush.
                    convertedBrush = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
                }
                else
                {
                    convertedBrush = (SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"];
                }
            }

            return convertedBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
