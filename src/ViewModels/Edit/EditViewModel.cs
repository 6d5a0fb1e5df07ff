/*
 * View model behind the account edit screen. LoadAccount copies an Account from the service into
 * observable collections of detail items; Save builds a fresh Account from those collections and
 * passes it to the service. State round-trips every field through an encrypted EditViewModelState
 * so the page can be rebuilt after tombstoning. Restoring waits for OnLoadingComplete when the
 * service is locked. Collection change handlers keep the Has flags and the formatted detail
 * strings in step with the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PassMate.Models;
using PassMate.Services;
using PassMate.ViewModels.States;
using System.Text;

namespace PassMate.ViewModels.Edit
{
	public class EditViewModel : BaseViewModel, IDetailsViewModel
	{
		#region Constructor

		public EditViewModel(IAccountService service)
			: base(service)
		{
			_id = 0;
			_iconId = -1;
			_name = string.Empty;
			_password = new ObservableCollection<DetailsItemViewModel>();
			_url = string.Empty;
			_note = string.Empty;
			_creditCard = new ObservableCollection<DetailsItemViewModel>();
			_banking = new ObservableCollection<DetailsItemViewModel>();
			_otherItems = new ObservableCollection<OtherDetailsItemViewModel>();
			// IconId is a position in this icon sequence.
			_icons = App.SmallIcons;

			_savedState = string.Empty;


			// Only these three collections are watched, and each change raises the matching Has
			// flag and Details string again; OtherItems has no handler.
			_password.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_password_CollectionChanged);
			_creditCard.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_creditCard_CollectionChanged);
			_banking.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_banking_CollectionChanged);
		}

		#endregion

		#region Properties

		#region Main Tab Properties

		public uint Id
		{
			get
			{
				return _id;
			}
			private set
			{
				_id = value;
			}
		}

		public int IconId
		{
			get
			{
				return _iconId;
			}

			// Raises Icon and HasIcon, which are derived from the index, but does not raise IconId
			// itself.
			set
			{
				_iconId = value;

				NotifyPropertyChanged("Icon");
				NotifyPropertyChanged("HasIcon");
			}
		}
		public System.Windows.Media.Imaging.BitmapImage Icon
		{
			get
			{
				// An index of -1 or one past the end gives an empty bitmap instead of throwing
				// from ElementAt.
				if ((_iconId == -1) || (_iconId >= _icons.Count()))
					return new System.Windows.Media.Imaging.BitmapImage();

				return _icons.ElementAt(IconId);
			}
		}
		public bool HasIcon
		{
			get
			{
				if ((_iconId == -1) || (_iconId >= _icons.Count()))
					return false;

				return true;
			}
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

				NotifyPropertyChanged("Name");

				// Validating on every assignment keeps IsValid and HasName in step with the name
				// as it changes.
				Validate();
			}
		}
		public bool HasName
		{
			get
			{
				if (_name.Length > 0)
					return true;

				return false;
			}
		}

		public ObservableCollection<DetailsItemViewModel> Password
		{
			get
			{
				return _password;
			}
		}
		public bool HasPassword
		{
			get
			{
				return Password.Count > 0;
			}
		}
		/// <summary>
		/// The section's values one per line, with card numbers grouped by TryToFormat.
		/// </summary>
		public string PasswordDetails
		{
			get
			{
				return DetailsToString(this.Password, DetailType.Password);
			}
		}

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
		public bool HasUrl
		{
			get
			{
				return (Url.Length > 0);
			}
		}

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
		public bool HasNote
		{
			get
			{
				return (Note.Length > 0);
			}
		}
		#endregion

		#region Optional Tab Properties
		public ObservableCollection<DetailsItemViewModel> CreditCard
		{
			get
			{
				return _creditCard;
			}
		}
		public bool HasCreditCard
		{
			get
			{
				return CreditCard.Count > 0;
			}
		}
		public string CreditCardDetails
		{
			get
			{
				return DetailsToString(this.CreditCard, DetailType.CreditCard);
			}
		}

		public ObservableCollection<DetailsItemViewModel> Banking
		{
			get
			{
				return _banking;
			}
		}
		public bool HasBanking
		{
			get
			{
				return Banking.Count > 0;
			}
		}
		public string BankingDetails
		{
			get
			{
				return DetailsToString(this.Banking, DetailType.Bank);
			}
		}
		#endregion

		#region Other Items
		public ObservableCollection<OtherDetailsItemViewModel> OtherItems
		{
			get
			{
				return _otherItems;
			}
		}
		#endregion

		/// <summary>
		/// Changed only by Validate or by a restored state.
		/// </summary>
		public bool IsValid
		{ get; set; }

		public string State
		{
			get
			{
				// Detail lists are copied into fresh AccountDetail pairs; only other items keep
				// their Id, which UpdateOtherItem relies on.
				EditViewModelState state = new EditViewModelState()
				{
					Id = this.Id,
					Name = this.Name,
					Url = this.Url,
					Note = this.Note,
					IconId = this.IconId,
					IsValid = this.IsValid
				};

				if (HasPassword == true)
				{
					foreach (DetailsItemViewModel d in this.Password)
					{
						state.PasswordDetails.Add(new AccountDetail(d.Key, d.Value));
					}
				}

				if (HasCreditCard == true)
				{
					foreach (DetailsItemViewModel d in this.CreditCard)
					{
						state.CreditCardDetails.Add(new AccountDetail(d.Key, d.Value));
					}
				}
				if (HasBanking == true)
				{
					foreach (DetailsItemViewModel d in this.Banking)
					{
						state.BankingDetails.Add(new AccountDetail(d.Key, d.Value));
					}
				}
				if (_otherItems.Count > 0)
				{
					foreach (OtherDetailsItemViewModel d in this.OtherItems)
					{
						state.OtherDetails.Add(new AccountDetail(d.Id, d.Key, d.Value));
					}
				}

				return Service.Encrypt<EditViewModelState>(state);
			}

			set
			{
				// The string is cached first so that OnLoadingComplete can still restore it if the
				// service is locked now.
				_savedState = value;

				if (Service.IsLocked)
					return;

				RestoreSavedState();
			}
		}
		#endregion
		#region Methods

		public void Validate()
		{
			if (_name.Length > 0)
				IsValid = true;
			else
				IsValid = false;

			NotifyPropertyChanged("IsValid");
			NotifyPropertyChanged("HasName");

		}

		/// <summary>
		/// An Id of 0 marks a new item, which is appended with id Count + 1, so a list of 3 items
		/// gives the new one id 4. Any other Id is removed when delete is true; otherwise the
		/// matching entry found with IndexOf gets the new key and value, and nothing happens if
		/// there is no match.
		/// </summary>
		public void UpdateOtherItem(OtherDetailsItemViewModel details, bool delete)
		{
			if (details.Id == 0)
			{
				int id = _otherItems.Count + 1;

				_otherItems.Add(new OtherDetailsItemViewModel(id, details.Key, details.Value));
			}
			else
			{
				if (delete)
				{
					_otherItems.Remove(details);
				}
				else
				{
					int index = _otherItems.IndexOf(details);

					if (index != -1)
					{
						OtherDetailsItemViewModel od = _otherItems[index];

						od.Key = details.Key;
						od.Value = details.Value;
					}
				}
			}
		}

		/// <summary>
		/// Deleting resets the icon to -1, which HasIcon reads as no icon.
		/// </summary>
		public void UpdateIcon(int icon, bool delete)
		{
			if (delete)
				IconId = -1;
			else
				IconId = icon;
		}

		/// <summary>
		/// Builds a fresh Account from the screen's fields. A section is saved only when its
		/// collection is not empty, and then the full fixed set of pairs is written.
		/// </summary>
		public bool Save()
		{
			Account a = new Account()
			{
				Id = this.Id,
				Name = this.Name,
				Url = this.Url,
				Note = this.Note,
				Icon = this.IconId
			};

			// Convert password items from observable collection to Account details
			if (HasPassword == true)
			{
				string username = string.Empty;
				string password = string.Empty;

				// Each known key is matched exactly, and a later duplicate overwrites an earlier
				// one; keys that match nothing are dropped, and a missing key is saved as an empty
				// string.
				foreach (DetailsItemViewModel d in this.Password)
				{
					if (d.Key.CompareTo(Account.USERNAME_KEY) == 0)
						username = d.Value;
					else
						if (d.Key.CompareTo(Account.PASSWORD_KEY) == 0)
							password = d.Value;
				}
				a.AddPassword(username, password);
			}
			if (HasCreditCard == true)
			{
				string number = string.Empty;
				string expiry = string.Empty;
				string securitycode = string.Empty;

				// Convert credit card items from observable collection to Account details
				foreach (DetailsItemViewModel d in this.CreditCard)
				{
					if (d.Key.CompareTo(Account.CREDITCARDNUMBER_KEY) == 0)
						number = d.Value;
					else
						if (d.Key.CompareTo(Account.CREDITCARDEXPIRY_KEY) == 0)
							expiry = d.Value;
						else
							if (d.Key.CompareTo(Account.CREDITCARDSECURITYCODE_KEY) == 0)
								securitycode = d.Value;
				}
				a.AddCreditCard(number, expiry, securitycode);
			}
			if (HasBanking == true)
			{
				string number = string.Empty;
				string routing = string.Empty;

				// Convert banking items from observable collection to Account details
				foreach (DetailsItemViewModel d in this.Banking)
				{
					if (d.Key.CompareTo(Account.BANKACCOUNTNUMBER_KEY) == 0)
						number = d.Value;
					else
						if (d.Key.CompareTo(Account.BANKROUTINGNUMBER_KEY) == 0)
							routing = d.Value;
				}
				a.AddBanking(number, routing);
			}
			if (_otherItems.Count > 0)
			{
				// Convert other items from observable collection to Account details
				foreach (OtherDetailsItemViewModel d in this.OtherItems)
				{
					// Other items are passed on with their current ids, unlike the fixed sections,
					// which are rebuilt from keys.
					a.AddOtherItem(d.Id, d.Key, d.Value);
				}
			}

			// Whether the save worked is whatever the service reports.
			return Service.UpdateAccount(a);
		}

		public void LoadAccount(uint id)
		{
			// Set before the lookup, so Id keeps the requested value even when no account is found
			// and every other field stays as it was.
			this.Id = id;

			Account a = Service.GetAccount(id);

			if (a != null)
			{
				Id = a.Id;
				Name = a.Name;
				IconId = a.Icon;
				Url = a.Url;

				NotifyPropertyChanged("Url");

				Note = a.Note;

				NotifyPropertyChanged("Note");

				// Clear and each Add raise CollectionChanged, so the Has flags and Details strings
				// are refreshed through the handlers.
				Password.Clear();
				foreach (AccountDetail detail in a.Password)
				{
					Password.Add(new DetailsItemViewModel(detail.Key, detail.Value));
				}
				NotifyPropertyChanged("HasPassword");

				CreditCard.Clear();
				foreach (AccountDetail detail in a.CreditCard)
				{
					CreditCard.Add(new DetailsItemViewModel(detail.Key, detail.Value));
				}
				NotifyPropertyChanged("HasCreditCard");

				Banking.Clear();
				foreach (AccountDetail detail in a.Banking)
				{
					Banking.Add(new DetailsItemViewModel(detail.Key, detail.Value));
				}
				NotifyPropertyChanged("HasBanking");

				OtherItems.Clear();
				{
					// Other items are renumbered 1, 2, 3 in list order instead of keeping their
					// stored ids, so each loaded item has a nonzero id that UpdateOtherItem treats
					// as existing.
					int i = 1;
					foreach (AccountDetail detail in a.OtherItems)
					{
						OtherItems.Add(new OtherDetailsItemViewModel(i, detail.Key, detail.Value));
						i++;
					}
				}
			}
		}

		protected override void OnLoadingComplete()
		{
			// Runs after loading so that a state cached while the service was locked is applied
			// now.
			base.OnLoadingComplete();

			RestoreSavedState();
		}

		private void RestoreSavedState()
		{
			// See if there is a saved state to process
			if (string.IsNullOrEmpty(_savedState) == true)
				return;

			// A saved state exist, restore it before continuing
			EditViewModelState state = Service.Decrypt<EditViewModelState>(_savedState);

			if (state != null)
			{
				// Initialize local values from saved state
				Id = state.Id;
				// Assigning Name runs Validate, but IsValid is then overwritten by the saved value
				// a few lines below.
				Name = state.Name;
				Url = state.Url;
				Note = state.Note;
				IconId = state.IconId;
				IsValid = state.IsValid;

				Password.Clear();
				foreach (AccountDetail item in state.PasswordDetails)
				{
					Password.Add(new DetailsItemViewModel(item.Key, item.Value));
				}

				CreditCard.Clear();
				foreach (AccountDetail item in state.CreditCardDetails)
				{
					CreditCard.Add(new DetailsItemViewModel(item.Key, item.Value));
				}

				Banking.Clear();
				foreach (AccountDetail item in state.BankingDetails)
				{
					Banking.Add(new DetailsItemViewModel(item.Key, item.Value));
				}

				OtherItems.Clear();
				foreach (AccountDetail item in state.OtherDetails)
				{
					// Unlike LoadAccount, restored other items keep the ids stored in the state.
					OtherItems.Add(new OtherDetailsItemViewModel(item.Id, item.Key, item.Value));
				}
			}
			// Cleared even when decryption gives null, so a bad state is applied at most once and
			// never retried.
			_savedState = string.Empty;
		}

		/// <summary>
		/// Joins the formatted values with "\n" between them and none after the last, so an empty
		/// list gives "".
		/// </summary>
		private string DetailsToString(IEnumerable<DetailsItemViewModel> list, DetailType type)
		{
			StringBuilder sb = new StringBuilder();

			int i = 0;
			foreach (DetailsItemViewModel detailitem in list)
			{
				if (i > 0)
					sb.Append("\n");

				string details = TryToFormat(detailitem.Value, type, detailitem.Key);
				sb.Append(details);

				i++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Groups card numbers for display only: 16 characters "1234567812345678" become "1234 5678
		/// 1234 5678", and 15 characters "123456789012345" become "1234 567890 12345" (4-6-5). Any
		/// other length, key or section is returned as is.
		/// </summary>
		private string TryToFormat(string value, DetailType type, string key)
		{
			if (type == DetailType.CreditCard)
			{
				// The expiry and security code keys also contain "CC", so they pass this test too
				// and are grouped only if their value is 15 or 16 characters long.
				if (key.Contains(Account.CREDITCARDNUMBER_KEY))
				{
					if (value.Length == 16)
					{
						return string.Format("{0} {1} {2} {3}", value.Substring(0, 4), value.Substring(4,4),
																   value.Substring(8,4), value.Substring(12,4));
					}
					else if (value.Length == 15)
					{
						return string.Format("{0} {1} {2}", value.Substring(0, 4), value.Substring(4, 6),
															  value.Substring(10,5));
					}
				}

			}

			return value;
		}
		void _banking_CollectionChanged(object sender,
										System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("HasBanking");
			NotifyPropertyChanged("BankingDetails");
		}

		void _creditCard_CollectionChanged(object sender,
										   System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("HasCreditCard");
			NotifyPropertyChanged("CreditCardDetails");
		}

		void _password_CollectionChanged(object sender,
										 System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("HasPassword");
			NotifyPropertyChanged("PasswordDetails");
		}
		#endregion

		// Privates
		uint _id;
		string _name;
		ObservableCollection<DetailsItemViewModel> _password;
		string _url;
		string _note;
		ObservableCollection<DetailsItemViewModel> _creditCard;
		ObservableCollection<DetailsItemViewModel> _banking;
		ObservableCollection<OtherDetailsItemViewModel> _otherItems;
		int _iconId;
		/// <summary>
		/// Taken from App.SmallIcons in the constructor; IconId indexes into it.
		/// </summary>
		System.Collections.Generic.IEnumerable<System.Windows.Media.Imaging.BitmapImage> _icons;

		/// <summary>
		/// Holds an encrypted state handed to the State setter until RestoreSavedState applies it
		/// and clears it.
		/// </summary>
		string _savedState;
	}
}
