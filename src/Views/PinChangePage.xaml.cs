/*
 * Code-behind for changing the PIN, which feeds a PinLockViewModel from two hidden text boxes. The
 * visible fields show placeholder text. Tapping one clears and focuses its hidden box, each key
 * release copies the hidden text into the view model, and losing focus validates and restores the
 * placeholder when the box is empty. The result of ChangeLock decides whether the page closes.
 */
using System;
using System.Windows;
using aFx;
using Microsoft.Phone.Controls;
using System.Windows.Input;
using PassMate.ViewModels;


namespace PassMate.Views
{
    public partial class PinChangePage : BasePhoneApplicationPage
    {
        private PinLockViewModel _vm;

        public PinChangePage()
        {
            InitializeComponent();
            _vm = new PinLockViewModel(App.AccountService);
            DataContext = _vm;
            RegisterViewModel(_vm);

            Loaded += PinChangePage_Loaded;
        }

        private void PinChangePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Pin and ConfirmPin serve as display text here, so the placeholders are set after
            // load and reset on LostFocus.
            _vm.Pin = "pin";
            _vm.ConfirmPin = "confirm pin";
        }

        private void PinTextBox_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Clearing first means each new tap restarts entry rather than appending to the
            // earlier digits.
            HiddenPin.Text = String.Empty;
            HiddenPin.Focus();
        }

        private void ConfirmPinTextBox_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HiddenConfirmPin.Text = String.Empty;
            HiddenConfirmPin.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // On failure the page stays open; the message box result is not read, so OK and Cancel
            // behave the same.
            if (_vm.ChangeLock())
            {
                if (NavigationService.CanGoBack)
                    NavigationService.GoBack();
                else
                    throw new ApplicationException("Pin changed, unable to go back to main.");
            }
            else
            {
                MessageBox.Show("There was a problem with changing the lock. Why not try again with a different lock.", "Sorry", MessageBoxButton.OKCancel);
            }
        }

        private void HiddenPin_KeyUp(object sender, KeyEventArgs e)
        {
            _vm.HiddenPin = HiddenPin.Text;
        }

        private void HiddenConfirmPin_KeyUp(object sender, KeyEventArgs e)
        {
            _vm.HiddenConfirmPin = HiddenConfirmPin.Text;
        }

        private void HiddenPin_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.Validate();
            if (HiddenPin.Text.Length == 0)
                _vm.Pin = "pin";
        }

        private void HiddenConfirmPin_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.Validate();
            if (HiddenConfirmPin.Text.Length == 0)
                _vm.ConfirmPin = "confirm pin";
        }

       

    }
}
