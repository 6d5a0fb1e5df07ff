/*
 * Code-behind for the account edit page. It hosts an EditViewModel and collects values from
 * sub-pages for the name, password, URL, note, credit card, banking, other items and icon. Before
 * navigating forward it hands its view model to the sub-page through App.SetViewModelContext. When
 * control returns, OnNavigatedTo reads App.GetViewModelContext, checks the context's runtime type
 * name and copies that sub-page's result into the edit view model. The view model's serialized
 * State is written to page state whenever the page is left other than by Back. A new page instance
 * restores that state if it exists, and otherwise loads the account named by the Id query value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PassMate.ViewModels.Edit;
using aFx;

namespace PassMate.Views.Edit
{
    public partial class EditPage : BasePhoneApplicationPage
    {
        private EditViewModel _vm;
        /// <summary>
        /// True only until the first OnNavigatedTo, so the restore or load runs once per instance
        /// and later returns from sub-pages keep the in-memory edits.
        /// </summary>
        private bool _isNewPageInstance;

        public EditPage()
        {
            InitializeComponent();

            _isNewPageInstance = true;

            _vm = new EditViewModel(App.AccountService);
            this.DataContext = _vm;
            RegisterViewModel(_vm);

            this.Loaded += new RoutedEventHandler(EditPage_Loaded);
        }

        /// <summary>
        /// The application bar button at index 1 is enabled only while the view model reports
        /// valid. This relies on the bar defined in markup having at least two buttons.
        /// </summary>
        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (string.Compare("IsValid", e.PropertyName) == 0)
            {
                var button = this.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                button.IsEnabled = _vm.IsValid;
            }
        }

        /// <summary>
        /// Chooses the light or dark add icon for every section from the PhoneLightThemeVisibility
        /// resource, which is Visible under the light theme. One BitmapImage is shared by all seven
        /// images.
        /// </summary>
        private void EditPage_Loaded(object sender, RoutedEventArgs e)
        {
            var visibility = (Visibility)Resources["PhoneLightThemeVisibility"];
            if (visibility == Visibility.Visible)
            {
                var img = new BitmapImage(new Uri("/Toolkit.Content/add-light.png", UriKind.Relative));

                NameImage.Source = img;
                PasswordImage.Source = img;
                UrlImage.Source = img;
                NoteImage.Source = img;
                CreditCardImage.Source = img;
                BankingImage.Source = img;
                OtherImage.Source = img;
            }
            else
            {
                var img = new BitmapImage(new Uri("/Toolkit.Content/add-dark.png", UriKind.Relative));

                NameImage.Source = img;
                PasswordImage.Source = img;
                UrlImage.Source = img;
                NoteImage.Source = img;
                CreditCardImage.Source = img;
                BankingImage.Source = img;
                OtherImage.Source = img;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // new instance of the page
            if (_isNewPageInstance)
            {
                // Non-empty page state means the page was recreated with saved state, so the
                // serialized view model is restored instead of reloading the account.
                if (this.State.Count > 0)
                {
                    var state = this.State["EditViewModelState"] as string;
                    if (state != null)
                    {
                        _vm.State = state;
                    }
                }
                else
                {
                    // Without saved state, an Id that parses as an unsigned integer loads that
                    // account. A missing or non-numeric Id, for example "abc", leaves the view
                    // model unloaded.
                    string query = string.Empty;
                    if (this.NavigationContext.QueryString.TryGetValue("Id", out query))
                    {
                        uint id = 0;
                        if (uint.TryParse(query, out id))
                        {
                            _vm.LoadAccount(id);
                        }
                    }
                }

                _isNewPageInstance = false;
            }

            // The context is whatever the last page stored. Each branch matches an exact type
            // name, so a context of any other type falls through and nothing changes.
            var vmContext = App.GetViewModelContext();
            if (vmContext == null)
            {
                return;
            }

            var type = vmContext.GetType();
            if (type.Name.CompareTo("EditNameViewModel") == 0)
            {
                var name = vmContext as EditNameViewModel;
                // An empty name is ignored, so returning from the name page without typing keeps
                // the current name.
                if (name != null && name.Name.Length > 0)
                {
                    _vm.Name = name.Name;
                }
            }
            else if (type.Name.CompareTo("EditPasswordViewModel") == 0)
            {
                var password = vmContext as EditPasswordViewModel;
                if (password != null)
                {
                    // The password rows are replaced, not merged: the list is cleared and refilled
                    // from the sub-page. An empty list, as the password page sends after Delete,
                    // leaves the account with no password rows.
                    _vm.Password.Clear();
                    foreach (var item in password.Details)
                    {
                        _vm.Password.Add(item);
                    }
                }
            }
            else if (type.Name.CompareTo("EditUrlViewModel") == 0)
            {
                var url = vmContext as EditUrlViewModel;
                if (url != null)
                {
                    _vm.Url = url.Url;
                }
            }
            else if (type.Name.CompareTo("EditNoteViewModel") == 0)
            {
                var note = vmContext as EditNoteViewModel;
                if (note != null)
                {
                    _vm.Note = note.Note;
                }
            }
            else if (type.Name.CompareTo("EditCreditCardViewModel") == 0)
            {
                var card = vmContext as EditCreditCardViewModel;
                if (card != null)
                {
                    _vm.CreditCard.Clear();
                    foreach (var item in card.Details)
                    {
                        _vm.CreditCard.Add(item);
                    }
                }
            }
            else if (type.Name.CompareTo("EditBankingViewModel") == 0)
            {
                var bank = vmContext as EditBankingViewModel;
                if (bank != null)
                {
                    _vm.Banking.Clear();
                    foreach (var item in bank.Details)
                    {
                        _vm.Banking.Add(item);
                    }
                }
            }
            else if (type.Name.CompareTo("EditOtherViewModel") == 0)
            {
                var other = vmContext as EditOtherViewModel;
                if (other != null)
                {
                    // Other items and the icon carry a Delete flag, so these updates pass both the
                    // data and the flag to the view model.
                    _vm.UpdateOtherItem(other.Details, other.Delete);
                }
            }
            else if (type.Name.CompareTo("EditIconViewModel") == 0)
            {
                var icon = vmContext as EditIconViewModel;
                if (icon != null)
                {
                    _vm.UpdateIcon(icon.Icon, icon.Delete);
                }
            }
        }

        /// <summary>
        /// The context is stored only on New navigation, so a sub-page opened from here can read
        /// this view model. State is saved for every mode except Back, because going back discards
        /// the page.
        /// </summary>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // want to save for sub view models when navigating forward
            if (e.NavigationMode == NavigationMode.New)
            {
                App.SetViewModelContext(_vm);
            }

            // only if we're not navigating back
            if (e.NavigationMode != NavigationMode.Back)
            {
                this.State["EditViewModelState"] = _vm.State;
            }
        }

        /// <summary>
        /// Each other-item link carries its item id in Tag. Convert.ToInt32 turns that into the Id
        /// query value of the EditOtherPage URI; for example, Tag 3 gives ?Id=3.
        /// </summary>
        private void OtherHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as HyperlinkButton;
            if (button != null)
            {
                var id = Convert.ToInt32(button.Tag);
                var link = string.Format("/Views/Edit/EditOtherPage.xaml?Id={0}", id);
                this.NavigationService.Navigate(new Uri(link, UriKind.Relative));
            }
        }

        /// <summary>
        /// The page expects to have been reached by navigation, so with no back entry Cancel throws
        /// instead of leaving the page.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                throw new ApplicationException("Unable to cancel add. Nothing to go back to.");
            }
        }

        /// <summary>
        /// A false result from Save is reported as a duplicate account name, and the page stays
        /// open so the user can change the name. On success the page goes back the same way Cancel
        /// does.
        /// </summary>
        void Save_Click(object sender, EventArgs e)
        {
            if (!_vm.Save())
            {
                MessageBox.Show("An account with this name already exists. Please use a different name.", "Sorry", MessageBoxButton.OK);
                return;
            }

            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                throw new ApplicationException("Unable to save other. Nothing to go back to.");
            }
        }
    }
}
