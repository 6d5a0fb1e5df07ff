/*
 * Edits the bank detail fields of an account as a list of key/value rows, seeded from the bank
 * detail template in the constructor. The State property turns the rows and validity into an
 * encrypted string and back, so the page can keep edits across navigation. A state set while the
 * service is locked is held until loading completes, then restored once. Validate recomputes
 * IsValid after construction and after each restore.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PassMate.Models;
using PassMate.Services;

namespace PassMate.ViewModels.Edit
{
    public class EditBankingViewModel : BaseViewModel
    {
        private ObservableCollection<DetailsItemViewModel> _details = null;
        /// <summary>
        /// Encrypted state waiting to be applied; empty means nothing is pending.
        /// </summary>
        private string _savedState = string.Empty;

        public EditBankingViewModel(IAccountService service)
            : base(service)
        {
            _details = new ObservableCollection<DetailsItemViewModel>();
            IEnumerable<AccountDetail> details = PassMate.Models.Account.GetDetailsForType(DetailType.Bank);
            foreach (AccountDetail detail in details)
            {
                _details.Add(new DetailsItemViewModel(detail.Key, detail.Value));
            }
            Validate();
        }

        public ObservableCollection<DetailsItemViewModel> Details
        {
            get
            {
                return _details;
            }
        }

        public bool IsValid
        {
            get;
            set;
        }

        public string State
        {
            get
            {
                PassMate.ViewModels.States.DetailsViewModelState state = new ViewModels.States.DetailsViewModelState();
                state.IsValid = IsValid;
                if (Details.Count > 0)
                {
                    foreach (DetailsItemViewModel vm in Details)
                    {
                        state.Details.Add(new AccountDetail(vm.Key, vm.Value));
                    }
                }
                return Service.Encrypt<PassMate.ViewModels.States.DetailsViewModelState>(state);
            }
            set
            {
                _savedState = value;

                // While locked the held state is not decrypted; OnLoadingComplete tries again.
                if (Service.IsLocked)
                {
                    return;
                }

                RestoreSavedState();
            }
        }

        public void Validate()
        {
            bool valid = false;
            foreach (DetailsItemViewModel vm in Details)
            {
                // Valid when at least one row has a non-empty value: rows with values "" and "12"
                // stop at the second row with true.
                valid = (vm.Value.Length > 0);
                if (valid)
                {
                    break;
                }
            }

            this.IsValid = valid;
            NotifyPropertyChanged("IsValid");
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            RestoreSavedState();
        }

        private void RestoreSavedState()
        {
            if (string.IsNullOrEmpty(_savedState))
            {
                return;
            }

            PassMate.ViewModels.States.DetailsViewModelState viewModelState = Service.Decrypt<PassMate.ViewModels.States.DetailsViewModelState>(_savedState);
            if (viewModelState != null)
            {
                this.IsValid = viewModelState.IsValid;
                this.Details.Clear();
                foreach (AccountDetail ad in viewModelState.Details)
                {
                    this.Details.Add(new DetailsItemViewModel(ad.Key, ad.Value));
                }
            }

            // Cleared even when decryption returned null, so a saved state is applied at most
            // once.
            _savedState = string.Empty;
            // Recomputes IsValid from the restored rows, replacing the value read from the state.
            Validate();
        }
    }
}
