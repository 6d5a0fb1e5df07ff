/*
 * Turns a DetailType value into the path of the image shown for it, for one-way XAML bindings;
 * ConvertBack only throws.
 */
using System;
using System.Windows.Data;
using PassMate.Models;

namespace PassMate.Converters
{
    public class DetailTypeToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing fails unless the bound value is a DetailType, and every value other than
            // Password and CreditCard gets the bank image.
            DetailType dt = (DetailType)value;
            switch (dt) 
            {
                case DetailType.Password: return "/Key.png";
                case DetailType.CreditCard: return "/CreditCard.png";
                default: return "/Bank.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
