/*
 * Data contract holding an add screen's text fields, four detail lists, icon index and validity,
 * in the same shape as the edit screen's saved state. It is meant to be serialized and encrypted
 * while the page is tombstoned.
 */
using System.Collections.Generic;
using PassMate.Models;
using System.Runtime.Serialization;

namespace PassMate.ViewModels.States
{
	[DataContract]
	public class AddViewModelState
	{
		/// <summary>
		/// A state built in code starts with empty strings and lists, no icon and IsValid false.
		/// </summary>
		public AddViewModelState()
		{
			Name = string.Empty;
			Url = string.Empty;
			Note = string.Empty;
			PasswordDetails = new List<AccountDetail>();
			CreditCardDetails = new List<AccountDetail>();
			BankingDetails = new List<AccountDetail>();
			OtherDetails = new List<AccountDetail>();
			IconId = -1;

			IsValid = false;
		}

			#region Fields

		[DataMember]
		public string Name
		{ get; set; }

		[DataMember]
		public string Url
		{ get; set; }

		[DataMember]
		public string Note
		{ get; set; }
		
		[DataMember]
		public List<AccountDetail> PasswordDetails
		{ get; set; }

		[DataMember]
		public List<AccountDetail> CreditCardDetails
		{ get; set; }

		[DataMember]
		public List<AccountDetail> BankingDetails
		{ get; set; }

		[DataMember]
		public List<AccountDetail> OtherDetails
		{ get; set; }

		/// <summary>
		/// -1 means no icon, as in the view models' IconId.
		/// </summary>
		[DataMember]
		public int IconId
		{ get; set; }

		[DataMember]
		public bool IsValid
		{ get; set; }
		#endregion
	}
}
