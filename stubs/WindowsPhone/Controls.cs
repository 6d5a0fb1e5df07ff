// Stand-in for the Windows Phone platform: System.Windows.Controls (the controls the views are made of).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }
        public Brush Background { get; set; }

        /// <summary>
        /// Focus always moves here and returns true, even when IsEnabled is false. On the platform,
        /// a control that cannot take focus stays unfocused and Focus returns false.
        /// </summary>
        public bool Focus()
        {
            FocusManager.SetFocus(this);
            return true;
        }

        /// <summary>The element's single child for controls that hold one; used by the content-holding controls.</summary>
        internal static IEnumerable<FrameworkElement> One(object child)
        {
            var element = child as FrameworkElement;
            return element == null ? Enumerable.Empty<FrameworkElement>() : new[] { element };
        }
    }

    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                AdoptChild(value as FrameworkElement);
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return One(_content); }
        }
    }

    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set
            {
                _content = value;
                AdoptChild(value as FrameworkElement);
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return One(_content); }
        }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.AdoptChild(item as FrameworkElement);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        private UIElement _child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                _child = value;
                AdoptChild(value as FrameworkElement);
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Control.One(_child); }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = new DependencyProperty("Text");

        public TextBox()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }
        public InputScopeNameValue InputScope { get; set; }

        /// <summary>
        /// Select does nothing in this stub. On the platform it selects the given range of the
        /// box's text.
        /// </summary>
        public void Select(int start, int length)
        {
        }
    }

    public class PasswordBox : Control
    {
        public PasswordBox()
        {
            PasswordChar = '\u25CF';
        }

        public char PasswordChar { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class ContentPresenter : FrameworkElement
    {
        internal FrameworkElement Child;

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Control.One(Child); }
        }
    }

    public class ItemsPresenter : FrameworkElement
    {
        internal readonly StackPanel Panel = new StackPanel();

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return new[] { Panel }; }
        }
    }

    public sealed class ItemCollection : Collection<object>
    {
    }

    public sealed class ItemContainerGenerator
    {
        internal readonly Dictionary<object, DependencyObject> Containers = new Dictionary<object, DependencyObject>();

        public DependencyObject ContainerFromItem(object item)
        {
            DependencyObject container;
            return item != null && Containers.TryGetValue(item, out container) ? container : null;
        }
    }

    /// <summary>Lays its items out as the phone does: ItemsPresenter, panel, a ContentPresenter per item holding the template.</summary>
    public class ItemsControl : Control
    {
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;
        private readonly ItemsPresenter _presenter = new ItemsPresenter();

        public ItemsControl()
        {
            Items = new ItemCollection();
            ItemContainerGenerator = new ItemContainerGenerator();
            AdoptChild(_presenter);
        }

        public ItemCollection Items { get; private set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                Follow(_itemsSource, value, ItemsSource_CollectionChanged);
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

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return new[] { _presenter }; }
        }

        /// <summary>Stops following the old items source's changes and follows the new one's.</summary>
        internal static void Follow(IEnumerable old, IEnumerable value, NotifyCollectionChangedEventHandler changed)
        {
            var observable = old as INotifyCollectionChanged;
            if (observable != null)
                observable.CollectionChanged -= changed;
            observable = value as INotifyCollectionChanged;
            if (observable != null)
                observable.CollectionChanged += changed;
        }

        internal static ContentPresenter Present(object item, DataTemplate template)
        {
            var container = new ContentPresenter();
            container.DataContext = item;
            container.Child = template == null ? new TextBlock { Text = Convert.ToString(item) } : (FrameworkElement)template.LoadContent();
            container.AdoptChild(container.Child);
            return container;
        }

        private void Generate()
        {
            // Setting ItemsSource to null leaves the old items and containers in place here, while
            // the platform empties the control.
            if (_itemsSource == null)
                return;
            Items.Clear();
            ItemContainerGenerator.Containers.Clear();
            _presenter.Panel.Children.Clear();
            foreach (var item in _itemsSource)
            {
                Items.Add(item);
                var container = Present(item, _itemTemplate);
                ItemContainerGenerator.Containers[item] = container;
                _presenter.Panel.Children.Add(container);
            }
        }

        /// <summary>
        /// Any change to the source rebuilds every container, so ContainerFromItem returns new
        /// objects afterwards. The platform creates or removes only the containers of the changed
        /// items.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Generate();
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void NavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    using System.Windows.Controls;

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();
        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set
            {
                _child = value;
                AdoptChild(value as FrameworkElement);
            }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value)
                    return;
                _isOpen = value;
                var child = _child as FrameworkElement;
                if (_isOpen)
                {
                    Open.Insert(0, this);
                    if (child != null)
                        child.RaiseLoaded();
                }
                else
                {
                    Open.Remove(this);
                    if (child != null)
                        child.RaiseUnloaded();
                }
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Control.One(_child); }
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        internal override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null)
                return;
            DependencyObject element = this;
            while (element != null && !(element is Page))
                element = ((FrameworkElement)element).Parent;
            if (element != null)
                ((Page)element).NavigationService.Navigate(NavigateUri);
        }
    }
}
