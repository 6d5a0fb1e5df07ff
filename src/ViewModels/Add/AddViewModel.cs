namespace PassMate.ViewModels.Add
{
    using PassMate.Models;
    using PassMate.Services;
    using PassMate.ViewModels.States;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Windows.Media.Imaging;
    
    /// <summary>
    /// Add view model class.
    /// </summary>
    public class AddViewModel : BaseViewModel, IDetailsViewModel
    {
        /// <summary>
        /// Name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Password.
        /// </summary>
        private ObservableCollection<DetailsItemViewModel> _password;

        /// <summary>
        /// Url.
        /// </summary>
        private string _url;

        /// <summary>
        /// Note.
        /// </summary>
        private string _note;

        /// <summary>
        /// Credit card.
        /// </summary>
        private ObservableCollection<DetailsItemViewModel> _creditCard;

        /// <summary>
        /// Banking.
        /// </summary>
        private ObservableCollection<DetailsItemViewModel> _banking;

        /// <summary>
        /// Other items.
        /// </summary>
        private ObservableCollection<OtherDetailsItemViewModel> _otherItems;

        /// <summary>
        /// Icon id.
        /// </summary>
        private int _iconId;

        /// <summary>
        /// List of icons.
        /// </summary>
        private IEnumerable<BitmapImage> _icons;

        /// <summary>
        /// Saved state.
        /// </summary>
        private string _savedState;

        /// <summary>
        /// Initializes a new instance of the AddViewModel class.
        /// </summary>
        /// <param name="service">Service.</param>
        public AddViewModel(IAccountService service)
            : base(service)
        {
            // -1 means no icon. Icon and HasIcon also treat any index past the end of the icon
            // list as no icon.
            _iconId = -1;

            _name = string.Empty;
            _password = new ObservableCollection<DetailsItemViewModel>();
            _url = string.Empty;
            _note = string.Empty;
            _creditCard = new ObservableCollection<DetailsItemViewModel>();
            _banking = new ObservableCollection<DetailsItemViewModel>();
            _otherItems = new ObservableCollection<OtherDetailsItemViewModel>();
            _icons = App.SmallIcons;
            _savedState = string.Empty;

            // Subscribe to collections.
            _password.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_password_CollectionChanged);
            _creditCard.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_creditCard_CollectionChanged);
            // OtherItems gets no handler because no derived property reads it.
            _banking.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_banking_CollectionChanged);
        }
        
        #region Properties

        /// <summary>
        /// Gets or sets the icon id.
        /// </summary>
        public int IconId
        {
            get
            {
                return _iconId;
            }
            set
            {
                _iconId = value;
                // Icon and HasIcon are both derived from the id, so both are refreshed here.
                NotifyPropertyChanged("Icon");
                NotifyPropertyChanged("HasIcon");
            }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public BitmapImage Icon
        {
            get
            {
                // Null object check.
                if (_iconId == -1 || _iconId >= _icons.Count())
                {
                    // An empty image is returned instead of null, so bindings always get an
                    // object.
                    return new BitmapImage();
                }

                return _icons.ElementAt(IconId);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether has an icon.
        /// </summary>
        public bool HasIcon
        {
            get
            {
                // Null object check.
                if (_iconId == -1 || _iconId >= _icons.Count())
                {
                    return false;
                }
    
                return true;
            }
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");

                // Validation runs on every name change, so IsValid and HasName always follow Name.
                Validate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether item has name.
        /// </summary>
        public bool HasName
        {
            get
            {
                // Name must not be null. This check and Validate read its Length and would throw.
                if (_name.Length > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets password.
        /// </summary>
        public ObservableCollection<DetailsItemViewModel> Password
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether item has decrypted details.
        /// </summary>
        public bool HasPassword
        {
            get
            {
                return _password.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets passworddetails.
        /// </summary>
        public string PasswordDetails
        {
            get
            {
                return DetailsToString(_password, DetailType.Password);
            }
        }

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
                NotifyPropertyChanged("HasUrl");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether has an url.
        /// </summary>
        public bool HasUrl
        {
            get
            {
                return Url.Length > 0;
            }
        }

        /// <summary>
        /// Gets or sets note.
        /// </summary>
        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
                NotifyPropertyChanged("Note");
                NotifyPropertyChanged("HasNote");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether item has a note.
        /// </summary>
        public bool HasNote
        {
            get
            {
                return Note.Length > 0;
            }
        }

        /// <summary>
        /// Gets credit card.
        /// </summary>
        public ObservableCollection<DetailsItemViewModel> CreditCard
        {
            get
            {
                return _creditCard;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether item has decrypted credit card details.
        /// </summary>
        public bool HasCreditCard
        {
            get
            {
                return _creditCard.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets creditcard details.
        /// </summary>
        public string CreditCardDetails
        {
            get
            {
                return DetailsToString(_creditCard, DetailType.CreditCard);
            }
        }

        /// <summary>
        /// Gets banking.
        /// </summary>
        public ObservableCollection<DetailsItemViewModel> Banking
        {
            get
            {
                return _banking;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether item has decrypted banking details.
        /// </summary>
        public bool HasBanking
        {
            get
            {
                return _banking.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets bankingdetails.
        /// </summary>
        public string BankingDetails
        {
            get
            {
                return DetailsToString(_banking, DetailType.Bank);
            }
        }

        /// <summary>
        /// Gets other details.
        /// </summary>
        public ObservableCollection<OtherDetailsItemViewModel> OtherItems
        {
            get
            {
                return _otherItems;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is valid.
        /// </summary>
        public bool IsValid
        {
            // This raises no change notification itself. Validate raises "IsValid" explicitly
            // after setting it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State
        {
            // Snapshots every field and detail list and returns it encrypted by the service. The
            // service throws if no PIN has ever been set.
            get
            {
                AddViewModelState state = new AddViewModelState()
                {
                    Name = Name,
                    Url = Url,
                    Note = Note,
                    IconId = IconId,
                    IsValid = IsValid
                };

                // Check if handled.
                if (HasPassword)
                {
                    foreach (var item in _password)
                    {
                        state.PasswordDetails.Add(new AccountDetail(item.Key, item.Value));
                    }
                }

                if (HasCreditCard)
                {
                    foreach (var item in _creditCard)
                    {
                        state.CreditCardDetails.Add(new AccountDetail(item.Key, item.Value));
                    }
                }

                if (HasBanking)
                {
                    foreach (var item in _banking)
                    {
                        state.BankingDetails.Add(new AccountDetail(item.Key, item.Value));
                    }
                }

                if (_otherItems.Count > 0)
                {
                    foreach (var item in _otherItems)
                    {
                        state.OtherDetails.Add(new AccountDetail(item.Key, item.Value));
                    }
                }

                // Return encrypted version
                return Service.Encrypt<AddViewModelState>(state);
            }
            set
            {
                _savedState = value;

                // The encrypted state can only be decrypted once the service is unlocked. While it
                // is locked, the value is kept and restored in OnLoadingComplete.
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
            if (_name.Length > 0)
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }

            // Notify that item is updated.
            NotifyPropertyChanged("IsValid");

            // Notify name error stuff update.
            NotifyPropertyChanged("HasName");
        }

        /// <summary>
        /// Method to update other item.
        /// </summary>
        /// <param name="details">Other details.</param>
        /// <param name="delete">Should details be deleted.</param>
        public void UpdateOtherItem(OtherDetailsItemViewModel details, bool delete)
        {
            // An Id of 0 marks a new item. Its id is the current count plus one, so three existing
            // items give the new one id 4.
            if (details.Id == 0)
            {
                // Count as an id
                int id = _otherItems.Count + 1;
                _otherItems.Add(new OtherDetailsItemViewModel(id, details.Key, details.Value));
            }
            else
            {
                // Both removal and lookup depend on how the collection matches the passed item by
                // equality.
                if (delete)
                {
                    _otherItems.Remove(details);
                }
                else
                {
                    int index = _otherItems.IndexOf(details);
                    if (index != -1)
                    {
                        // Key and Value are copied into the stored item instead of replacing it,
                        // so the item keeps its place in the list.
                        OtherDetailsItemViewModel item = _otherItems[index];
                        item.Key = details.Key;
                        item.Value = details.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Method to update an icon.
        /// </summary>
        /// <param name="icon">Icon number.</param>
        /// <param name="delete">Should icon be deleted.</param>
        public void UpdateIcon(int icon, bool delete)
        {
            if (delete)
            {
                IconId = -1;
            }
            else
            {
                IconId = icon;
            }
        }

        /// <summary>
        /// Method to save the account.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool Save()
        {
            // Id is not set here. The service's AddAccount assigns the next one when it is 0.
            Account account = new Account()
            {
                Name = Name,
                Url = Url,
                Note = Note,
                Icon = IconId
            };

            // Check if account has username & password, if so transform them from hashtable to password object.
            if (HasPassword)
            {
                string username = string.Empty;
                string password = string.Empty;

                // Only the username and password keys are read, and any other key is ignored. A
                // missing key leaves an empty string, and for a repeated key the last value wins.
                // The card and banking loops below follow the same rule.
                foreach (var item in _password)
                {
                    if (item.Key.CompareTo(Account.USERNAME_KEY) == 0)
                    {
                        username = item.Value;
                    }
                    else if (item.Key.CompareTo(Account.PASSWORD_KEY) == 0)
                    {
                        password = item.Value;
                    }
                }

                account.AddPassword(username, password);
            }

            if (HasCreditCard)
            {
                string cardNumber = string.Empty;
                string cardExpiry = string.Empty;
                string cardVerification = string.Empty;

                foreach (var item in _creditCard)
                {
                    if (item.Key.CompareTo(Account.CREDITCARDNUMBER_KEY) == 0)
                    {
                        cardNumber = item.Value;
                    }
                    else if (item.Key.CompareTo(Account.CREDITCARDEXPIRY_KEY) == 0)
                    {
                        cardExpiry = item.Value;
                    }
                    else if (item.Key.CompareTo(Account.CREDITCARDSECURITYCODE_KEY) == 0)
                    {
                        cardVerification = item.Value;
                    }
                }

                account.AddCreditCard(cardNumber, cardExpiry, cardVerification);
            }

            if (HasBanking)
            {
                string number = string.Empty;
                string route = string.Empty;

                foreach (var item in _banking)
                {
                    if (item.Key.CompareTo(Account.BANKACCOUNTNUMBER_KEY) == 0)
                    {
                        number = item.Value;
                    }
                    else if (item.Key.CompareTo(Account.BANKROUTINGNUMBER_KEY) == 0)
                    {
                        route = item.Value;
                    }
                }

                account.AddBanking(number, route);
            }

            if (_otherItems.Count > 0)
            {
                // Add all other details
                foreach (var item in _otherItems)
                {
                    account.AddOtherItem(item.Key, item.Value);
                }
            }

            // Finally add account
            return Service.AddAccount(account);
        }

        /// <summary>
        /// On loading complete.
        /// </summary>
        protected override void OnLoadingComplete()
        {
            // State assigned while the service was locked is applied here, once unlocking has
            // loaded the accounts.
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
                // Whether or not decryption returns a state, _savedState is cleared at the end, so
                // each assigned state is applied at most once.
                return;
            }

            // Decrypt the state.
            AddViewModelState state = Service.Decrypt<AddViewModelState>(_savedState);

            // If not null.
            if (state != null)
            {
                // Restore variables.
                Name = state.Name;
                Url = state.Url;
                Note = state.Note;
                IconId = state.IconId;
                // Assigned after Name, so the saved value replaces the one that Validate just
                // computed from the name.
                IsValid = state.IsValid;

                // Restore password details.
                _password.Clear();
                // Clearing first makes the restore replace the current items. Each Add raises the
                // collection handler, which refreshes the related Has and Details properties.
                foreach (var item in state.PasswordDetails)
                {
                    _password.Add(new DetailsItemViewModel(item.Key, item.Value));
                }

                // Restore creditcard details.
                _creditCard.Clear();
                foreach (var item in state.CreditCardDetails)
                {
                    _creditCard.Add(new DetailsItemViewModel(item.Key, item.Value));
                }

                // Restore banking details.
                _banking.Clear();
                foreach (var item in state.BankingDetails)
                {
                    _banking.Add(new DetailsItemViewModel(item.Key, item.Value));
                }

                // Restore other items.
                _otherItems.Clear();
                // Ids are renumbered 1 to n in list order, in line with the count-based ids that
                // UpdateOtherItem hands out.
                int id = 1;
                foreach (var item in state.OtherDetails)
                {
                    _otherItems.Add(new OtherDetailsItemViewModel(id, item.Key, item.Value));
                    id++;
                }
            }

            // Clear state afterwards.
            _savedState = string.Empty;
        }
        
        /// <summary>
        /// Method to convert details to string.
        /// </summary>
        /// <param name="list">List of items.</param>
        /// <param name="type">Detail type.</param>
        /// <returns>Details as a string</returns>
        private string DetailsToString(IEnumerable<DetailsItemViewModel> list, DetailType type)
        {
            // Values are joined with "\n" and no trailing break, and keys are left out. An empty
            // list gives an empty string.
            StringBuilder sb = new StringBuilder();

            int index = 0;
            foreach (var item in list)
            {
                // If not first value, add line break.
                if (index > 0)
                {
                    sb.Append("\n");
                }

                string value = TryToFormat(item.Value, type, item.Key);

                // Take the value of the details viewmodel.
                sb.Append(value);
                index++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Method to try format string value.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="type">Type of your value</param>
        /// <param name="key">Key of the value.</param>
        /// <returns>Formatted value.</returns>
        private string TryToFormat(string value, DetailType type, string key)
        {   
            // If credit card detail.
            if (type == DetailType.CreditCard)
            {
                // Check values.
                if (key.Contains("CC"))
                {
                    // Credit card number, try format (MasterCard / Visa).
                    if (value.Length == 16)
                    {
                        // Only values whose key contains "CC" are reformatted. Sixteen digits are
                        // grouped 4-4-4-4, so "1234567812345678" becomes "1234 5678 1234 5678".
                        return string.Format("{0} {1} {2} {3}", value.Substring(0, 4), value.Substring(4, 4), value.Substring(8, 4), value.Substring(12, 4));
                    }
                    else if (value.Length == 15)
                    {
                        // Fifteen digits are grouped 4-6-5, so "123456789012345" becomes "1234
                        // 567890 12345". Any other length is returned unchanged.
                        return string.Format("{0} {1} {2}", value.Substring(0, 4), value.Substring(4, 6), value.Substring(10, 5));
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// On banking changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args.</param>
        private void _banking_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // HasBanking and BankingDetails are derived from the collection, so any change
            // refreshes both.
            NotifyPropertyChanged("HasBanking");
            NotifyPropertyChanged("BankingDetails");
        }

        /// <summary>
        /// On credit card changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args</param>
        private void _creditCard_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // HasCreditCard and CreditCardDetails are derived from the collection, so any change
            // refreshes both.
            NotifyPropertyChanged("HasCreditCard");
            NotifyPropertyChanged("CreditCardDetails");
        }

        /// <summary>
        /// On password changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Args.</param>
        private void _password_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // HasPassword and PasswordDetails are derived from the collection, so any change
            // refreshes both.
            NotifyPropertyChanged("HasPassword");
            NotifyPropertyChanged("PasswordDetails");
        }
    }
}
