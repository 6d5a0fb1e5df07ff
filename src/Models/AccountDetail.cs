/*
 * Holds one key/value account detail plus an integer Id. The two-argument constructor leaves Id at
 * 0, and the parameterless one sets every field to empty or zero.
 */
using System.Xml.Serialization;


namespace PassMate.Models
{
	public class AccountDetail
	{
		#region Constructor
		public AccountDetail()
		{
			Id = 0;
			Key = string.Empty;
			Value = string.Empty;
		}

		public AccountDetail(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public AccountDetail(int id, string key, string value)
		{
			Id = id;
			Key = key;
			Value = value;
		}
		#endregion
		
		#region Fields

		public int Id
		{ get; set; }

		public string Key
		{ get; set; }

		public string Value
		{ get; set; }

		#endregion
		
	}
}
