/*
 * Holds the Id, name, icon and details text of one recent item for display. The plain
 * auto-properties raise no PropertyChanged when set. The private helper copies the handler to a
 * local before the null check and the call.
 */
namespace PassMate
{
    using System.ComponentModel;
    using System.Windows.Media.Imaging;

    public class RecentItemViewModel : INotifyPropertyChanged
    {
        public RecentItemViewModel()
        {
        }

        public uint Id { get; set; }
        public string Name { get; set; }
        public BitmapImage Icon { get; set; }
        public string Details { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
