namespace PassMate.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    
    /// <summary>
    /// Converter class to hide ApplicationBar on Pin screen.
    /// </summary>
    public class PinUnlockIsOpenConverter : IValueConverter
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
            // The bound value is ignored. The result depends only on the lock state and the
            // current page.
            bool isLocked = App.AccountService.IsLocked;

            App app = Application.Current as App;
            if (app != null && app.RootFrame.Source != null)
            {
                string target = app.RootFrame.Source.ToString();

                // Check if current page is the given page.
                if (target.Contains(parameter as string))
                {
                    return isLocked;
                }

                // On any other page this is always false, even while locked.
                return false;
            }


            // With no App or no navigated page yet, fall back to the lock state alone.
            return isLocked;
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
            throw new NotImplementedException();
        }
    }
}
