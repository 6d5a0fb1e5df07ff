/*
 * Serializable snapshot of a URL edit that starts as an empty URL marked invalid.
 */
using System.Runtime.Serialization;

namespace PassMate.ViewModels.States
{
    [DataContract]
    public class EditUrlViewModelState
    {
        public EditUrlViewModelState()
        {
            Url = string.Empty;
            IsValid = false;
        }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public bool IsValid { get; set; }
    }
}
