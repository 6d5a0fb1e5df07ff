// Stand-in for the Windows Phone platform: System.Windows.Navigation (navigation events and the page's view of the frame).
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri, object content, NavigationMode mode)
        {
            Uri = uri;
            Content = content;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public object Content { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool Cancel { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, PhoneApplicationPage page, IDictionary<string, object> state)
        {
            Source = source;
            Page = page;
            State = state;
        }

        public Uri Source { get; private set; }
        internal PhoneApplicationPage Page { get; private set; }
        internal IDictionary<string, object> State { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            QueryString = new Dictionary<string, string>();
            var text = uri.OriginalString;
            var query = text.IndexOf('?');
            if (query < 0)
                return;
            foreach (var pair in text.Substring(query + 1).Split('&'))
            {
                var equals = pair.IndexOf('=');
                if (equals > 0)
                    QueryString[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public Uri CurrentSource
        {
            get { return _frame.Source; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _frame.RemoveBackEntry();
        }
    }
}
