/*
 * Edits one Key/Value item and hands the view model back to the previous page through App's view
 * model context. The first OnNavigatedTo of a new instance restores view model state and the
 * delete flag from page State, which OnNavigatingFrom writes for every navigation except Back. An
 * Id in the query string selects the item to edit from the context's OtherItems, and an item with
 * a positive Id gets a Delete button. Save, delete and cancel all return with GoBack; save and
 * delete first push the focused text box into its binding.
 */
using System;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PassMate.ViewModels;
using PassMate.ViewModels.Edit;
using PassMate.Views;

namespace PassMate.Views.Edit
{
    public partial class EditOtherPage : BasePhoneApplicationPage
    {
        private EditOtherViewModel _vm;
        private bool _allowDelete;
        private bool _isNewPageInstance;
        /// <summary>
        /// Keeps a second Delete button from being added when the page is navigated to again.
        /// </summary>
        private bool _deleteButtonAdded;

        public EditOtherPage()
        {
            InitializeComponent();
            _isNewPageInstance = true;
            _deleteButtonAdded = false;
            _allowDelete = false;

            _vm = new EditOtherViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (string.Compare("IsValid", e.PropertyName) == 0)
            {
                // The save button is expected at index 1 of the app bar buttons.
                ApplicationBarIconButton saveAppBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                saveAppBarButton.IsEnabled = _vm.IsValid;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (_isNewPageInstance)
            {
                if (State.Count > 0)
                {
                    string vmState = State["EditOtherViewModelState"] as string;
                    if (vmState != null)
                    {
                        _vm.State = vmState;
                    }

                    string allowDelete = State["AllowDelete"] as string;
                    // Only the string "1" turns delete on.
                    if (allowDelete != null && allowDelete.CompareTo("1") == 0)
                    {
                        _allowDelete = true;
                    }
                }

                _isNewPageInstance = false;
            }

            IDetailsViewModel viewModelContext = App.GetViewModelContext() as IDetailsViewModel;
            if (viewModelContext != null)
            {
                string idAsString = string.Empty;
                // Without an Id in the query string the view model keeps its restored or default
                // values.
                if (NavigationContext.QueryString.TryGetValue("Id", out idAsString))
                {
                    // A non-numeric Id makes Convert.ToUInt32 throw; "7" becomes 7 and picks the
                    // first OtherItems entry with Id 7, if there is one.
                    uint id = Convert.ToUInt32(idAsString);
                    var other = viewModelContext.OtherItems.Where(o => o.Id == id).FirstOrDefault();
                    if (other != null)
                    {
                        _vm.Id = other.Id;
                        _vm.Key = other.Key;
                        _vm.Value = other.Value;

                        // An item with Id 0 gets no delete, so only items with a positive Id can
                        // be removed.
                        if (other.Id > 0)
                        {
                            _allowDelete = true;
                        }
                    }
                }
            }

            _vm.Validate();
            AddDeleteButton();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["EditOtherViewModelState"] = _vm.State;
                State["AllowDelete"] = _allowDelete ? "1" : "0";
            }
        }

        private void AddDeleteButton()
        {
            if (_deleteButtonAdded)
                return;

            if (_allowDelete)
            {
                ApplicationBarIconButton deleteAppBarButton =
                    new ApplicationBarIconButton()
                    {
                        IconUri = new System.Uri("/Toolkit.Content/ApplicationBar.Delete.png", UriKind.Relative),
                        Text = "Delete"
                    };

                deleteAppBarButton.Click += new EventHandler(ApplicationBarDeleteIconButton_Click);
                ApplicationBar.Buttons.Add(deleteAppBarButton);

                _deleteButtonAdded = true;
            }
        }

        private void ApplicationBarSaveIconButton_Click(object sender, EventArgs e)
        {
            UpdateBindingForFocusedTextBox();

            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to save other. Nothing to go back to.");
        }

        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to cancel other. Nothing to go back to.");
        }

        private void ApplicationBarDeleteIconButton_Click(object sender, EventArgs e)
        {
            UpdateBindingForFocusedTextBox();

            // Deletion is signalled by this flag rather than by clearing the values, and the flag
            // travels with the view model through the context.
            _vm.Delete = true;
            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to delete other. Nothing to go back to.");
        }

        private void NameTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.Control textBox = sender as System.Windows.Controls.Control;

            if (e.Key == System.Windows.Input.Key.Enter)
            {
                e.Handled = true;

                // Enter in the Key box moves focus to Value with the caret at its end; Enter in
                // any other box is only marked handled.
                if (string.Compare("Key", textBox.Name) == 0)
                {
                    this.Value.Focus();
                    if (this.Value.Text.Length > 0)
                        this.Value.Select(this.Value.Text.Length, 0);
                }
            }

            // Each keystroke pushes the text to the view model and revalidates, which drives the
            // save button.
            var expr = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            expr.UpdateSource();
            _vm.Validate();
        }
    }
}
