using System;
using System.ComponentModel;
using System.Windows.Controls;

using Microsoft.Phone.Shell;

using aFx;
using PassMate.Models;
using PassMate.ViewModels;
using PassMate.ViewModels.Edit;

namespace PassMate.Views.Edit
{
    public partial class EditNotePage : BasePhoneApplicationPage
    {
        private EditNoteViewModel _vm;

        // Handle deleting
        private bool _allowDelete;
        private bool _isNewPageInstance;
        private bool _deleteButtonAdded;

        public EditNotePage()
        {
            InitializeComponent();

            // Flag newly created page
            _isNewPageInstance = true;
            _deleteButtonAdded = false;

            // No Delete button unless 
            // a) We're editing an existing model
            // b) We've added at least one item
            _allowDelete = false;

            _vm = new EditNoteViewModel(App.AccountService);
            DataContext = _vm;

            RegisterViewModel(_vm);
        }
        
        /// <summary>
        /// Let the page to inform the application bar buttons
        /// when something on the page changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            // Save is taken to be the second application bar button (index 1). The Delete button
            // is only ever appended after it, so that index never shifts.
            if (String.Compare("IsValid", e.PropertyName) == 0)
            {
                // Update "Save" button
                ApplicationBarIconButton save = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                save.IsEnabled = _vm.IsValid;
            }
        }

        /// <summary>
        /// OnNavigatedTo
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // If this is a new page instance, check for the presence
            // of serialized state variables, and restore them if
            // they exist.
            if (_isNewPageInstance)
            {
                // Restore state data if needed
                // Should initially only happens if we're restoring from tombstone mode,
                // otherwise the state below is only non-null once the user enters the edit page.
                if (State.Count > 0)
                {
                    // OnNavigatingFrom writes both keys together, so a non-empty State is expected
                    // to hold both of them.
                    string serializedState = State["EditNoteViewModelState"] as string;
                    if (null != serializedState)
                    {
                        _vm.State = serializedState;
                    }

                    // Only the exact string "1" turns Delete on. Any other value leaves the flag
                    // false from the constructor.
                    string enableDelete = State["AllowDelete"] as string;
                    if ((null != enableDelete) && (enableDelete.CompareTo("1") == 0))
                    {
                        _allowDelete = true;
                    }
                }

                // Clear flag out
                _isNewPageInstance = false;
            }

            // Update model based on top-level details model
            IDetailsViewModel dvm = App.GetViewModelContext() as IDetailsViewModel;
            // This runs after the restore above, so a note handed over by the details page
            // replaces any restored text.
            if (null != dvm)
            {
                _vm.Note = dvm.Note;

                // An existing non-empty note enables Delete. An empty one keeps whatever was
                // restored, so a flag set earlier is never cleared here.
                if (dvm.Note.Length > 0)
                {
                    _allowDelete = true;
                }
            }

            // Validate the model based on current state
            _vm.Validate();

            // Add Delete Button to ApplicationBar
            AddDeleteButton();
        }
        
        /// <summary>
        /// OnNavigatingFrom
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // A Back navigation pops this page, so its state is not needed. Any other mode means
            // the page may be revived from tombstone and read this back in OnNavigatedTo.
            base.OnNavigatingFrom(e);

            // Leaving the edit screen for some reason
            // Could be canceling or saving, check the
            // navigation mode to determine if state should
            // be serialized.
            if (System.Windows.Navigation.NavigationMode.Back != e.NavigationMode)
            {
                // Serialize view model state
                State["EditNoteViewModelState"] = _vm.State;

                // Save delete state
                State["AllowDelete"] = (_allowDelete) ? "1" : "0";
            }
        }

        /// <summary>
        /// Adds the Delete button to the ApplicationBar if necessary
        /// </summary>
        private void AddDeleteButton()
        {
            // OnNavigatedTo runs on every return to the page, so this flag stops a second Delete
            // button from being added. Once added, the button is never removed.
            if (true == _deleteButtonAdded)
            {
                return;
            }

            // Allow a Delete if things retain valid state
            if (_allowDelete)
            {
                ApplicationBarIconButton deleteButton = new ApplicationBarIconButton()
                {
                    IconUri = new Uri("/Toolkit.Content/ApplicationBar.Delete.png", UriKind.Relative),
                    Text = "Delete"
                };
                deleteButton.Click += ApplicationBarDeleteIconButton_Click;
                ApplicationBar.Buttons.Add(deleteButton);

                _deleteButtonAdded = true;
            }

        }

        /// <summary>
        /// Event Handler that saves this model to the view model context and
        /// navigates back to the Account Details page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarSaveIconButton_Click(object sender, EventArgs e)
        {
            // One last chance to ensure bindings are applied when the 
            // user presses done instead of the next keyboard button.
            UpdateBindingForFocusedTextBox();

            // The details page reads the edited note from this shared context after GoBack, so it
            // must be set before navigating.
            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to save note. Nothing to go back to.");
            }
        }

        /// <summary>
        /// Cancels any pending updates and navigates back to the Account Details page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            // The view model context is left untouched here.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to cancel note. Nothing to go back to.");
            }
        }

        /// <summary>
        /// Event Handler that deletes this model from the view model context and
        /// navigates back to the Account Details page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarDeleteIconButton_Click(object sender, EventArgs e)
        {
            // One last chance to ensure bindings are applied when the 
            // user presses done instead of the next keyboard button.
            UpdateBindingForFocusedTextBox();


            // Delete is sent as an empty note through the same context path as Save. It is cleared
            // first so the receiver sees the empty value.
            _vm.Note = string.Empty;

            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to save note. Nothing to go back to.");
            }
        }

        /// <summary>
        /// TextBox_KeyUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Update binding after each key
            Control control = sender as Control;
            // This pushes each keystroke to the view model instead of waiting for the TextBox to
            // lose focus, so IsValid and the Save button follow the typing.
            var binding = control.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();

            // Validate the model based on current state
            _vm.Validate();
        }
    }
}
