/*
 * Page for editing an account name with an EditNameViewModel. The view model's encrypted State is
 * written into the page state when leaving forward and read back when a new page instance is first
 * shown; a name handed over through the app's view model context then replaces the name. Saving
 * puts this view model into that context and goes back, while cancel goes back without it. Each
 * key press pushes the text to the view model and revalidates, which toggles the save button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PassMate.ViewModels;

namespace PassMate.Views.Edit
{
    public partial class EditNamePage : BasePhoneApplicationPage
    {
        private PassMate.ViewModels.Edit.EditNameViewModel _vm = null;
        private bool _isNewPageInstance = true;

        public EditNamePage()
        {
            InitializeComponent();

            _isNewPageInstance = true;
            _vm = new ViewModels.Edit.EditNameViewModel(App.AccountService);
            this.DataContext = _vm;
            RegisterViewModel(_vm);

            this.Loaded += new RoutedEventHandler(EditNamePage_Loaded);
        }

        void EditNamePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_vm.Name.Length == 0)
            {
                NameTextBox.Focus();
            }
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);
            if (string.Compare("IsValid", e.PropertyName) == 0)
            {
                // The second app bar button is enabled only while the view model is valid.
                ApplicationBarIconButton button = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                button.IsEnabled = _vm.IsValid;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Restores only the first time this instance is navigated to, so a page kept alive on
            // the back stack keeps its current edits.
            if (_isNewPageInstance)
            {
                if (State.Count > 0)
                {
                    string state = State["EditNameViewModelState"] as string;
                    if (state != null)
                    {
                        _vm.State = state;
                    }
                }

                _isNewPageInstance = false;
            }

            // Runs after the restore, so a name passed in through the app context wins over the
            // saved one.
            IDetailsViewModel vm = App.GetViewModelContext() as IDetailsViewModel;
            if (vm != null)
            {
                _vm.Name = vm.Name;
            }
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Leaving by Back discards the page, so state is stored only for forward navigation.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["EditNameViewModelState"] = _vm.State;
            }
        }

        private void ApplicationBarSaveIconButton_Click(object sender, EventArgs e)
        {
            // Pushes text still in the focused box into the view model before the view model is
            // handed on.
            this.UpdateBindingForFocusedTextBox();
            App.SetViewModelContext(_vm);
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to save name. Nothing to go back to.");
            }
        }

        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to cancel name. Nothing to go back to.");
            }
        }

        private void NameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            var control = sender as Control;
            var expression = control.GetBindingExpression(TextBox.TextProperty);
            // Updates the source on each key so Validate sees the current text.
            expression.UpdateSource();
            _vm.Validate();
        }
    }
}
