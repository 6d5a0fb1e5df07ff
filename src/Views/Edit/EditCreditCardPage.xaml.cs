/*
 * Edits a credit card as a list of detail items and hands the edited view model back to the
 * previous page through App's view model context. The first OnNavigatedTo of a new page instance
 * restores view model state and the delete flag from page State, which OnNavigatingFrom writes for
 * every navigation except Back. Details arriving in the context replace the list and allow a
 * Delete button, added to the app bar at most once. Save, delete and cancel all go back; save and
 * delete first push the focused text box into its binding. Text boxes in the item list are
 * collected so Enter can step through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PassMate.ViewModels;
using PassMate.ViewModels.Edit;
using PassMate.Views;

namespace PassMate.Views.Edit
{
    public partial class EditCreditCardPage : BasePhoneApplicationPage
    {
        private EditCreditCardViewModel _vm;
        private List<TextBox> _textBoxes;
        /// <summary>
        /// True until a layout pass finds text boxes in the item list; after that the search is
        /// skipped.
        /// </summary>
        private bool _setupTextBoxes;
        /// <summary>
        /// Set from restored state or by incoming context details; decides whether AddDeleteButton
        /// adds anything.
        /// </summary>
        private bool _allowDelete;
        /// <summary>
        /// Limits state restoration to the first OnNavigatedTo of this instance.
        /// </summary>
        private bool _isNewPageInstance;
        /// <summary>
        /// Keeps repeated navigations from adding a second Delete button.
        /// </summary>
        private bool _deleteButtonAdded;

        public EditCreditCardPage()
        {
            InitializeComponent();

            _isNewPageInstance = true;
            _deleteButtonAdded = false;
            _allowDelete = false;

            _setupTextBoxes = true;
            _textBoxes = new List<TextBox>();

            _vm = new EditCreditCardViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            if (string.Compare("IsValid", e.PropertyName) == 0)
            {
                // Expects the save button at index 1 of the app bar buttons; each IsValid change
                // enables or disables it.
                ApplicationBarIconButton saveAppBarButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                saveAppBarButton.IsEnabled = _vm.IsValid;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
 
            if (_isNewPageInstance)
            {
                // State holds entries only if OnNavigatingFrom stored them earlier, and it writes
                // both keys together.
                if (State.Count > 0)
                {
                    string vmState = State["DetailsViewModelState"] as string;
                    if (vmState != null)
                    {
                        _vm.State = vmState;
                    }

                    string allowDelete = State["AllowDelete"] as string;
                    // Only the string "1" enables delete; "0" or a missing value leaves it off.
                    if (allowDelete != null && allowDelete.CompareTo("1") == 0)
                    {
                        _allowDelete = true;
                    }             
                }

                _isNewPageInstance = false;
            }

            IDetailsViewModel viewModelContext = App.GetViewModelContext() as IDetailsViewModel;
            // Context details, when present, overwrite any restored state, and their presence
            // marks an existing card that can be deleted.
            if (viewModelContext != null && viewModelContext.CreditCard.Count > 0)
            {
                _vm.Details.Clear();
                foreach (var item in viewModelContext.CreditCard)
                {
                    _vm.Details.Add(new DetailsItemViewModel(item.Key, item.Value));
                }

                _allowDelete = true;
            }

            // Validation runs after the details are settled so IsValid and the save button reflect
            // them.
            _vm.Validate();
            AddDeleteButton();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Skipped on Back, which pops this page; the other modes can return here and need the
            // saved state.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                State["DetailsViewModelState"] = _vm.State;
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

            // Throws when there is no page to return to, since the result reaches the caller only
            // by going back.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to save credit card. Nothing to go back to.");
        }

        private void ApplicationBarDeleteIconButton_Click(object sender, EventArgs e)
        {
            UpdateBindingForFocusedTextBox();

            // An emptied Details list is what travels back through the context on delete.
            _vm.Details.Clear();
            App.SetViewModelContext(_vm);

            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to save credit card. Nothing to go back to.");
        }

        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new aFx.ApplicationException("Unable to cancel credit card. Nothing to go back to.");
        }

        /// <summary>
        /// Walks four levels of containers under DetailsItemsControl down to the text boxes and
        /// collects them in visual order for Enter navigation. The flag drops once any text box is
        /// found, but the current pass still finishes, so every box present then is collected and
        /// later layout passes return at once.
        /// </summary>
        private void DetailsItemsControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (!_setupTextBoxes)
                return;

            _textBoxes.Clear();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(DetailsItemsControl); i++)
            {
                DependencyObject ctrl = VisualTreeHelper.GetChild(DetailsItemsControl, i);

                if (VisualTreeHelper.GetChildrenCount(ctrl) > 0)
                {
                    for (int j = 0; j < VisualTreeHelper.GetChildrenCount(ctrl); j++)
                    {
                        DependencyObject grid = VisualTreeHelper.GetChild(ctrl, j);

                        if (VisualTreeHelper.GetChildrenCount(grid) > 0)
                        {
                            for (int k = 0; k < VisualTreeHelper.GetChildrenCount(grid); k++)
                            {
                                DependencyObject dock = VisualTreeHelper.GetChild(grid, k);

                                if (VisualTreeHelper.GetChildrenCount(dock) > 0)
                                {
                                    for (int m = 0; m < VisualTreeHelper.GetChildrenCount(dock); m++)
                                    {
                                        DependencyObject border = VisualTreeHelper.GetChild(dock, m);

                                        if (VisualTreeHelper.GetChildrenCount(border) > 0)
                                        {
                                            for (int n = 0; n < VisualTreeHelper.GetChildrenCount(border); n++)
                                            {
                                                TextBox textBox = VisualTreeHelper.GetChild(border, n) as TextBox;
                                                if (textBox != null)
                                                {
                                                    _textBoxes.Add(textBox);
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

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                e.Handled = true;

                if (_textBoxes.Count > 0)
                {
                    // IndexOf gives -1 for a box not in the list, which moves focus to the first
                    // box; Enter in the last box keeps focus where it is. With three boxes, Enter
                    // in box 0 focuses box 1.
                    int nextControlIndex = _textBoxes.IndexOf(sender as TextBox);
                    if (nextControlIndex + 1 < _textBoxes.Count)
                    {
                        TextBox nextTextBox = _textBoxes[nextControlIndex + 1];

                        nextTextBox.Focus();
                        // Puts the caret at the end of the existing text.
                        if (nextTextBox.Text.Length > 0)
                            nextTextBox.Select(nextTextBox.Text.Length, 0);
                    }
                }
            }

            // Every key, not just Enter, pushes the text into the view model and revalidates, so
            // the save button follows each keystroke.
            System.Windows.Controls.Control textBox = sender as System.Windows.Controls.Control;
            var expr = textBox.GetBindingExpression(TextBox.TextProperty);
            expr.UpdateSource();
            _vm.Validate();
        }
    }
}
