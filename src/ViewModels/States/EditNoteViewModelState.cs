/*
 * Serializable snapshot of a note's text and validity, with the same shape as the name state; it
 * defaults to an empty note and invalid.
 */
namespace PassMate.ViewModels.States
{
    using System.Runtime.Serialization;

    [DataContract]
    public class EditNoteViewModelState
    {
        public EditNoteViewModelState()
        {
            this.Note = string.Empty;
            this.IsValid = false;
        }

        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public bool IsValid { get; set; }
    }
}
