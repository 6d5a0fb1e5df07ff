/*
 * Holds the state for an icon-editing screen: the shared small icon images taken from
 * App.SmallIcons, the chosen Icon number, and a Delete flag that starts false.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using PassMate.Services;
using PassMate.Models;

namespace PassMate.ViewModels.Edit
{
    public class EditIconViewModel : BaseViewModel
    {
        private IEnumerable<BitmapImage> _icons = null;

        public EditIconViewModel(IAccountService service)
            : base (service)
        {
            _icons = App.SmallIcons;
            Delete = false;
        }
        
        public IEnumerable<BitmapImage> Icons
        {
            get
            {
                return _icons;
            }
        }

        public int Icon
        {
            get;
            set;
        }

        public bool Delete
        {
            get;
            set;
        }
    }
}
