/*
 * Groups card-number strings into blocks for display by their length; any other value passes
 * through unchanged, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PassMate.Converters
{
    /// <summary>
    /// Format credit card numbers.
    /// </summary>
    public class FormatCreditCardNumber : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var creditCardNumber = value as string;
            // Non-string values, null included, come back unchanged.
            if (creditCardNumber == null)
                return value;

            // Sixteen characters split 4-4-4-4: "1234567812345678" shows as "1234 5678 1234 5678".
            if (creditCardNumber.Length == 16)
            {
                string masterCardNumber = string.Format("{0} {1} {2} {3}",
                        creditCardNumber.Substring(0, 4),
                        creditCardNumber.Substring(4, 4),
                        creditCardNumber.Substring(8, 4),
                        creditCardNumber.Substring(12, 4));
                return masterCardNumber;
            }

            // Fifteen characters split 4-6-5: "123456789012345" shows as "1234 567890 12345".
            if (creditCardNumber.Length == 15)
            {
                string amexCardNumber = string.Format("{0} {1} {2}",
                    creditCardNumber.Substring(0, 4),
                    creditCardNumber.Substring(4, 6),
                    creditCardNumber.Substring(10, 5));
                return amexCardNumber;
            }

            // Any other length, including empty, is returned as given.
            return creditCardNumber;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
