/*
 * Shows the exception held by ErrorPageViewModel and lets the user send its details by email. A
 * new page instance takes the exception from page State when State has entries, otherwise from
 * App.ViewModel. OnNavigatedFrom stores it back for every navigation except Back. Pressing back
 * empties the navigation back stack.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using Microsoft.Phone.Tasks;
using PassMate.ViewModels;

namespace PassMate.Views
{
    public partial class ErrorPage : BasePhoneApplicationPage
    {
        private ErrorPageViewModel _vm;
        private bool _isNewPageInstance;

        public ErrorPage()
        {
            InitializeComponent();

            _isNewPageInstance = true;

            _vm = new ErrorPageViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (_isNewPageInstance)
            {
                if (State.Count > 0)
                {
                    // If State has entries but the saved exception is missing or of another type,
                    // the view model is left without one.
                    var exception = State["ErrorPageException"] as aFx.SerializableException;
                    if (exception != null)
                    {
                        _vm.ErrorPageException = exception;
                    }
                }
                else
                {
                    _vm.ErrorPageException = App.ViewModel.ErrorPageException;
                }
            }

            // Cleared outside the branch, so later navigations to this instance keep the current
            // exception.
            _isNewPageInstance = false;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["ErrorPageException"] = _vm.ErrorPageException;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.Subject = "Whiskers Support";
            emailComposeTask.To = "support@mailhost.example";

            // Without an exception the mail opens with only a subject and a recipient.
            if (_vm.ErrorPageException != null)
            {
                var ex = _vm.ErrorPageException;

                var strBuilder = new StringBuilder();

                strBuilder.Append("Looks like there was a problem. Maybe you can tell us what happened?\n\n\n\n");

                strBuilder.AppendFormat(CultureInfo.CurrentCulture,
                    "message: {0}\n\n", ex.Message);

                // Walks the inner chain to its end, adding each message and stack trace; the outer
                // exception contributes only its message.
                var innerException = ex.InnerException;
                while (innerException != null)
                {
                    strBuilder.AppendFormat(CultureInfo.CurrentCulture,
                        "innerException message: {0}\n", innerException.Message);
                    strBuilder.AppendFormat(CultureInfo.CurrentCulture,
                        "innerException stackTrace: {0}\n\n", innerException.StackTrace);

                    innerException = innerException.InnerException;
                }

                emailComposeTask.Body = strBuilder.ToString();
            }

            emailComposeTask.Show();
        }

        private void BasePhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Removes every back entry, so the back press that follows has no earlier page of the
            // app to return to.
            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
        }
    }
}
