/*
 * Code-behind for the add-account page, which edits an AddViewModel through separate edit pages.
 * Before a forward navigation the page hands its view model to App's shared context. On return it
 * reads back whatever view model the edit page left there and copies that edit into _vm, choosing
 * by type name. The view model's state string is saved in page State on every navigation except
 * Back and restored once per page instance, so the form survives the page being recreated.
 */
using System;
using aFx;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using PassMate.Models;
using PassMate.ViewModels;
using PassMate.ViewModels.Add;
using PassMate.ViewModels.Edit;
namespace PassMate.Views.Add
{
    public partial class AddPage : BasePhoneApplicationPage
    {
        #region private fields

        private AddViewModel _vm;
        /// <summary>
        /// True until the first OnNavigatedTo, so saved State is applied only to a freshly
        /// constructed page and never overwrites edits on later returns.
        /// </summary>
        private bool _isNewPageInstance;

        #endregion

        public AddPage()
        {
            InitializeComponent();
            _isNewPageInstance = true;
            _vm = new AddViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);

            Loaded += AddPage_Loaded;
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (String.Compare("IsValid", e.PropertyName) == 0)
            {
                // Save is the second application bar button; it is enabled only while the view
                // model reports IsValid.
                var save = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                save.IsEnabled = _vm.IsValid;
            }
        }

        private void AddPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme resource decides between the light and dark add icon, and one BitmapImage
            // is shared by all seven images.
            var visibility = (Visibility)Resources["PhoneLightThemeVisibility"];
            if (visibility == Visibility.Visible)
            {
                var add = new BitmapImage(new Uri("/Toolkit.Content/add-light.png", UriKind.RelativeOrAbsolute));
                NameImage.Source = add;
                PasswordImage.Source = add;
                UrlImage.Source = add;
                NoteImage.Source = add;
                CreditCardImage.Source = add;
                BankingImage.Source = add;
                OtherImage.Source = add;
            }
            else
            {
                var add = new BitmapImage(new Uri("/Toolkit.Content/add-dark.png", UriKind.RelativeOrAbsolute));
                NameImage.Source = add;
                PasswordImage.Source = add;
                UrlImage.Source = add;
                NoteImage.Source = add;
                CreditCardImage.Source = add;
                BankingImage.Source = add;
                OtherImage.Source = add;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (_isNewPageInstance)
            {
                if (State.Count > 0)
                {
                    // If the key holds something other than a string, as yields null and the view
                    // model keeps its defaults.
                    string addViewModelState = State["AddViewModelState"] as string;
                    if (addViewModelState != null)
                        _vm.State = addViewModelState;
                }
                _isNewPageInstance = false;
            }
            // Dispatch is on the type name. A context of any other type, including this page's own
            // AddViewModel, matches no branch and changes nothing.
            var obj = App.GetViewModelContext();
            if (obj == null)
                return;
            Type t = obj.GetType();
            if (t.Name.CompareTo("EditNameViewModel") == 0)
            {
                var vm = obj as EditNameViewModel;
                // An empty name from the edit page leaves the current name unchanged.
                if (vm != null && vm.Name.Length > 0)
                    _vm.Name = vm.Name;
            }
            else if (t.Name.CompareTo("EditPasswordViewModel") == 0)
            {
                var vm = obj as EditPasswordViewModel;
                if (vm != null)
                {
                    // List edits replace the whole collection with the edit page's items rather
                    // than merging them.
                    _vm.Password.Clear();
                    foreach (DetailsItemViewModel dvm in vm.Details)
                    {
                        _vm.Password.Add(dvm);
                    }
                }
            }
            else if (t.Name.CompareTo("EditUrlViewModel") == 0)
            {
                var vm = obj as EditUrlViewModel;
                if (vm != null)
                    _vm.Url = vm.Url;
            }
            else if (t.Name.CompareTo("EditNoteViewModel") == 0)
            {
                var vm = obj as EditNoteViewModel;
                if (vm != null)
                    _vm.Note = vm.Note;
            }
            else if (t.Name.CompareTo("EditCreditCardViewModel") == 0)
            {
                var vm = obj as EditCreditCardViewModel;
                if (vm != null)
                {
                    _vm.CreditCard.Clear();
                    foreach (DetailsItemViewModel dvm in vm.Details)
                    {
                        _vm.CreditCard.Add(dvm);
                    }
                }
            }
            else if (t.Name.CompareTo("EditBankingViewModel") == 0)
            {
                var vm = obj as EditBankingViewModel;
                if (vm != null)
                {
                    _vm.Banking.Clear();
                    foreach (DetailsItemViewModel dvm in vm.Details)
                    {
                        _vm.Banking.Add(dvm);
                    }
                }
            }
            else if (t.Name.CompareTo("EditOtherViewModel") == 0)
            {
                var vm = obj as EditOtherViewModel;
                if (vm != null)
                    _vm.UpdateOtherItem(vm.Details, vm.Delete);
            }
            else if (t.Name.CompareTo("EditIconViewModel") == 0)
            {
                var vm = obj as EditIconViewModel;
                if (vm != null)
                    _vm.UpdateIcon(vm.Icon, vm.Delete);
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // Only forward navigations publish _vm to the shared context.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                App.SetViewModelContext(_vm);

            // Leaving by Back ends this page, so its state is not written; any other departure
            // stores it for later restoration.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
                State["AddViewModelState"] = _vm.State;
        }
        
        private void OtherHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as HyperlinkButton;
            if (button != null)
            {
                // The Tag carries the index of the other item, which is passed to the edit page as
                // the Id query value.
                int id = Convert.ToInt32(button.Tag);
                var url = string.Format("/Views/Edit/EditOtherPage.xaml?Id={0}", id);
                NavigationService.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
            }
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Cancel and Save both require a back entry and throw ApplicationException without
            // one.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new ApplicationException("Unable to cancel add. Nothing to go back to.");
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // A false result from Save keeps the user on the page with a name-clash message; only
            // success navigates back.
            if (!_vm.Save())
                MessageBox.Show("An account with this name already exists. Please use a different name.", "Sorry", MessageBoxButton.OK);
            else if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new ApplicationException("Unable to save other. Nothing to go back to.");
        }
    }
}
