// Stand-in for the Windows Phone platform: System.Windows.Data (bindings and converters).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay,
        TwoWay
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path);
            PathText = path;
        }

        /// <summary>
        /// Only a path passed to the constructor is followed here. Setting Path alone leaves
        /// PathText empty, so the binding reads the source object itself, while the platform
        /// follows Path however it was set.
        /// </summary>
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal string PathText { get; set; }
    }

    /// <summary>A binding at work: source to target on PropertyChanged, target to source on UpdateSource.</summary>
    public class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly PropertyInfo _property;
        private readonly Binding _binding;
        private INotifyPropertyChanged _observed;

        internal BindingExpression(FrameworkElement target, string property, Binding binding)
        {
            _target = target;
            _property = target.GetType().GetProperty(property);
            _binding = binding;
        }

        internal bool IsTwoWay
        {
            get { return _binding.Mode == BindingMode.TwoWay; }
        }

        private string[] Steps
        {
            get { return string.IsNullOrEmpty(_binding.PathText) ? new string[0] : _binding.PathText.Split('.'); }
        }

        internal void Refresh()
        {
            var source = _binding.Source ?? _target.DataContext;
            Observe(source as INotifyPropertyChanged);
            if (source == null)
                return;
            object value = source;
            foreach (var step in Steps)
            {
                if (value == null)
                    return;
                value = value.GetType().GetProperty(step).GetValue(value);
            }
            if (_binding.Converter != null)
                value = _binding.Converter.Convert(value, _property.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            _property.SetValue(_target, XamlLoader.ConvertValue(value, _property.PropertyType));
        }

        public void UpdateSource()
        {
            var source = _binding.Source ?? _target.DataContext;
            var steps = Steps;
            if (_binding.Mode != BindingMode.TwoWay || source == null || steps.Length == 0)
                return;
            for (var i = 0; i < steps.Length - 1; i++)
                source = source.GetType().GetProperty(steps[i]).GetValue(source);
            var property = source.GetType().GetProperty(steps[steps.Length - 1]);
            var value = _property.GetValue(_target);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, property.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            try
            {
                property.SetValue(source, XamlLoader.ConvertValue(value, property.PropertyType));
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private void Observe(INotifyPropertyChanged source)
        {
            if (source == _observed)
                return;
            if (_observed != null)
                _observed.PropertyChanged -= Source_PropertyChanged;
            _observed = source;
            if (_observed != null)
                _observed.PropertyChanged += Source_PropertyChanged;
        }

        /// <summary>
        /// Only changes to the first property on the path refresh the target here. The platform
        /// also listens to each later object on a dotted path.
        /// </summary>
        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var steps = Steps;
            if (string.IsNullOrEmpty(e.PropertyName) || (steps.Length > 0 && steps[0] == e.PropertyName))
                Refresh();
        }
    }
}
