using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Phone.Shell;

using aFx;
using PassMate.Models;
using PassMate.ViewModels;
using PassMate.ViewModels.Edit;

namespace PassMate.Views.Edit
{
    public partial class EditBankingPage : BasePhoneApplicationPage
    {
        private EditBankingViewModel _vm;
        private List<TextBox> _textBoxes;
        private bool _setupTextBoxes;

        // Handle deleting
        private bool _allowDelete;
        private bool _isNewPageInstance;
        private bool _deleteButtonAdded;
        
        /// <summary>
        /// EditBankingPage Constructor
        /// </summary>
        public EditBankingPage()
        {
            InitializeComponent();

            // Flag newly created page
            _isNewPageInstance = true;
            _deleteButtonAdded = false;

            // No Delete button unless 
            // a) We're editing an existing banking model
            // b) We've added at least one item
            _allowDelete = false;

            // Initially set to true when we need to wire up the textboxes
            // after they have been created.
            _setupTextBoxes = true;

            // List to hold textboxes
            _textBoxes = new List<TextBox>();

            _vm = new EditBankingViewModel(App.AccountService);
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

            if (String.Compare("IsValid", e.PropertyName) == 0)
            {
                // Update "Save" button
                ApplicationBarIconButton save = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                // Save is taken to be button 1. The Delete button is appended by code after the
                // others, so it does not shift this index.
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
                    // Same key OnNavigatingFrom writes. Restoring it sets the rows before the
                    // context below is applied.
                    string serializedState = State["DetailsViewModelState"] as string;
                    if (null != serializedState)
                    {
                        _vm.State = serializedState;
                    }

                    // The flag is stored as the string "1" or "0"; any other value leaves delete
                    // disabled.
                    string enableDelete = State["AllowDelete"] as string;
                    if ((null != enableDelete) && (enableDelete.CompareTo("1") == 0))
                    {
                        _allowDelete = true;
                    }
                }

                // Clear flag out
                _isNewPageInstance = false;
            }

            // Update model based on Account Details Model
            IDetailsViewModel dvm = App.GetViewModelContext() as IDetailsViewModel;
            // Only a context that is an IDetailsViewModel is read. A context of any other type
            // leaves the restored or default rows untouched.
            if (null != dvm)
            {
                // Banking rows in the parent overwrite anything restored from State. An empty
                // parent list keeps the current rows and does not enable delete.
                if (dvm.Banking.Count > 0)
                {
                    _vm.Details.Clear();
                    foreach (DetailsItemViewModel d in dvm.Banking)
                    {
                        // Copies are made so editing here does not change the parent's rows before
                        // Save.
                        _vm.Details.Add(new DetailsItemViewModel(d.Key, d.Value));
                    }

                    // Existing banking data is what makes Delete available.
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
            base.OnNavigatingFrom(e);

            // Leaving the edit screen for some reason
            // Could be canceling or saving, check the
            // navigation mode to determine if state should
            // be serialized.
            if (System.Windows.Navigation.NavigationMode.Back != e.NavigationMode)
            {
                // Serialize view model state
                State["DetailsViewModelState"] = _vm.State;

                // Save delete state
                State["AllowDelete"] = (_allowDelete) ? "1" : "0";
            }
        }

        /// <summary>
        /// Adds the Delete button to the ApplicationBar if necessary
        /// </summary>
        private void AddDeleteButton()
        {
            // OnNavigatedTo runs on every return to this instance; without this guard each return
            // would add another Delete button.
            if (true == _deleteButtonAdded)
            {
                return;
            }

            // Allow a Delete if things retain valid state
            if (_allowDelete)
            {
                // Built in code, so the button exists only when delete is allowed and is appended
                // after Save and Cancel.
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

            // Set before GoBack so the parent's OnNavigatedTo finds this model as the context.
            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to save banking. Nothing to go back to.");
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

            // Clear the Details, these will not be saved to the context now.
            _vm.Details.Clear();

            // The emptied Details go back as the context. AddPage, for example, clears its banking
            // rows and adds none, which removes them.
            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to delete banking. Nothing to go back to.");
            }
        }

        /// <summary>
        /// Cancels any pending udpates and navigates back to the Account 
        /// Details page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            // The context is left unchanged, so the parent sees no EditBankingViewModel and
            // applies no edits.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                throw new aFx.ApplicationException("Unable to cancel banking. Nothing to go back to.");
            }
        }

        /// <summary>
        /// DetailsItemsControl LayoutUpdated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetailsItemsControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Wire up all the textboxes once
            if (false == _setupTextBoxes)
            {
                return;
            }

            // LayoutUpdated fires many times. The list is rebuilt on each attempt so boxes are not
            // added twice while templates are still being realized.
            _textBoxes.Clear();

            // TextBoxes are looked for exactly five levels below the items control. If the item
            // template nests them at another depth, none are found and this walk repeats on every
            // layout pass.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(DetailsItemsControl); i++)
            {
                var child = VisualTreeHelper.GetChild(DetailsItemsControl, i);

                for (int j = 0; j < VisualTreeHelper.GetChildrenCount(child); j++)
                {
                    var secondLevel = VisualTreeHelper.GetChild(child, j);

                    for (int k = 0; k < VisualTreeHelper.GetChildrenCount(secondLevel); k++)
                    {
                        var thirdLevel = VisualTreeHelper.GetChild(secondLevel, k);

                        for (int l = 0; l < VisualTreeHelper.GetChildrenCount(thirdLevel); l++)
                        {
                            var fourthLevel = VisualTreeHelper.GetChild(thirdLevel, l);

                            for (int m = 0; m < VisualTreeHelper.GetChildrenCount(fourthLevel); m++)
                            {
                                TextBox textBox = VisualTreeHelper.GetChild(fourthLevel, m) as TextBox;

                                if (null != textBox)
                                {
                                    _textBoxes.Add(textBox);
                                    // Clearing the flag stops later passes, but the loops still
                                    // finish, so every box realized so far is collected in order.
                                    _setupTextBoxes = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TextBox_KeyUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Marked handled so Enter moves focus to the next box in visual order.
                e.Handled = true;

                if (_textBoxes.Count > 0)
                {
                    // IndexOf gives -1 for a sender not in the list, so i + 1 is 0 and focus jumps
                    // to the first box. From the last box (i + 1 == Count), focus stays put.
                    int i = _textBoxes.IndexOf(sender as TextBox);

                    if (i + 1 < _textBoxes.Count)
                    {
                        // Focus on next text box
                        TextBox textBox = _textBoxes[i + 1];
                        textBox.Focus();

                        // And re-select all the text
                        if (textBox.Text.Length > 0)
                        {
                            // Puts the caret after the last character with an empty selection.
                            textBox.Select(textBox.Text.Length, 0);
                        }
                    }
                }
            }

            // Update binding after each key
            Control control = sender as Control;
            // A TextBox binding normally pushes its text only on lost focus. Updating the source
            // on every key keeps Validate and the Save button current while typing.
            var binding = control.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();

            // Validate the model based on current state
            _vm.Validate();
        }
    }
}
