/*
 * Edits the list of password detail rows, starting from the default password fields of Account and
 * tracking whether the list can be saved. State encrypts IsValid and every row's Key and Value
 * into a DetailsViewModelState through the service. Setting State keeps the string and restores it
 * at once unless the service is locked; otherwise OnLoadingComplete restores it. A restore
 * replaces all rows and then revalidates.
 */
using System.Collections.ObjectModel;

using Microsoft.Phone.Shell;

using PassMate.ViewModels.States;
using PassMate.Services;
using PassMate.Models;

namespace PassMate.ViewModels.Edit
{
    public class EditPasswordViewModel : BaseViewModel
    {
        private ObservableCollection<DetailsItemViewModel> _details = null;
        private string _savedState;

        /// <summary>
        /// EditPasswordViewModel Contructor
        /// </summary>
        public EditPasswordViewModel(IAccountService service)
            : base (service)
        {
            // Created before the defaults are added, so the Details property never returns null.
            _details = new ObservableCollection<DetailsItemViewModel>();
            _savedState = string.Empty;

            // Create default Password detail types
            var details = PassMate.Models.Account.GetDetailsForType(DetailType.Password);
            // Each default pair becomes one row. The constructor then validates, so IsValid starts
            // out reflecting whether any default value is already filled in.
            foreach (var d in details)
            {
                _details.Add(new DetailsItemViewModel(d.Key, d.Value));
            }

            // Validate the model
            Validate();
        }

        /// <summary>
        /// Details
        /// </summary>
        public ObservableCollection<DetailsItemViewModel> Details
        {
            get
            {
                return _details;
            }
        }

        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid
        {
            get;
            set;
        }

        /// <summary>
        /// State
        /// </summary>
        public string State
        {
            get 
            {
                // Serialize the view state of this model
                DetailsViewModelState state = new DetailsViewModelState()
                {
                    IsValid = this.IsValid,
                };

                if (Details.Count > 0)
                {
                    foreach (var d in this.Details)
                    {
                        // Rows are copied into AccountDetail pairs, so the state holds plain keys
                        // and values rather than the view's row objects.
                        state.Details.Add(new AccountDetail(d.Key, d.Value));
                    }
                }

                return Service.Encrypt<DetailsViewModelState>(state);
            }
            set
            {
                _savedState = value;

                // While locked, the string waits in _savedState; OnLoadingComplete later calls
                // RestoreSavedState to decrypt and apply it.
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
            bool isValid = false;

            foreach (var d in Details)
            {
                // The loop stops at the first row with a non-empty Value, so the list is valid if
                // any one row has text. For example, values "", "abc", "" give true; all-empty
                // values give false; and no rows leaves the initial false.
                isValid = d.Value.Length > 0;

                if (true == isValid)
                {
                    break;
                }
            }

            this.IsValid = isValid;
            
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
            if (string.IsNullOrEmpty(_savedState))
            {
                return;
            }

            DetailsViewModelState state = Service.Decrypt<DetailsViewModelState>(_savedState);

            if (null != state)
            {
                this.IsValid = state.IsValid;

                // Rows are replaced, not merged: the defaults built in the constructor are
                // dropped, and the saved rows take their place in saved order.
                this.Details.Clear();
                foreach (var d in state.Details)
                {
                    this.Details.Add(new DetailsItemViewModel(d.Key, d.Value));
                }
            }

            // Cleared so that OnLoadingComplete does not restore the same state a second time
            // after the setter already did.
            _savedState = string.Empty;

            // Validate the model
            Validate();
        }
    }
}
