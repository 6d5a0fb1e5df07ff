/*
 * Serializable snapshot of the name editor's text and validity, encrypted into EditNameViewModel's
 * State string; it defaults to empty and invalid.
 */
namespace PassMate.ViewModels.States
{
    using System.Runtime.Serialization;

    [DataContract]
    public class EditNameViewModelState
    {
        public EditNameViewModelState()
        {
            this.Name = string.Empty;
            this.IsValid = false;
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsValid { get; set; }
    }
}
