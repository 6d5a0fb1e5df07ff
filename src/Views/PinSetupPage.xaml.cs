/*
 * Page for choosing a PIN. Two hidden text boxes take the real input, while the visible fields
 * show the placeholders "pin" and "confirm pin" held in the view model. Tapping a visible field
 * clears and focuses its hidden box. Each key-up copies the hidden text into the view model, and
 * losing focus validates and restores the placeholder if the box is empty. A successful Lock
 * navigates to the main page with RemoveBackStack=1 and FirstTimeIn=1, asking it to drop this page
 * from the back stack.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PassMate.ViewModels;

namespace PassMate.Views
{
    public partial class PinSetupPage : PhoneApplicationPage
    {
        private PinLockViewModel _vm;

        // Constructor
        public PinSetupPage()
        {
            InitializeComponent();
            _vm = new PinLockViewModel(App.AccountService);
            this.DataContext = _vm;

            this.Loaded += new RoutedEventHandler(PinSetupPage_Loaded);
        }

        private void PinSetupPage_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.Pin = "pin";
            _vm.ConfirmPin = "confirm pin";
        }

        /// <summary>
        /// Removes the back entry before this page on every arrival, so Back from setup does not
        /// return to the previous page.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.NavigationService.RemoveBackEntry();
        }

        /// <summary>
        /// Clearing the hidden box first means each tap starts the PIN over.
        /// </summary>
        private void PinTextBox_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HiddenPin.Text = string.Empty;
            HiddenPin.Focus();
        }

        private void ConfirmPinTextBox_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HiddenConfirmPin.Text = string.Empty;
            HiddenConfirmPin.Focus();
        }
    
        /// <summary>
        /// A false result from Lock keeps the user on this page with a message so they can pick
        /// another PIN.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.Lock())
            {
                this.NavigationService.Navigate(new Uri("/MainPage.xaml?RemoveBackStack=1&FirstTimeIn=1", UriKind.Relative));
            }
            else
            {
                MessageBox.Show("There was a problem with your pin. Why not try again with a different pin.", "Sorry", MessageBoxButton.OKCancel);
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

        /// <summary>
        /// Validation runs before the placeholder is restored, so it sees the hidden value and not
        /// the "pin" text.
        /// </summary>
        private void HiddenPin_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.Validate();
            if (HiddenPin.Text.Length == 0)
            {
                _vm.Pin = "pin";
            }
        }

        private void HiddenConfirmPin_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.Validate();
            if (HiddenConfirmPin.Text.Length == 0)
            {
                _vm.ConfirmPin = "confirm pin";
            }
        }
    }
}
