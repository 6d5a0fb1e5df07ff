/*
 * Code-behind for the password editor. It edits key/value rows in an EditPasswordViewModel and
 * returns them to the calling page through App.SetViewModelContext. On arrival it restores its own
 * serialized state if the page was recreated. It also copies password rows from any
 * IDetailsViewModel context that already has some, which turns on a Delete button added to the
 * application bar at runtime. Save and Delete both publish the view model as the context and go
 * back, but Delete empties the rows first. Enter in a row's text box moves focus to the next text
 * box found in the items control's visual tree, and every key-up pushes the text to the view model
 * and revalidates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PassMate.ViewModels;
using PassMate.ViewModels.Edit;
using aFx;

namespace PassMate.Views.Edit
{
    public partial class EditPasswordPage : BasePhoneApplicationPage
    {
        private EditPasswordViewModel _vm;
        /// <summary>
        /// Row text boxes in visual-tree order, used to move focus on Enter. Filled by
        /// DetailsItemsControl_LayoutUpdated.
        /// </summary>
        List<TextBox> _textBoxes;
        /// <summary>
        /// Stays true until at least one TextBox has been found, so each layout pass keeps
        /// searching until the rows have been generated.
        /// </summary>
        private bool _setupTextBoxes;
        /// <summary>
        /// Whether the delete button should be shown. It is set when existing password rows are
        /// being edited and is kept in page state as "1" or "0".
        /// </summary>
        private bool _allowDelete;
        private bool _isNewPageInstance;
        /// <summary>
        /// Prevents the runtime delete button from being added twice, since OnNavigatedTo runs on
        /// every arrival at the page.
        /// </summary>
        private bool _deleteButtonAdded;
        
        public EditPasswordPage()
        {
            InitializeComponent();

            _isNewPageInstance = true;
            _deleteButtonAdded = false;

            _textBoxes = new List<TextBox>();
            _setupTextBoxes = true;

            _allowDelete = false;

            _vm = new EditPasswordViewModel(App.AccountService);
            this.DataContext = _vm;
            RegisterViewModel(_vm);
        }

        /// <summary>
        /// Same convention as the edit page: the button at index 1 follows IsValid.
        /// </summary>
        protected override void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (string.Compare("IsValid", e.PropertyName) == 0)
            {
                var button = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                button.IsEnabled = _vm.IsValid;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // new instance of the page
            if (_isNewPageInstance)
            {
                // Restores the rows and the delete flag when page state exists. The flag is
                // compared with "1" because it was stored as a string.
                if (this.State.Count > 0)
                {
                    var state = this.State["DetailsViewModelState"] as string;
                    if (state != null)
                    {
                        _vm.State = state;
                    }

                    var allowDelete = this.State["AllowDelete"] as string;
                    if (allowDelete != null &&
                        (allowDelete.CompareTo("1") == 0))
                    {
                        _allowDelete = true;
                    }
                }

                _isNewPageInstance = false;
            }

            // Runs on every arrival, not just the first. A context with one or more password rows
            // replaces the local rows with new item objects, so edits here do not change the
            // caller's items until they are published. An empty password list in the context
            // leaves the rows and the delete flag as they were.
            var vmContext = App.GetViewModelContext();
            var edit = vmContext as IDetailsViewModel;
            if (edit != null &&
                edit.Password.Count > 0)
            {
                _vm.Details.Clear();
                foreach (var item in edit.Password)
                {
                    _vm.Details.Add(new DetailsItemViewModel(item.Key, item.Value));
                }

                _allowDelete = true;
            }

            // Validating after loading makes the IsValid button match the rows immediately. The
            // delete button is added only after _allowDelete has been settled.
            _vm.Validate();
            AddDeleteButton();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // State is kept unless the page is left by Back, which discards it.
            if (e.NavigationMode != NavigationMode.Back)
            {
                this.State["DetailsViewModelState"] = _vm.State;
                this.State["AllowDelete"] = _allowDelete ? "1" : "0";
            }
        }

        /// <summary>
        /// Appended after the buttons defined in markup, so the button at index 1 that follows
        /// IsValid keeps its position.
        /// </summary>
        private void AddDeleteButton()
        {
            if (_deleteButtonAdded)
            {
                return;
            }

            if (_allowDelete)
            {
                var deleteButton = new ApplicationBarIconButton
                {
                    IconUri = new Uri("/Toolkit.Content/ApplicationBar.Delete.png", UriKind.Relative),
                    Text = "Delete"
                };
                deleteButton.Click += ApplicationBarDeleteIconButton_Click;
                base.ApplicationBar.Buttons.Add(deleteButton);

                _deleteButtonAdded = true;
            }
        }

        /// <summary>
        /// The focused box's pending text is committed first so the last edit is not lost. The view
        /// model then becomes the context that the calling page reads in OnNavigatedTo.
        /// </summary>
        private void ApplicationBarSaveIconButton_Click(object sender, EventArgs e)
        {
            UpdateBindingForFocusedTextBox();
            App.SetViewModelContext(_vm);

            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                throw new ApplicationException("Unable to save password. Nothing to go back to.");
            }
        }

        /// <summary>
        /// Clearing the rows before publishing makes the calling page empty its password list,
        /// because that page copies whatever rows it receives.
        /// </summary>
        private void ApplicationBarDeleteIconButton_Click(object sender, EventArgs e)
        {
            UpdateBindingForFocusedTextBox();
            _vm.Details.Clear();
            App.SetViewModelContext(_vm);

            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                throw new ApplicationException("Unable to save password. Nothing to go back to.");
            }
        }

        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            else
            {
                throw new ApplicationException("Unable to cancel password. Nothing to go back to.");
            }
        }

        /// <summary>
        /// Walks exactly five levels below the items control and collects TextBox children found at
        /// the fifth level. The depth matches the item template's visual tree, so text boxes placed
        /// at any other depth are not collected and Enter does not move focus to them. The list is
        /// cleared on every pass while the search is still running.
        /// </summary>
        private void DetailsItemsControl_LayoutUpdated(object sender, EventArgs e)
        {
            // try and only do this once
            if (!_setupTextBoxes) return;

            _textBoxes.Clear();

            // manual search through the visuals to get to our textboxes
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(DetailsItemsControl); i++)
            {
                var child = VisualTreeHelper.GetChild(DetailsItemsControl, i);

                if (VisualTreeHelper.GetChildrenCount(child) > 0)
                {
                    for (int j = 0; j < VisualTreeHelper.GetChildrenCount(child); j++)
                    {
                        var grandChild = VisualTreeHelper.GetChild(child, j);

                        if (VisualTreeHelper.GetChildrenCount(grandChild) > 0)
                        {
                            for (int k = 0; k < VisualTreeHelper.GetChildrenCount(grandChild); k++)
                            {
                                var greatGrandChild = VisualTreeHelper.GetChild(grandChild, k);

                                if (VisualTreeHelper.GetChildrenCount(greatGrandChild) > 0)
                                {
                                    for (int l = 0; l < VisualTreeHelper.GetChildrenCount(greatGrandChild); l++)
                                    {
                                        var greatGreatGrandChild = VisualTreeHelper.GetChild(greatGrandChild, l);

                                        if (VisualTreeHelper.GetChildrenCount(greatGreatGrandChild) > 0)
                                        {
                                            for (int m = 0; m < VisualTreeHelper.GetChildrenCount(greatGreatGrandChild); m++)
                                            {
                                                var lastChild = VisualTreeHelper.GetChild(greatGreatGrandChild, m) as TextBox;

                                                if (lastChild != null)
                                                {
                                                    _textBoxes.Add(lastChild);
                                                    _setupTextBoxes = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On Enter, the key is marked handled and focus moves to the next collected box, with the
        /// caret placed at the end of any existing text. From the last box nothing moves. A box not
        /// in the list gives index -1, so focus goes to the first box. For every key, including
        /// Enter, the text is then committed and the view model revalidated, so IsValid follows the
        /// typing.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                if (_textBoxes.Count > 0)
                {
                    var indexOfTextBox = _textBoxes.IndexOf(sender as TextBox);
                    if ((indexOfTextBox + 1) < _textBoxes.Count)
                    {
                        var nextTextBox = _textBoxes[indexOfTextBox + 1];
                        nextTextBox.Focus();

                        if (nextTextBox.Text.Length > 0)
                        {
                            nextTextBox.Select(nextTextBox.Text.Length, 0);
                        }
                    }
                }
            }
            var textBox = sender as Control;
            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpression.UpdateSource();

            _vm.Validate();
        }
    }
}
