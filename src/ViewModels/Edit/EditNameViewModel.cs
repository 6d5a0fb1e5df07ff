/*
 * Edits an account name and tracks whether it is non-empty. The whole state can be saved as an
 * encrypted string through State and restored from one. While the service is locked, restoring
 * waits until OnLoadingComplete, and a saved string is applied once and then dropped.
 */
namespace PassMate.ViewModels.Edit
{
    using PassMate.ViewModels.States;

    public class EditNameViewModel : BaseViewModel
    {
        private string _name;
        private string _savedState;

        public EditNameViewModel(PassMate.Services.IAccountService service)
            : base(service)
        {
            _name = string.Empty;
            _savedState = string.Empty;
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                this.NotifyPropertyChanged("Name");
                // Every assignment revalidates, so IsValid follows the name: for example, "" gives
                // false and "Mail" gives true.
                this.Validate();
            }
        }

        public bool IsValid { get; set; }

        public string State
        {
            get
            {
                EditNameViewModelState savedState = new EditNameViewModelState()
                {
                    IsValid = this.IsValid,
                    Name = this.Name,
                };

                // Snapshots Name and IsValid and returns them encrypted by the service.
                return this.Service.Encrypt(savedState);
            }

            set
            {
                // Stored first so that, while the service is locked, RestoreSavedState can apply
                // it later from OnLoadingComplete.
                _savedState = value;

                if (this.Service.IsLocked)
                {
                    return;
                }

                this.RestoreSavedState();                
            }
        }

        public void Validate()
        {
            if (_name.Length > 0)
            {
                this.IsValid = true;
            }
            else
            {
                this.IsValid = false;
            }
            
            this.NotifyPropertyChanged("IsValid");
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            this.RestoreSavedState();
        }

        private void RestoreSavedState()
        {
            if (string.IsNullOrEmpty(_savedState))
            {
                return;
            }

            EditNameViewModelState savedState = this.Service.Decrypt<EditNameViewModelState>(_savedState);
            if (null != savedState)
            {
                this.IsValid = savedState.IsValid;
                this.Name = savedState.Name;
            }

            // Cleared so a later OnLoadingComplete does not restore the state again. The final
            // Validate recomputes IsValid from the restored name, overriding the saved flag.
            _savedState = string.Empty;

            this.Validate();
        }
    }
}
