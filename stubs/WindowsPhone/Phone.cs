// Stand-in for the Windows Phone platform: Microsoft.Phone.Controls (frame, pages, panorama) and the toolkit's
// LongListSelector and gestures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>Navigates by URI, keeps the back stack of page instances and calls the pages in the phone's order.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        internal static readonly Uri External = new Uri("app://external/");
        internal readonly List<JournalEntry> BackStack = new List<JournalEntry>();

        public event NavigatingCancelEventHandler Navigating;
        public event NavigatedEventHandler Navigated;
        /// <summary>
        /// This event is never raised in this stub: a failed page creation throws out of the queued
        /// navigation instead. The phone reports such failures through this event.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri Source
        {
            get { return CurrentPage == null ? null : CurrentPage.Source; }
            set { Navigate(value); }
        }

        public bool CanGoBack
        {
            get { return BackStack.Count > 0; }
        }

        internal PhoneApplicationPage CurrentPage
        {
            get { return Content as PhoneApplicationPage; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(new JournalEntry(source, null, null), NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // With an empty back stack, GoBack does nothing here, whereas the phone throws
                // InvalidOperationException.
                if (CanGoBack)
                    Go(BackStack[BackStack.Count - 1], NavigationMode.Back);
            });
        }

        public JournalEntry RemoveBackEntry()
        {
            if (BackStack.Count == 0)
                return null;
            var entry = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            return entry;
        }

        internal void Go(JournalEntry target, NavigationMode mode)
        {
            var navigating = new NavigatingCancelEventArgs(target.Source, mode);
            if (Navigating != null)
                Navigating(this, navigating);
            var old = CurrentPage;
            if (!navigating.Cancel && old != null)
                old.NavigatingFrom(navigating);
            if (navigating.Cancel)
                return;

            BackStack.Remove(target);
            var page = target.Page ?? CreatePage(target);
            if (old != null && mode != NavigationMode.Back)
                BackStack.Add(new JournalEntry(old.Source, old, old.State));

            var args = new NavigationEventArgs(target.Source, page, mode);
            if (old != null)
                old.NavigatedFrom(args);
            FocusManager.SetFocus(null);
            page.Source = target.Source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(target.Source);
            Content = page;
            if (Navigated != null)
                Navigated(this, args);
            page.NavigatedTo(args);
            if (old != null)
                old.RaiseUnloaded();
            page.RaiseLoaded();
        }

        private static PhoneApplicationPage CreatePage(JournalEntry target)
        {
            var path = target.Source.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(XamlLoader.ClassOf(assembly, path), true));
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            if (target.State != null)
                foreach (var pair in target.State)
                    page.State[pair.Key] = pair.Value;
            return page;
        }

        /// <summary>Leaving the app: the current page is navigated from, to app://external/.</summary>
        internal void Leave()
        {
            var page = CurrentPage;
            if (page == null)
                return;
            page.NavigatingFrom(new NavigatingCancelEventArgs(External, NavigationMode.New));
            page.NavigatedFrom(new NavigationEventArgs(External, null, NavigationMode.New));
        }

        /// <summary>Coming back to the app kept in memory: the current page is navigated to again.</summary>
        internal void Return()
        {
            var page = CurrentPage;
            if (page != null)
                page.NavigatedTo(new NavigationEventArgs(page.Source, page, NavigationMode.Back));
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
        }

        public IApplicationBar ApplicationBar { get; set; }
        /// <summary>
        /// State can be read and written at any time in this stub. The phone throws when a page
        /// touches State outside its OnNavigatedTo to OnNavigatedFrom span, for example in its
        /// constructor.
        /// </summary>
        public IDictionary<string, object> State { get; private set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        internal Uri Source { get; set; }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
                BackKeyPress(this, e);
        }

        internal void BackKey(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Panorama : ItemsControl
    {
        private object _selectedItem;

        public object Title { get; set; }

        public object SelectedItem
        {
            get { return _selectedItem ?? Items.FirstOrDefault(); }
        }

        public object DefaultItem
        {
            get { return SelectedItem; }
            set { _selectedItem = value; }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Items.OfType<FrameworkElement>(); }
        }

        internal void Add(PanoramaItem item)
        {
            Items.Add(item);
            AdoptChild(item);
        }

        /// <summary>The phone's swipe: brings the item into view.</summary>
        internal void Select(PanoramaItem item)
        {
            var previous = SelectedItem;
            if (previous == item)
                return;
            _selectedItem = item;
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(new[] { previous }, new[] { item }));
        }
    }

    public class GroupViewOpenedEventArgs : EventArgs
    {
        internal GroupViewOpenedEventArgs(ItemsControl itemsControl)
        {
            ItemsControl = itemsControl;
        }

        public ItemsControl ItemsControl { get; private set; }
    }

    public class GroupViewClosingEventArgs : EventArgs
    {
        internal GroupViewClosingEventArgs(ItemsControl itemsControl, object selectedGroup)
        {
            ItemsControl = itemsControl;
            SelectedGroup = selectedGroup;
        }

        public ItemsControl ItemsControl { get; private set; }
        public object SelectedGroup { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>The toolkit's grouped list: a header per group that has items, then its items; a group view of every group.</summary>
    public class LongListSelector : Control
    {
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;
        private DataTemplate _groupHeaderTemplate;
        private object _topGroup;
        internal readonly List<ContentPresenter> Rows = new List<ContentPresenter>();
        internal readonly Dictionary<ContentPresenter, object> Headers = new Dictionary<ContentPresenter, object>();

        public object SelectedItem { get; set; }
        public DataTemplate GroupItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                ItemsControl.Follow(_itemsSource, value, ItemsSource_CollectionChanged);
                _itemsSource = value;
                Generate();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set
            {
                _itemTemplate = value;
                Generate();
            }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return _groupHeaderTemplate; }
            set
            {
                _groupHeaderTemplate = value;
                Generate();
            }
        }

        public event EventHandler<GroupViewOpenedEventArgs> GroupViewOpened;
        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        internal ItemsControl GroupView { get; private set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get
            {
                var top = Rows.FindIndex(row => Headers.ContainsKey(row) && Headers[row] == _topGroup);
                return Rows.Skip(Math.Max(top, 0));
            }
        }

        public void ScrollToGroup(object group)
        {
            if (Headers.ContainsValue(group))
                _topGroup = group;
        }

        public void CloseGroupView()
        {
            GroupView = null;
        }

        internal void OpenGroupView()
        {
            GroupView = new ItemsControl { ItemTemplate = GroupItemTemplate, ItemsSource = _itemsSource.Cast<object>().ToList() };
            AdoptChild(GroupView);
            if (GroupViewOpened != null)
                GroupViewOpened(this, new GroupViewOpenedEventArgs(GroupView));
        }

        internal void CloseGroupViewAt(object group)
        {
            var e = new GroupViewClosingEventArgs(GroupView, group);
            if (GroupViewClosing != null)
                GroupViewClosing(this, e);
            if (e.Cancel)
                return;
            ScrollToGroup(group);
            CloseGroupView();
        }

        private void Generate()
        {
            Rows.Clear();
            Headers.Clear();
            if (_itemsSource == null)
                return;
            foreach (var group in _itemsSource)
            {
                var items = ((IEnumerable)group).Cast<object>().ToList();
                if (items.Count == 0)
                    continue;
                var header = ItemsControl.Present(group, _groupHeaderTemplate);
                Headers[header] = group;
                Rows.Add(header);
                foreach (var item in items)
                    Rows.Add(ItemsControl.Present(item, _itemTemplate));
            }
            foreach (var row in Rows)
                AdoptChild(row);
            if (!Headers.ContainsValue(_topGroup))
                _topGroup = null;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Generate();
        }
    }

    public class GestureEventArgs : EventArgs
    {
    }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> GestureBegin;

        internal void RaiseGestureBegin(object sender)
        {
            if (GestureBegin != null)
                GestureBegin(sender, new GestureEventArgs());
        }

        internal void RaiseTap(object sender)
        {
            if (Tap != null)
                Tap(sender, new GestureEventArgs());
        }
    }

    public static class GestureService
    {
        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            ((UIElement)obj).GestureListener = value;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            // Buttons accepts any number of entries here. The phone allows at most four icon
            // buttons and throws on a fifth.
            Buttons = new ArrayList();
        }

        public bool IsVisible { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public IList Buttons { get; private set; }
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
            IsEnabled = true;
        }

        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// RaiseClick fires even when IsEnabled is false, while the phone ignores taps on a
        /// disabled button.
        /// </summary>
        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public enum StartupMode
    {
        Launch,
        Activate
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public StartupMode StartupMode { get; internal set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }
}
