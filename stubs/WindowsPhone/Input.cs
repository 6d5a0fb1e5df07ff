// Stand-in for the Windows Phone platform: System.Windows.Input (keys, focus, taps, input scopes).
using System;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public enum Key
    {
        Unknown,
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public enum InputScopeNameValue
    {
        Default,
        LogOnName,
        Password,
        Time
    }

    public static class FocusManager
    {
        private static Control _focused;

        public static object GetFocusedElement()
        {
            return _focused;
        }

        /// <summary>Moves the focus; the element that had it loses it (and a TwoWay Text binding updates its source).</summary>
        internal static void SetFocus(Control element)
        {
            if (_focused == element)
                return;
            var previous = _focused;
            _focused = element;
            if (previous == null)
                return;
            var binding = previous.GetBindingExpression(TextBox.TextProperty);
            if (binding != null && binding.IsTwoWay)
                binding.UpdateSource();
            previous.RaiseLostFocus();
        }
    }
}
