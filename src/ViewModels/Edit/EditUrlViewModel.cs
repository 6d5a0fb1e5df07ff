namespace PassMate.ViewModels.Edit
{
    using PassMate.Services;
    using PassMate.ViewModels.States;
    
    /// <summary>
    /// Edit url view model class.
    /// </summary>
    public class EditUrlViewModel : BaseViewModel
    {
        /// <summary>
        /// Url.
        /// </summary>
        private string _url;

        /// <summary>
        /// Saved state.
        /// </summary>
        private string _savedState;

        /// <summary>
        /// Initializes a new instance of the EditUrlViewModel class.
        /// </summary>
        /// <param name="service">Service.</param>
        public EditUrlViewModel(IAccountService service)
            : base(service)
        {
            // Starting empty means Validate reports invalid until a URL is entered.
            _url = string.Empty;
            _savedState = string.Empty;
        }

        #region Properties
        /// <summary>
        /// Gets or sets url.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
                NotifyPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is valid.
        /// </summary>
        public bool IsValid
        {
            // Setting this raises no change notification; Validate raises it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State
        {
            get
            {
                EditUrlViewModelState state = new EditUrlViewModelState()
                {
                    IsValid = IsValid,
                    Url = Url
                };

                // Return encrypted version.
                return Service.Encrypt<EditUrlViewModelState>(state);
            }
            set
            {
                // The encrypted blob is always kept first. While locked, decryption waits until
                // OnLoadingComplete calls RestoreSavedState.
                _savedState = value;

                if (Service.IsLocked)
                {
                    return;
                }

                RestoreSavedState();
            }
        }
        #endregion

        /// <summary>
        /// Validation method.
        /// </summary>
        public void Validate()
        {
            if (_url.Length > 0)
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
         
            // Notify that item is updated.
            NotifyPropertyChanged("IsValid");
        }

        /// <summary>
        /// On loading complete.
        /// </summary>
        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            // Restores state.
            RestoreSavedState();
        }

        /// <summary>
        /// Restores the state from a saved state.
        /// </summary>
        private void RestoreSavedState()
        {
            // Break if empty.
            if (string.IsNullOrEmpty(_savedState))
            {
                // No saved state, or it was already consumed: leave the current values as they
                // are.
                return;
            }

            // Decrypt.
            EditUrlViewModelState state = Service.Decrypt<EditUrlViewModelState>(_savedState);

            // If not null.
            if (state != null)
            {
                // Restore variables.
                IsValid = state.IsValid;
                // Unlike IsValid, this setter notifies bindings straight away.
                Url = state.Url;
            }

            // Clear state afterwards.
            _savedState = string.Empty;

            // Validate
            Validate();
        }
    }
}
