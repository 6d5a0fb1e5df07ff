/*
 * Backs a PIN entry screen with a PIN field and a confirmation field. The typed text lives in
 * HiddenPin and HiddenConfirmPin; setting either also fills Pin or ConfirmPin with the same number
 * of password mask characters for display. IsValid checks length and match and sets
 * ValidationError as it goes, while Validate only raises a change notice so bound views re-read
 * it. Lock and ChangeLock both pass the typed PIN to the service.
 */
using System.Linq;
using System.Text;
using System.Windows.Controls;
using PassMate.Models;
using PassMate.Services;

namespace PassMate.ViewModels
{
    public class PinLockViewModel : BaseViewModel
    {
        private string _pin;
        private string _confirmPin;
        private string _hiddenPin;
        private string _hiddenConfirmPin;
        private char _passwordChar;
        private string _validationError;

        public PinLockViewModel(IAccountService service)
            : base(service)
        {
            _pin = string.Empty;
            _confirmPin = string.Empty;
            _hiddenPin = string.Empty;
            _hiddenConfirmPin = string.Empty;
            _validationError = string.Empty;
            PasswordBox pb = new PasswordBox();
            // Takes the mask character from a default PasswordBox, so the masked text uses the
            // same character a PasswordBox shows.
            _passwordChar = pb.PasswordChar;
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

        public string ConfirmPin
        {
            get
            {
                return _confirmPin;
            }
            set
            {
                _confirmPin = value;
                NotifyPropertyChanged("ConfirmPin");
            }
        }

        public string HiddenPin
        {
            get { return _hiddenPin; }
            set
            {
                _hiddenPin = value;
                StringBuilder sbPin = new StringBuilder();
                // For example "1234" becomes four mask characters.
                sbPin.Append(this._passwordChar, _hiddenPin.Length);
                Pin = sbPin.ToString();
                NotifyPropertyChanged("HiddenPin");
            }
        }

        public string HiddenConfirmPin
        {
            get { return _hiddenConfirmPin; }
            set
            {
                _hiddenConfirmPin = value;
                StringBuilder sbConfirmPin = new StringBuilder();
                sbConfirmPin.Append(this._passwordChar, _hiddenConfirmPin.Length);
                ConfirmPin = sbConfirmPin.ToString();
                NotifyPropertyChanged("HiddenConfirmPin");
            }
        }

        public bool IsValid
        {
            get
            {
                // Valid when the PIN has at least four characters and the confirmation is equal:
                // "1234" with "1234" passes and clears the error.
                if (this.HiddenPin.Length >= 4 && this.HiddenConfirmPin.Length > 0 && string.Compare(this.HiddenPin, this.HiddenConfirmPin) == 0)
                {
                    this.ValidationError = string.Empty;
                    return true;
                }

                // Any field holding one to three characters gives the length error, e.g. "12" with
                // an empty confirmation.
                if ((this.HiddenPin.Length > 0 && this.HiddenPin.Length < 4) || (this.HiddenConfirmPin.Length > 0 && this.HiddenConfirmPin.Length < 4))
                {
                    this.ValidationError = "pin not long enough";
                }
                else if (this.HiddenPin.Length > 0 && this.HiddenConfirmPin.Length > 0)
                {
                    // Both filled and at least four long but different, e.g. "12345" with "1234".
                    this.ValidationError = "pins do not match";
                }
                else if (this.HiddenPin.Length == 0 || this.HiddenConfirmPin.Length == 0)
                {
                    // One field still empty, e.g. "1234" with no confirmation: no message, but
                    // still invalid.
                    this.ValidationError = string.Empty;
                }

                NotifyPropertyChanged("ValidationError");
                return false;
            }
        }

        public string ValidationError
        {
            get
            {
                return _validationError;
            }
            set
            {
                _validationError = value;
                NotifyPropertyChanged("ValidationError");
            }
        }

        public void Validate()
        {
            // Raising the notice makes bindings read IsValid, which is where the error message
            // gets updated.
            NotifyPropertyChanged("IsValid");
        }

        public bool Lock()
        {
            return this.Service.ChangeLock(this.HiddenPin);
        }

        public bool ChangeLock()
        {
            return this.Service.ChangeLock(this.HiddenPin);
        }
    }
}
