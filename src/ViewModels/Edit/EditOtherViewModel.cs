/*
 * Edits one key and value item with an integer Id, and carries its edit state across page restores
 * as an encrypted string. The State getter packs Id, IsValid, Key and Value into an
 * EditOtherViewModelState and encrypts it through the service. The setter keeps the string and
 * restores it at once unless the service is locked; in that case OnLoadingComplete restores it
 * later. Every restore ends with Validate, which recomputes IsValid from the key.
 */
using Microsoft.Phone.Shell;

using PassMate.Services;
using PassMate.ViewModels.States;
using PassMate.Models;


namespace PassMate.ViewModels.Edit
{
    public class EditOtherViewModel : BaseViewModel
    {
        private int _id = 0;
        private string _key;
        private string _value;
        private string _savedState;

        /// <summary>
        /// EditOtherViewModel Constructor
        /// </summary>
        public EditOtherViewModel(IAccountService service)
            : base (service)
        {
            _id = 0;
            _key = string.Empty;
            _value = string.Empty;
            Delete = false;
            _savedState = string.Empty;
        }

        /// <summary>
        /// Details
        /// </summary>
        public OtherDetailsItemViewModel Details
        {
            get
            {
                // A new object is built on each read from the current Id, Key and Value.
                return new OtherDetailsItemViewModel(this.Id, this.Key, this.Value);
            }
        }

        /// <summary>
        /// Id Property
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Key Property
        /// </summary>
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Value Property
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Delete Item Property
        /// </summary>
        public bool Delete
        {
            get;
            set;
        }

        /// <summary>
        /// IsValid Property
        /// </summary>
        public bool IsValid
        {
            // Set by Validate and by a restore; this setter raises no change notice, so Validate
            // sends "IsValid" itself.
            get;
            set;
        }

        /// <summary>
        /// Serialized State Property
        /// </summary>
        public string State
        {
            get 
            {
                // Serialize the view state of this model
                EditOtherViewModelState state = new EditOtherViewModelState()
                {
                    Id = this.Id,
                    IsValid = this.IsValid,
                    Key = this.Key,
                    Value = this.Value
                };


                return Service.Encrypt<EditOtherViewModelState>(state);
            }
            set
            {
                _savedState = value;

                // While the service reports locked, decryption is put off: the string waits in
                // _savedState until OnLoadingComplete calls RestoreSavedState.
                if (Service.IsLocked)
                {
                    // Restore after the app is unlocked
                    return;
                }

                // Restore the saved state of this view model
                RestoreSavedState();
            }
        }

        /// <summary>
        /// Validates the User Interface
        /// </summary>
        public void Validate()
        {
            // Only the key is required. Key "a" with an empty Value is valid; an empty Key is
            // invalid whatever Value holds.
            IsValid = (Details.Key.Length > 0);

            // Notify the view
            NotifyPropertyChanged("IsValid");
        }
        
        /// <summary>
        /// OnLoadingComplete
        /// </summary>      
        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            // Emulate serialized state
            RestoreSavedState();
        }
        
        private void RestoreSavedState()
        {
            // Null or empty means nothing to restore, so a second call after a completed restore
            // does nothing.
            if (string.IsNullOrEmpty(_savedState))
            {
                return;
            }

            EditOtherViewModelState state = Service.Decrypt<EditOtherViewModelState>(_savedState);
            // If decryption yields null, the current fields are kept, but the saved string is
            // still discarded and validation still runs.
            if (null != state)
            {
                this.Id = state.Id;
                // The restored IsValid is only provisional; Validate below recomputes it from the
                // restored Key.
                this.IsValid = state.IsValid;
                this.Key = state.Key;
                this.Value = state.Value;
            }
            // Clearing the string keeps a state already applied by the setter from being applied
            // again when OnLoadingComplete runs.
            _savedState = string.Empty;

            // Validate the model
            Validate();
        }
    }
}
