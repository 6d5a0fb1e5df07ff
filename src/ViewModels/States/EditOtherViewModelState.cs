/*
 * Serializable snapshot of one key/value detail being edited, with its id and validity; the
 * constructor gives empty strings and zero instead of nulls.
 */
using System.Runtime.Serialization;

namespace PassMate.ViewModels.States
{
    [DataContract]
    public class EditOtherViewModelState
    {
        public EditOtherViewModelState()
        {
            this.Id = 0;
            this.Key = string.Empty;
            this.Value = string.Empty;
            this.IsValid = false;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool IsValid { get; set; }
    }
}
