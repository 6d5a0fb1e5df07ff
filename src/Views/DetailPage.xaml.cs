/*
 * Shows one account, whose id arrives as the Id query parameter, through a DetailsViewModel
 * created with the page. The app bar buttons open the edit page for the same id, or delete the
 * account and go back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using PassMate.Models;
using PassMate.ViewModels;

namespace PassMate.Views
{
    public partial class DetailPage : BasePhoneApplicationPage
    {
        private DetailsViewModel _vm = null;

        public DetailPage()
        {
            InitializeComponent();

            _vm = new DetailsViewModel(App.AccountService);
            this.DataContext = _vm;
            RegisterViewModel(_vm);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string idValue = string.Empty;
            uint idResult;
            // A missing or non-numeric Id leaves the view model unloaded.
            if (NavigationContext.QueryString.TryGetValue("Id", out idValue))
            {
                if (uint.TryParse(idValue, out idResult))
                {
                    _vm.LoadAccount(idResult);
                }
            }

            // Back navigation returns to an account already shown, so the last accessed time is
            // updated only on other visits; BeginInvoke queues the update to run after this
            // handler returns.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                Dispatcher.BeginInvoke(() =>
                    {
                        _vm.UpdateLastAccessed();
                    });
            }
        }

        private void ApplicationBarIconEditButton_Click(object sender, EventArgs e)
        {
            string uri = String.Format("/Views/Edit/EditPage.xaml?Id={0}", _vm.Id);
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }

        private void ApplicationBarIconDeleteButton_Click(object sender, EventArgs e)
        {
            if (!_vm.Delete(NavigationService.CurrentSource))
            {
                MessageBox.Show("Unable to delete this account right now.", "Sorry", MessageBoxButton.OK);
                return;
            }

            // After a delete there is nothing left to show here, so the page leaves; with no back
            // entry it throws.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to delete account. Nothing to go back to.");
            }
        }
    }
}
