using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

using Microsoft.Phone.Tasks;

using aFx;
using PassMate.ViewModels;

namespace PassMate.Views
{
    public partial class InfoPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// InfoPage Constructor
        /// </summary>
        public InfoPage()
        {
            InitializeComponent();

            // Set the data context of the page to the view model
            BaseViewModel vm = new BaseViewModel(App.AccountService);
            DataContext = vm;

            RegisterViewModel(vm);
        }
        
        /// <summary>
        /// Event Handler that launches the email composer with the
        /// support information pre-filled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            // A failure to show the composer is rethrown with a user-facing message and the
            // original as the inner exception.
            try
            {
                var task = new EmailComposeTask()
                {
                    Subject = "Whiskers Support",
                    To = "support@example.com"
                };

                task.Show();
            }
            catch (System.Exception ex)
            {
                const string Message = "I was unable to send an email to support.  Do you have an account setup?  Perhaps you can try again later.";
                throw new aFx.ApplicationException(Message, ex);
            }
        }

        /// <summary>
        /// Override to change the app logo depending on whether 
        /// the Light or Dark theme is used.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Under the light theme this resource is Visible, so the light-theme logo is shown.
            // The cast throws if the resource is absent.
            var theme = (Visibility)Resources["PhoneLightThemeVisibility"];
            if (theme == Visibility.Visible)
            {
                AppIcon.Source = new BitmapImage(new Uri("/Images/Whiskers173x173Light.png", UriKind.Relative));
            }
            else
            {
                AppIcon.Source = new BitmapImage(new Uri("/Images/Whiskers173x173.png", UriKind.Relative));
            }

            base.OnNavigatedTo(e);
        }
    }
}
