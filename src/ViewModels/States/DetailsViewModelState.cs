/*
 * Serializable snapshot of a details screen: its key/value details and whether it was valid,
 * starting empty and invalid.
 */
using System.Collections.Generic;
using PassMate.Models;
using System.Runtime.Serialization;

namespace PassMate.ViewModels.States
{
	[DataContract]
	public class DetailsViewModelState
	{
		public DetailsViewModelState()
		{
			Details = new List<AccountDetail>();

			IsValid = false;
		}

			#region Fields

		[DataMember] public List<AccountDetail> Details
		{ get; set; }

		[DataMember] public bool IsValid
		{ get; set; }
			#endregion
	}
}
