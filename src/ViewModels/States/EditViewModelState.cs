/*
 * Serializable snapshot of a whole account edit: name, url, note, icon, validity and four separate
 * detail lists for passwords, credit cards, banking and other. The constructor fills every string
 * with empty text and every list with a new empty list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PassMate.Models;

namespace PassMate.ViewModels.States
{
    [DataContract]
    public class EditViewModelState
    {
        public EditViewModelState()
        {
            this.Id = 0;
            this.Name = string.Empty;
            this.Url = string.Empty;
            this.Note = string.Empty;
            // Each detail category gets its own list, so a fresh state can be filled without null
            // checks.
            this.PasswordDetails = new List<AccountDetail>();
            this.CreditCardDetails = new List<AccountDetail>();
            this.BankingDetails = new List<AccountDetail>();
            this.OtherDetails = new List<AccountDetail>();
            this.IconId = -1;
            this.IsValid = false;
        }

        [DataMember]
        public uint Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public List<AccountDetail> PasswordDetails { get; set; }

        [DataMember]
        public List<AccountDetail> CreditCardDetails { get; set; }

        [DataMember]
        public List<AccountDetail> BankingDetails { get; set; }

        [DataMember]
        public List<AccountDetail> OtherDetails { get; set; }

        [DataMember]
        public int IconId { get; set; }

        [DataMember]
        public bool IsValid { get; set; }
    }
}
