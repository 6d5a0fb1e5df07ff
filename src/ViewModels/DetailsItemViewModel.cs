/*
 * Key/value pair view models for detail rows that raise PropertyChanged on every set, so bound
 * controls refresh. The derived type carries a fixed numeric id and compares equal by that id
 * alone, so list lookups and removals match on id regardless of the key and value text.
 */
using System.ComponentModel;
using aFx;
using PassMate.ViewModels.States;

namespace PassMate.ViewModels
{
    public class DetailsItemViewModel : INotifyPropertyChanged
    {
        private string _key;
        private string _value;

        /// <summary>
        /// The setters raise PropertyChanged here, but nothing is subscribed yet during
        /// construction.
        /// </summary>
        public DetailsItemViewModel(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Helper Methods

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    public class OtherDetailsItemViewModel : DetailsItemViewModel
    {
        private int _id;
        
        public OtherDetailsItemViewModel(int id, string key, string value)
            : base(key, value)
        {
            _id = id;
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Two items with the same Id are equal even if their Key or Value differ. An object that
        /// is not an OtherDetailsItemViewModel, including a plain DetailsItemViewModel, is never
        /// equal. GetHashCode uses the same Id, so hashed collections agree with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as OtherDetailsItemViewModel;
            return other != null && other.Id == this.Id;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
