/*
 * Carries an exception for the error page to display. The constructor only passes the service to
 * the base, so ErrorPageException stays null until it is set.
 */
using PassMate.Services;

namespace PassMate.ViewModels
{
    public class ErrorPageViewModel : BaseViewModel
    {
        public ErrorPageViewModel(IAccountService service)
            : base (service)
        {
            
        }

        /// <summary>
        /// ErrorPage Exception Property
        /// </summary>
        public aFx.SerializableException ErrorPageException
        {
            get;
            set;
        }
    }
}
