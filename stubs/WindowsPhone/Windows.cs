// Stand-in for the Windows Phone platform: the core of System.Windows (element tree, resources, application).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public sealed class PropertyPath
    {
        /// <summary>
        /// The argument is dropped and no Path is kept, unlike Silverlight's PropertyPath, which
        /// exposes the path it was given.
        /// </summary>
        public PropertyPath(object parameter)
        {
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = new DependencyProperty("Opacity");
        public static readonly DependencyProperty IsHitTestVisibleProperty = new DependencyProperty("IsHitTestVisible");

        public UIElement()
        {
            Opacity = 1.0;
            IsHitTestVisible = true;
        }

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public bool IsHitTestVisible { get; set; }
        public Projection Projection { get; set; }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler LostFocus;

        internal Microsoft.Phone.Controls.GestureListener GestureListener { get; set; }

        internal void RaiseTap()
        {
            if (Tap != null)
                Tap(this, new System.Windows.Input.GestureEventArgs());
        }

        internal void RaiseKeyUp(KeyEventArgs e)
        {
            if (KeyUp != null)
                KeyUp(this, e);
        }

        internal void RaiseLostFocus()
        {
            if (LostFocus != null)
                LostFocus(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private bool _hasDataContext;
        private ResourceDictionary _resources;
        internal readonly Dictionary<string, BindingExpression> Bindings = new Dictionary<string, BindingExpression>();
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public DependencyObject Parent { get; internal set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        public object DataContext
        {
            get
            {
                if (_hasDataContext)
                    return _dataContext;
                var parent = Parent as FrameworkElement;
                return parent == null ? null : parent.DataContext;
            }
            set
            {
                _dataContext = value;
                _hasDataContext = true;
                RefreshBindings();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                    _resources = new ResourceDictionary { Owner = this };
                return _resources;
            }
            set
            {
                _resources = value;
                _resources.Owner = this;
            }
        }

        internal bool HasResource(object key)
        {
            return _resources != null && _resources.ContainsKey(key);
        }

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent as FrameworkElement)
            {
                if (element.NameScope != null)
                {
                    object found;
                    return element.NameScope.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp.Name, binding);
            Bindings[dp.Name] = expression;
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return Bindings.TryGetValue(dp.Name, out expression) ? expression : null;
        }

        internal virtual IEnumerable<FrameworkElement> VisualChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal void AdoptChild(FrameworkElement child)
        {
            if (child == null)
                return;
            child.Parent = this;
            if (!child._hasDataContext)
                child.RefreshBindings();
        }

        internal void RefreshBindings()
        {
            foreach (var binding in Bindings.Values.ToList())
                binding.Refresh();
            foreach (var child in VisualChildren.ToList())
                if (!child._hasDataContext)
                    child.RefreshBindings();
        }

        internal IEnumerable<FrameworkElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in VisualChildren.ToList())
                foreach (var element in child.SelfAndDescendants())
                    yield return element;
        }

        internal void RaiseLoaded()
        {
            foreach (var element in SelfAndDescendants().ToList())
            {
                foreach (var binding in element.Bindings.Values.ToList())
                    binding.Refresh();
                if (element.Loaded != null)
                    element.Loaded(element, new RoutedEventArgs());
            }
        }

        internal void RaiseUnloaded()
        {
            foreach (var element in SelfAndDescendants().ToList())
                if (element.Unloaded != null)
                    element.Unloaded(element, new RoutedEventArgs());
        }

        internal void RaiseLayoutUpdated()
        {
            foreach (var element in SelfAndDescendants().ToList())
                if (element.LayoutUpdated != null)
                    element.LayoutUpdated(element, EventArgs.Empty);
        }
    }

    public sealed class Style
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate
    {
        internal Func<FrameworkElement> Build;

        public DependencyObject LoadContent()
        {
            return Build();
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        internal FrameworkElement Owner;
        internal ResourceDictionary Fallback;

        public new object this[object key]
        {
            // A key missing here goes on to the fallback, then the owner's ancestors, then the
            // application resources or the dark theme, ending in null; Silverlight's
            // ResourceDictionary indexer looks only in itself and its merged dictionaries, leaving
            // the tree walk to resource look-up.
            get
            {
                object value;
                if (TryGetValue(key, out value))
                    return value;
                if (Fallback != null)
                    return Fallback[key];
                if (this == Theme.Dark)
                    return null;
                for (var parent = Owner == null ? null : Owner.Parent as FrameworkElement; parent != null; parent = parent.Parent as FrameworkElement)
                    if (parent.HasResource(key))
                        return parent.Resources[key];
                return Application.Current == null ? Theme.Dark[key] : Application.Current.Resources[key];
            }
            set
            {
                base[key] = value;
            }
        }
    }

    /// <summary>The phone's dark theme resources, where every resource look-up ends.</summary>
    internal static class Theme
    {
        /// <summary>
        /// Holds only these four of the phone's theme resources; any other key looked up here gives
        /// null.
        /// </summary>
        internal static readonly ResourceDictionary Dark = new ResourceDictionary
        {
            { "PhoneLightThemeVisibility", Visibility.Collapsed },
            { "PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2)) },
            { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F)) },
            { "PhoneDisabledBrush", new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF)) },
        };
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary { Fallback = Theme.Dark };
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
            SynchronizationContext.SetSynchronizationContext(Dispatcher.UI.Context);
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Hands an exception that escaped a handler to UnhandledException; false when nobody handled it.</summary>
        internal bool HandleException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex);
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        /// <summary>
        /// Setting this has no effect in this stub; on the phone it turns on the on-screen
        /// frame-rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}
