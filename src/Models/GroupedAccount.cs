/*
 * A titled list of accounts that forms one group, such as one letter of an index; null items give
 * an empty group.
 */
using System.Collections.Generic;
using System.Windows;

namespace PassMate.Models
{
	/// <summary>
	/// Grouping of accounts by first letter
	/// </summary>
	public class GroupedAccount : List<Account>
	{
		#region Constructors
		public GroupedAccount(string name, IEnumerable<Account> items)
		{
			if (items == null)
				items = new List<Account>();

			Title = name;

			AddRange(items);

			// Set only once here, so adding or removing accounts later does not update it.
			HasItems = (this.Count > 0);
		}
		#endregion
		#region Fields
		public string Title
		{ get; set; }

		public bool HasItems
		{ get; set; }
		#endregion
	}
}
