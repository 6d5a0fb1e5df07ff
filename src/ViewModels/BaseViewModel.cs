/*
 * Base for view models that mirror an IAccountService: it raises its own IsLocked notification
 * when the service reports that property, and tracks an IsLoading flag from the service's Loading
 * and LoadingComplete events. Subclasses react through OnLoading and OnLoadingComplete. Cleanup
 * unhooks all three handlers, so it has to be called before dropping a view model or the service
 * keeps it reachable through its events.
 */
using System;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using PassMate.Services;

namespace PassMate.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel(IAccountService service)
        {
            Service = service;

            this.IsLoading = false;

            // With a null service no events are wired, so IsLoading stays false.
            if (Service != null)
            {
                Service.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Service_PropertyChanged);
                Service.Loading += new EventHandler(Service_Loading);
                Service.LoadingComplete += new EventHandler(Service_LoadingComplete);
            }
        }
        protected IAccountService Service { get; private set; }

        public virtual void Cleanup()
        {
            // New delegate instances unsubscribe the originals because delegates compare by target
            // and method.
            Service.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Service_PropertyChanged);
            Service.Loading -= new EventHandler(Service_Loading);
            Service.LoadingComplete -= new EventHandler(Service_LoadingComplete);
        }

        public bool IsLocked { get { return Service.IsLocked; } }

        public bool IsLoading { get; private set; }

        private void Service_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLocked is forwarded; other service property changes are ignored.
            if (string.Compare("IsLocked", e.PropertyName) == 0)
            {
                NotifyPropertyChanged("IsLocked");
            }
        }

        private void Service_LoadingComplete(object sender, EventArgs e)
        {
            this.IsLoading = false;

            NotifyPropertyChanged("IsLoading");

            OnLoadingComplete();
        }

        /// <summary>
        /// The flag is set before notifying so listeners read the new value, and the subclass hook
        /// runs last; LoadingComplete follows the same order.
        /// </summary>
        private void Service_Loading(object sender, EventArgs e)
        {
            this.IsLoading = true;

            NotifyPropertyChanged("IsLoading");

            OnLoading();
        }

        protected virtual void OnLoading()
        {
        }

        protected virtual void OnLoadingComplete()
        {
        }

        #region INotifyPropertyChanged method
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
