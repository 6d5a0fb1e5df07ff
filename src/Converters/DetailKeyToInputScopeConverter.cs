namespace PassMate.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Input;

    public class DetailKeyToInputScopeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = (string)value;
            if (string.Compare("USERNAME", key) == 0)
            {
                return InputScopeNameValue.LogOnName.ToString();
            }
            else if (string.Compare("PASSWORD", key) == 0)
            {
                return InputScopeNameValue.Password.ToString();
            }
            else if (string.Compare("CC", key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare("CCEXPIRY", key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare("CCV", key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare("BANKACCOUNT", key) == 0)
            {
                return InputScopeNameValue.Time.ToString();
            }
            else if (string.Compare("BANKROUTE", key) == 0)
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
