/*
 * Shared base for the app's pages. It ties the application bar, page opacity and hit testing to
 * the registered view model's IsLoading flag and the account service's IsLocked flag, and it
 * manages the back stack. A derived page calls RegisterViewModel in its constructor so that
 * PropertyChanged events reach OnViewModelPropertyChanged, which subclasses override and chain to.
 * On load the page binds its own Opacity and IsHitTestVisible to the DataContext's IsLoading, so
 * the DataContext must be set before Loaded fires. The navigation overrides remove back entries on
 * request or while locked, block the back key while loading, and notify an open PIN unlock popup
 * when the page is left while locked.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PassMate.Controls;
using PassMate.Converters;
using PassMate.ViewModels;

namespace PassMate
{
    public class BasePhoneApplicationPage : PhoneApplicationPage
    {
        /// <summary>
        /// View model set by RegisterViewModel. It is read for IsLoading and cleaned up on back
        /// navigation, so derived pages must register before those paths run.
        /// </summary>
        private BaseViewModel _vm;

        public BasePhoneApplicationPage()
        {
            this.Loaded += BasePhoneApplicationPage_Loaded;
        }

        /// <summary>
        /// Hides the application bar while the account service is locked or the view model is
        /// loading, and shows it again when that flag clears. Each event updates the bar only for
        /// the property it names, so the bar follows whichever flag changed last. Pages without an
        /// application bar skip this.
        /// </summary>
        protected virtual void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.ApplicationBar == null)
            {
                return;
            }

            if (string.Compare("IsLocked", e.PropertyName) == 0)
            {
                this.ApplicationBar.IsVisible = !App.AccountService.IsLocked;
            }
            else if (string.Compare("IsLoading", e.PropertyName) == 0)
            {
                this.ApplicationBar.IsVisible = !_vm.IsLoading;
            }
        }

        /// <summary>
        /// Stores the view model and subscribes to its PropertyChanged. Calling this again
        /// subscribes the new view model without unsubscribing the old one.
        /// </summary>
        protected void RegisterViewModel(BaseViewModel vm)
        {
            _vm = vm;
            _vm.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Writes the focused TextBox's text into its bound source immediately. A TextBox binding
        /// normally writes back only when the box loses focus, and a tap on the application bar
        /// does not cause that, so this runs before saving from an application bar button.
        /// </summary>
        protected void UpdateBindingForFocusedTextBox()
        {
            var element = FocusManager.GetFocusedElement();
            if (element is TextBox)
            {
                var txt = element as TextBox;
                BindingExpression binding = txt.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnViewModelPropertyChanged(e);
        }

        /// <summary>
        /// Both bindings take the DataContext captured at load time as a fixed source, so replacing
        /// the DataContext later does not redirect them. BoolToOpacityConverter maps IsLoading to
        /// the page's opacity, and NotConverter makes the page ignore input while IsLoading is
        /// true.
        /// </summary>
        private void BasePhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // setup loading binding
            var loadingOpacityBinding = new Binding("IsLoading");
            loadingOpacityBinding.Source = this.DataContext;
            loadingOpacityBinding.Converter = new BoolToOpacityConverter();
            this.SetBinding(OpacityProperty, loadingOpacityBinding);

            var loadingHitTestBinding = new Binding("IsLoading");
            loadingHitTestBinding.Source = this.DataContext;
            loadingHitTestBinding.Converter = new NotConverter();
            this.SetBinding(IsHitTestVisibleProperty, loadingHitTestBinding);
        }

        /// <summary>
        /// While locked, every back entry is removed first, so the back key cannot return to a page
        /// behind the lock. While loading, the press is cancelled so the user cannot leave
        /// mid-operation. Both checks may apply to the same press.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (App.AccountService.IsLocked)
            {
                while (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.RemoveBackEntry();
                }
            }

            if (App.AccountService.IsLoading)
            {
                e.Cancel = true;
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// A RemoveBackStack value of exactly "1" drops only the single most recent back entry,
        /// such as the page that navigated here. Any other value, or a missing key, leaves the
        /// stack as it is.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string removeBackStackKeyValue;
            if (this.NavigationContext.QueryString.TryGetValue("RemoveBackStack", out removeBackStackKeyValue)
                && string.Compare("1", removeBackStackKeyValue) == 0)
            {
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.RemoveBackEntry();
                }
            }

            // check if app is locked
            if (this.ApplicationBar != null)
            {
                this.ApplicationBar.IsVisible = !App.AccountService.IsLocked;
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Back navigation means this page is being removed, so its view model is cleaned up. When
        /// the app is locked, the first open popup whose child is a PinUnlockControl is told that
        /// its parent page is being left.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                _vm.Cleanup();
            }

            if (PassMate.App.AccountService.IsLocked)
            {
                var popupList = VisualTreeHelper.GetOpenPopups();
                if (popupList != null)
                {
                    var child = popupList.Where(p =>
                        {
                            var view = p.Child as PinUnlockControl;
                            if (view == null) return false;

                            return true;
                        }).Select(p => p.Child as PinUnlockControl).FirstOrDefault();

                    if (child != null)
                    {
                        child.ParentPageIsNavigatedFrom();
                    }
                }
            }
        }
    }
}
