/*
 * Presents one stored account for the detail page. LoadAccount fetches the account by Id from the
 * service, copies its name, icon, URL and note, and refills four observable lists of key/value
 * items: password, credit card, banking and other. It raises PropertyChanged itself for the
 * privately set properties and for each computed Has flag, since none of those notify on their
 * own. Refresh reloads the current Id and also runs when the service signals that loading is
 * complete. Delete and UpdateLastAccessed act on the current Id through the same service.
 */
namespace PassMate.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using PassMate.Models;
    using PassMate.Services;

    /// <summary>
    /// The details view model.
    /// </summary>
    public class DetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// An Id of 0 means no account is loaded; Refresh skips it.
        /// </summary>
        private uint _id;
        private string _name;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DetailsViewModel"/> class.
        /// </summary>
        public DetailsViewModel(IAccountService service)
            : base(service)
        {            
            // Starts with empty strings rather than null, so HasUrl and HasNote can read Length
            // before any account is loaded.
            this.Id = 0;
            this.Icon = null;
            this.HasIcon = false;
            this.Name = string.Empty;
            this.Url = string.Empty;
            this.Note = string.Empty;

            // The four collections are created once and afterwards only cleared and refilled, so
            // bindings to them stay attached across reloads.
            this.PasswordDetails = new ObservableCollection<DetailsItemViewModel>();
            this.CreditCardDetails = new ObservableCollection<DetailsItemViewModel>();
            this.BankingDetails = new ObservableCollection<DetailsItemViewModel>();
            this.OtherDetails = new ObservableCollection<DetailsItemViewModel>();
        }

        public uint Id 
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                this.NotifyPropertyChanged("Id");
            }
        }

        public BitmapImage Icon
        {
            get;
            private set;
        }

        public bool HasIcon
        {
            get;
            private set;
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
            }
        }

        public string Url
        {
            get;
            private set;
        }
        /// <summary>
        /// Computed from Url with no notification of its own; LoadAccount raises HasUrl after
        /// setting Url.
        /// </summary>
        public bool HasUrl
        {
            get
            {
                return this.Url.Length > 0;
            }
        }

        public string Note
        {
            get;
            private set;
        }
        public bool HasNote
        {
            get
            {
                return this.Note.Length > 0;
            }
        }

        public ObservableCollection<DetailsItemViewModel> PasswordDetails
        {
            get;
            private set;
        }
        public bool HasPasswordDetails
        {
            get
            {
                return this.PasswordDetails.Count > 0;
            }
        }

        public ObservableCollection<DetailsItemViewModel> CreditCardDetails
        {
            get;
            private set;
        }
        public bool HasCreditCardDetails
        {
            get
            {
                return this.CreditCardDetails.Count > 0;
            }
        }

        public ObservableCollection<DetailsItemViewModel> BankingDetails
        {
            get;
            private set;
        }
        public bool HasBankingDetails
        {
            get
            {
                return this.BankingDetails.Count > 0;
            }
        }

        public ObservableCollection<DetailsItemViewModel> OtherDetails
        {
            get;
            private set;
        }
        public bool HasOtherDetails
        {
            get
            {
                return this.OtherDetails.Count > 0;
            }
        }

        /// <summary>
        /// Loads an account's information.
        /// </summary>
        /// <param name="id">The id.</param>
        public void LoadAccount(uint id)
        {
            // The requested Id is stored before the lookup, so if the account cannot be found yet,
            // Refresh can retry with it once the service finishes loading.
            this.Id = id;

            Account account = this.Service.GetAccount(id);
            if (null != account)
            {
                this.Id = account.Id;
                this.Name = account.Name;

                // An icon id of -1 yields no icon, so HasIcon stays false; any other id picks that
                // entry from App.SmallIcons.
                this.Icon = GetIconForIconId(account.Icon);
                this.HasIcon = false;
                if (null != this.Icon)
                {
                    this.HasIcon = true;
                }

                NotifyPropertyChanged("Icon");
                NotifyPropertyChanged("HasIcon");                

                this.Url = account.Url;
                NotifyPropertyChanged("Url");
                NotifyPropertyChanged("HasUrl");

                this.Note = account.Note;
                NotifyPropertyChanged("Note");
                NotifyPropertyChanged("HasNote");

                // Each list is cleared before it is refilled, so reloading the same account does
                // not duplicate items, and its Has flag is raised only after the count is final.
                this.PasswordDetails.Clear();
                foreach (AccountDetail detail in account.Password)
                {
                    this.PasswordDetails.Add(new DetailsItemViewModel(detail.Key, detail.Value));
                }
                NotifyPropertyChanged("HasPasswordDetails");

                this.CreditCardDetails.Clear();
                foreach (AccountDetail detail in account.CreditCard)
                {
                    this.CreditCardDetails.Add(new DetailsItemViewModel(detail.Key, detail.Value));
                }
                NotifyPropertyChanged("HasCreditCardDetails");

                this.BankingDetails.Clear();
                foreach (AccountDetail detail in account.Banking)
                {
                    this.BankingDetails.Add(new DetailsItemViewModel(detail.Key, detail.Value));
                }
                NotifyPropertyChanged("HasBankingDetails");

                this.OtherDetails.Clear();
                foreach (AccountDetail detail in account.OtherItems)
                {
                    this.OtherDetails.Add(new DetailsItemViewModel(detail.Key, detail.Value));
                }
                NotifyPropertyChanged("HasOtherDetails");
            }
        }

        /// <summary>
        /// Deletes the current account.
        /// </summary>
        /// <param name="targetUri">The target URI.</param>
        /// <returns>The delete.</returns>
        public bool Delete(Uri targetUri)
        {
            // The target URI is not used; the result is whatever the service reports for deleting
            // the current Id.
            return this.Service.DeleteAccount(this.Id);
        }

        /// <summary>
        /// Refresh current account.
        /// </summary>
        public void Refresh()
        {
            if (this.Id > 0)
            {
                this.LoadAccount(this.Id);
            }
        }

        /// <summary>
        /// Fetches the account first so the object is still held after DeleteAccount, then adds
        /// that same object back, so the service stores it again under its add rules. Does nothing
        /// if the current Id is not found.
        /// </summary>
        public void UpdateLastAccessed()
        {
            Account account = this.Service.GetAccount(this.Id);
            if (null != account)
            {
                this.Service.DeleteAccount(this.Id);
                this.Service.AddAccount(account);
            }
        }

        /// <summary>
        /// The on loading complete.
        /// </summary>
        protected override void OnLoadingComplete()
        {
            // Reloads once the service's data is ready, which covers a LoadAccount that ran before
            // the account could be found.
            this.Refresh();
        }

        /// <summary>
        /// Maps a stored icon number to an image. A value of -1 means none; any other value indexes
        /// App.SmallIcons with ElementAt, which throws ArgumentOutOfRangeException for an index
        /// outside the sequence.
        /// </summary>
        private BitmapImage GetIconForIconId(int id)
        {
            if (id == -1)
            {
                return null;
            }
            else
            {
                return App.SmallIcons.ElementAt(id);
            }
        }
    }
}
