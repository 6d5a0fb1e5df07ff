/*
 * Turns an account detail key into the short label shown next to it, checking the bound string
 * against each key constant on Account in turn. A key that matches none of them gives an empty
 * label, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using PassMate.Models;

namespace PassMate.Converters
{
	public class DetailKeyToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The cast throws for a bound value that is not a string, but a null string simply
			// matches nothing.
			string key = (string)value;

			if (string.Compare(Account.USERNAME_KEY, key) == 0)
				return "username";
			else if (string.Compare(Account.PASSWORD_KEY, key) == 0)
				return "password";
			else if (string.Compare(Account.CREDITCARDNUMBER_KEY, key) == 0)
				return "cc #";
			else if (string.Compare(Account.CREDITCARDEXPIRY_KEY, key) == 0)
				return "expiration";
			else if (string.Compare(Account.CREDITCARDSECURITYCODE_KEY, key) == 0)
				return "security code";
			else if (string.Compare(Account.BANKACCOUNTNUMBER_KEY, key) == 0)
				return "account #";
			else if (string.Compare(Account.BANKROUTINGNUMBER_KEY, key) == 0)
				return "routing #";

			return string.Empty;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
