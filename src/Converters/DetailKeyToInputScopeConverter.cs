/*
 * Maps an account detail key to the name of an on-screen keyboard input scope, as a string, for
 * data binding. Keys are matched with case-sensitive string.Compare against the Account key
 * constants: the username key gives LogOnName, the password key gives Password, and the card
 * number, expiry, security code, bank account and routing keys all give Time. Any other key,
 * including null, gives Default. A value that is not a string throws InvalidCastException at the
 * cast, and binding back throws NotSupportedException.
 */
namespace PassMate.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Input;
    using PassMate.Models;

    public class DetailKeyToInputScopeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = (string)value;
            if (string.Compare(Account.USERNAME_KEY, key) == 0)
            {
                return InputScopeNameValue.LogOnName.ToString();
            }
            else if (string.Compare(Account.PASSWORD_KEY, key) == 0)
            {
                return InputScopeNameValue.Password.ToString();
            }
            else if (string.Compare(Account.CREDITCARDNUMBER_KEY, key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare(Account.CREDITCARDEXPIRY_KEY, key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare(Account.CREDITCARDSECURITYCODE_KEY, key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare(Account.BANKACCOUNTNUMBER_KEY, key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare(Account.BANKROUTINGNUMBER_KEY, key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else
            {
                return InputScopeNameValue.Default.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
