/*
 * Holds the PIN typed on the unlock screen and passes it to the account service. HiddenPin keeps
 * the real digits, while Pin is a mask of the same length for display. The service's IsLocked
 * change is re-raised here so bindings on IsLocked update, and Cleanup removes that subscription.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Text;
using System.Linq;
using PassMate.Services;

namespace PassMate.ViewModels
{
    public class PinUnlockViewModel : INotifyPropertyChanged
    {
        IAccountService _service;
        private string _pin;
        private string _hiddenPin;
        private char _passwordChar;

        public PinUnlockViewModel(IAccountService service)
        {
            _service = service;
            _pin = String.Empty;
            _hiddenPin = String.Empty;
            // The mask character is read from a throwaway PasswordBox so it matches the platform's
            // password boxes.
            PasswordBox fakePasswordBox = new PasswordBox();
            _passwordChar = fakePasswordBox.PasswordChar;
            _service.PropertyChanged += (_service_PropertyChanged);
        }

        public void Cleanup()
        {
            _service.PropertyChanged -= (_service_PropertyChanged);
        }
        public string Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                _pin = value;
                NotifyPropertyChanged("Pin");
            }
        }

        public string HiddenPin
        {
            get
            {
                return _hiddenPin;
            }
            set
            {
                _hiddenPin = value;
                // Example: setting HiddenPin to "1234" sets Pin to four mask characters, raising
                // Pin before HiddenPin.
                StringBuilder sb = new StringBuilder();
                sb.Append(_passwordChar, _hiddenPin.Length);
                Pin = sb.ToString();
                NotifyPropertyChanged("HiddenPin");
            }
        }

        public bool IsLocked
        {
            get { return _service.IsLocked; }
        }

        /// <summary>
        /// Checks the PIN without clearing it, unlike Unlock, which always wipes both fields
        /// whether or not unlocking succeeded.
        /// </summary>
        public bool TryUnlock()
        {
            return _service.TryUnlock(HiddenPin);
        }

        public bool Unlock()
        {
            bool unlocked = _service.Unlock(HiddenPin);
            Pin = String.Empty;
            HiddenPin = String.Empty;
            return unlocked;
        }

        private void _service_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLocked is forwarded; other service property changes are ignored.
            if (String.Compare("IsLocked", e.PropertyName) == 0)
            {
                NotifyPropertyChanged("IsLocked");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
             PropertyChangedEventHandler handler = PropertyChanged;
             if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
