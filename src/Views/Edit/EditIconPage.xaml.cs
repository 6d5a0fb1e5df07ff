/*
 * Lets the user choose an account icon or delete it, then returns to the previous page. A choice
 * or deletion is reported by putting the view model in App's shared context before going back,
 * where AddPage reads Icon and Delete. Cancelling goes back without touching the context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using aFx;
using PassMate.ViewModels.Edit;
using System.Windows.Media.Imaging;
using PassMate.Models;
using Microsoft.Phone.Controls;

namespace PassMate.Views.Edit
{
    public partial class EditIconPage : BasePhoneApplicationPage
    {
        private EditIconViewModel _vm;
        
        public EditIconPage()
        {
            InitializeComponent();
            _vm = new EditIconViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);
        }

        private void ApplicationBarCancelIconButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new ApplicationException("Unable to cancel icon. Nothing to go back to.");
        }

        private void ApplicationBarDeleteIconButton_Click(object sender, EventArgs e)
        {
            // Application bar buttons do not take focus, so a focused TextBox's binding is pushed
            // to the view model by hand before the view model is published.
            var focusedControl = FocusManager.GetFocusedElement();
            if (focusedControl is TextBox)
            {
                var focusedTextBox = focusedControl as TextBox;
                var bindingExpression = focusedTextBox.GetBindingExpression(TextBox.TextProperty);
                bindingExpression.UpdateSource();
            }

            _vm.Delete = true;
            App.SetViewModelContext(_vm);
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
            else
                throw new ApplicationException("Unable to delete icon. Nothing to go back to.");
        }

        private void GestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            var image = sender as Image;
            if (image != null)
            {
                var imageSource = image.Source as BitmapImage;
                if (imageSource != null)
                {
                    bool found = false;
                    // i starts at -1 and is incremented before each test, so it ends as the
                    // zero-based position of the match; tapping the third icon gives 2.
                    int i = -1;
                    foreach (var item in _vm.Icons)
                    {
                        i++;
                        // Containment rather than equality lets the tapped image's URI carry extra
                        // text around the item's URI; the first match wins.
                        if (imageSource.UriSource.ToString().Contains(item.UriSource.ToString()))
                        {
                            found = true;
                            break;
                        }
                    }
                    // A tap that matches no icon does nothing, and the page stays open.
                    if (found)
                    {
                        _vm.Icon = i;
                        App.SetViewModelContext(_vm);
                        if (NavigationService.CanGoBack) 
                            NavigationService.GoBack();
                        else
                            throw new ApplicationException("Unable to save icon. Nothing to go back to.");
                    }
                }
            }
        }
    }
}
