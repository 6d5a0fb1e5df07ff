/*
 * Account model with a name, URL, note, icon index and four lists of key/value details. The Add
 * methods append fixed key/value pairs under the public key constants, and converters and view
 * models read those same constants to recognize each entry. Setting Name also sets Key, the index
 * letter used to group accounts. Equality and hashing use only Id.
 */
using System;
using System.Collections.Generic;
using PassMate.ViewModels;

namespace PassMate.Models
{
	public class Account
	{
		#region Constructor
		/// <summary>
		/// An Icon of -1 means no icon. _name is set directly instead of through Name, so Key stays
		/// null until Name is assigned.
		/// </summary>
		public Account()
		{
			Id = 0;
			Icon = -1;
			Url = string.Empty;
			Note = string.Empty;

			_name = string.Empty;

			Password = new List<AccountDetail>();
			CreditCard = new List<AccountDetail>();
			Banking = new List<AccountDetail>();
			OtherItems = new List<AccountDetail>();
		}
		#endregion

		#region Public methods

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			Account a = obj as Account;

			if (a == null)
				return false;

			// Only the Id is compared, so two accounts with the same Id are equal even when every
			// other field differs.
			return Id == a.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Each call appends a new username/password pair, so calling it twice leaves two of each
		/// key in the list.
		/// </summary>
		public void AddPassword(string username, string password)
		{
			Password.Add(new AccountDetail(USERNAME_KEY, username));
			Password.Add(new AccountDetail(PASSWORD_KEY, password));
		}

		public void AddCreditCard(string number, string expiry, string securitycode)
		{
			CreditCard.Add(new AccountDetail(CREDITCARDNUMBER_KEY, number));
			CreditCard.Add(new AccountDetail(CREDITCARDEXPIRY_KEY, expiry));
			CreditCard.Add(new AccountDetail(CREDITCARDSECURITYCODE_KEY, securitycode));
		}

		public void AddBanking(string number, string routing)
		{
			Banking.Add(new AccountDetail(BANKACCOUNTNUMBER_KEY, number));
			Banking.Add(new AccountDetail(BANKROUTINGNUMBER_KEY, routing));
		}

		public void AddOtherItem(string key, string value)
		{
			// They could add the same key multiple times with different
			// values. That's their business..
			OtherItems.Add(new AccountDetail(key, value));
		}

		public void AddOtherItem(int id, string key, string value)
		{
			// They could add the same key multiple times with different
			// values. That's their business..
			OtherItems.Add(new AccountDetail(id, key, value));
		}

		/// <summary>
		/// Returns blank entries to use as templates for a section; any type other than Password or
		/// CreditCard gets the banking pair.
		/// </summary>
		static public IEnumerable<AccountDetail> GetDetailsForType(DetailType type)
		{
			List<AccountDetail> list = new List<AccountDetail>();

			if (type == DetailType.Password)
			{
				list.Add(new AccountDetail(Account.USERNAME_KEY, string.Empty));
				list.Add(new AccountDetail(Account.PASSWORD_KEY, string.Empty));
			}
			else if (type == DetailType.CreditCard)
			{
				list.Add(new AccountDetail(Account.CREDITCARDNUMBER_KEY, string.Empty));
				list.Add(new AccountDetail(Account.CREDITCARDEXPIRY_KEY, string.Empty));
				list.Add(new AccountDetail(Account.CREDITCARDSECURITYCODE_KEY, string.Empty));
			}
			else
			{
				list.Add(new AccountDetail(BANKACCOUNTNUMBER_KEY, string.Empty));
				list.Add(new AccountDetail(BANKROUTINGNUMBER_KEY, string.Empty));
			}

			return list;
		}
		#endregion
		
		#region Fields
		public const string USERNAME_KEY = "USERNAME";
		public const string PASSWORD_KEY = "PASSWORD";
		public const string CREDITCARDNUMBER_KEY = "CC";
		public const string CREDITCARDEXPIRY_KEY = "CCEXPIRY";
		public const string CREDITCARDSECURITYCODE_KEY = "CCV";
		public const string BANKACCOUNTNUMBER_KEY = "BANKACCOUNT";
		public const string BANKROUTINGNUMBER_KEY = "BANKROUTE";

		/// <summary>
		/// Group letters, with "#" at index 0 as the catch-all that the Name setter falls back to.
		/// </summary>
		public static List<string> KEYS = new List<string>() { "#","A","B","C","D","E","F","G","H","I","J","K","L","M","N","O","P","Q","R","S","T","U",
											  "V","W","X","Y","Z"};

		public uint Id
		{ get; set; }

		public int Icon
		{ get; set; }

		public string Name
		{ 
			get
			{
				return _name;
			}
			set
			{
				_name = value;

				// Takes the first character, uppercases it and looks it up in KEYS: "bank" gives
				// index 2 ("B"), while "7zip" or an empty name gives -1 and ends up under "#". A
				// null name throws here.
				int i = _name.Length == 0 ? -1 : KEYS.IndexOf(_name.Substring(0,1).ToUpper());

				if (i == -1)
					Key = KEYS[0];
				else
					Key = KEYS[i];

			}
		}
		private string _name;

		public string Key
		{ get; set; }

		public DateTime LastAccessed
		{ get; set; }

		public string Url
		{ get; set; }

		public string Note
		{ get; set; }

		public List<AccountDetail> Password
		{ get; set; }

		public List<AccountDetail> CreditCard
		{ get; set; }

		public List<AccountDetail> Banking
		{ get; set; }
		
		public List<AccountDetail> OtherItems
		{ get; set; }

		#endregion
		
	}
}
