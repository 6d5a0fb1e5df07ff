// Stand-in for the phone itself: starts PassMate on the phone-platform stand-in and lets a person use it
// by typed commands (tap, type, back, switch, tombstone), printing the screen after each.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Phone
{
    internal static class Program
    {
        private static PassMate.App _app;
        private static PhoneApplicationService _service;
        private static string _tombstone;
        private static bool _closing;

        private static PhoneApplicationFrame Frame
        {
            get { return _app.RootFrame; }
        }

        private static int Main(string[] args)
        {
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Phone");
            Directory.CreateDirectory(data);
            _tombstone = Path.Combine(data, "tombstone.xml");
            try
            {
                Start(args.Length > 0 ? args[0] : null);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Command(line.Trim());
                    Print();
                }
                Close();
            }
            catch (AppEndedException)
            {
            }
            catch (Exception ex)
            {
                Console.WriteLine("the app crashed: " + ex);
                return 1;
            }
            return 0;
        }

        private static void Start(string deepLink)
        {
            var resumed = File.Exists(_tombstone) ? XElement.Load(_tombstone).Elements("page").ToList() : null;
            if (resumed != null)
                File.Delete(_tombstone);
            _app = new PassMate.App();
            _service = PhoneApplicationService.Current;
            if (resumed == null)
            {
                _service.RaiseLaunching();
                var manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
                var page = deepLink ?? "/" + (string)manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage");
                Input(() => Frame.Navigate(new Uri(page, UriKind.Relative)));
            }
            else
            {
                _service.StartupMode = StartupMode.Activate;
                _service.RaiseActivated();
                var pages = resumed.Select(Restore).ToList();
                Frame.BackStack.AddRange(pages.Take(pages.Count - 1));
                Input(() => Frame.Go(pages.Last(), NavigationMode.Back));
            }
            Print();
        }

        private static void Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : string.Empty;
            switch (words[0])
            {
                case "tap":
                    Input(() => Tap(rest));
                    break;
                case "type":
                    var target = rest.Split(new[] { ' ' }, 2);
                    Input(() => Type(target[0], target.Length > 1 ? target[1] : string.Empty));
                    break;
                case "back":
                    Input(Back);
                    if (_closing)
                        Close();
                    break;
                case "switch":
                    Input(Leave);
                    Input(() =>
                    {
                        _service.RaiseActivated();
                        Frame.Return();
                    });
                    break;
                case "tombstone":
                    Input(Leave);
                    Tombstone();
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0] + " (tap, type, back, switch, tombstone)");
                    break;
            }
        }

        /// <summary>Runs one input on the UI thread, then the queue until nothing is queued or outstanding, then a layout pass.</summary>
        private static void Input(Action action)
        {
            Frame.Dispatcher.BeginInvoke(action);
            Frame.Dispatcher.Run(Unhandled);
            foreach (var root in Shown())
                Frame.Dispatcher.BeginInvoke(root.RaiseLayoutUpdated);
            Frame.Dispatcher.Run(Unhandled);
        }

        private static void Unhandled(Exception ex)
        {
            if (ex is PhoneException)
                Console.WriteLine(ex.Message);
            else if (!_app.HandleException(ex))
                throw ex;
        }

        private static IEnumerable<FrameworkElement> Shown()
        {
            var page = Frame.CurrentPage;
            if (page == null)
                return Enumerable.Empty<FrameworkElement>();
            var popups = page.SelfAndDescendants().OfType<Popup>().Where(p => p.IsOpen).Select(p => (FrameworkElement)p.Child);
            return new FrameworkElement[] { page }.Concat(popups).ToList();
        }

        private static void Close()
        {
            Input(() => _service.RaiseClosing());
            Console.WriteLine("the app closed");
            throw new AppEndedException();
        }

        private static void Leave()
        {
            Frame.Leave();
            _service.RaiseDeactivated();
        }

        private static void Back()
        {
            var page = Frame.CurrentPage;
            var selector = GroupViewOpen();
            if (selector != null)
            {
                selector.CloseGroupView();
                return;
            }
            var e = new CancelEventArgs();
            page.BackKey(e);
            if (e.Cancel)
                return;
            if (Frame.CanGoBack)
                Frame.GoBack();
            else
                _closing = true;
        }

        // ---- the phone's own data: what it keeps of an app it ended ----

        private static void Tombstone()
        {
            var pages = Frame.BackStack.Select(entry => Save(entry.Source, entry.Page == null ? entry.State : entry.Page.State)).ToList();
            pages.Add(Save(Frame.Source, Frame.CurrentPage.State));
            new XElement("tombstone", pages).Save(_tombstone);
            Console.WriteLine("the phone ended the app");
            throw new AppEndedException();
        }

        private static XElement Save(Uri source, IDictionary<string, object> state)
        {
            var page = new XElement("page", new XAttribute("uri", source.OriginalString));
            foreach (var pair in state ?? new Dictionary<string, object>())
            {
                var entry = new XElement("state", new XAttribute("key", pair.Key));
                if (pair.Value != null)
                {
                    entry.Add(new XAttribute("type", pair.Value.GetType().AssemblyQualifiedName));
                    var document = new XDocument();
                    using (var writer = document.CreateWriter())
                        new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                    entry.Add(document.Root);
                }
                page.Add(entry);
            }
            return page;
        }

        private static JournalEntry Restore(XElement page)
        {
            var state = new Dictionary<string, object>();
            foreach (var entry in page.Elements("state"))
            {
                var type = (string)entry.Attribute("type");
                state[(string)entry.Attribute("key")] = type == null ? null
                    : new DataContractSerializer(System.Type.GetType(type, true)).ReadObject(entry.Elements().Single().CreateReader());
            }
            return new JournalEntry(new Uri((string)page.Attribute("uri"), UriKind.Relative), null, state);
        }

        // ---- taps and typing ----

        private static void Tap(string target)
        {
            var selector = GroupViewOpen();
            if (selector != null)
            {
                var tile = selector.GroupView.SelfAndDescendants().OfType<ContentPresenter>()
                    .FirstOrDefault(c => c.SelfAndDescendants().OfType<TextBlock>().Any(t => Matches(t.Text, target)));
                if (tile == null)
                    throw new PhoneException("no group " + target + " in the group view");
                selector.CloseGroupViewAt(tile.DataContext);
                return;
            }
            var bar = Frame.CurrentPage.ApplicationBar;
            if (bar != null && bar.IsVisible && Popup.Open.Count == 0)
            {
                var button = bar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => Matches(b.Text, target));
                if (button != null)
                {
                    FocusManager.SetFocus(null);
                    if (button.IsEnabled)
                        button.RaiseClick();
                    return;
                }
            }
            var screen = Screen();
            var panorama = screen.Elements.OfType<Panorama>()
                .SelectMany(p => p.Items.OfType<PanoramaItem>().Where(i => Matches(Convert.ToString(i.Header), target)).Select(i => new { p, i }))
                .FirstOrDefault();
            if (panorama != null)
            {
                panorama.p.Select(panorama.i);
                return;
            }
            var element = Named(screen.Root, target) ?? screen.Elements.FirstOrDefault(e => Matches(Shows(e), target)
                || (e is ButtonBase && Shows(e).Split(" | ").Any(part => Matches(part, target))));
            if (element == null)
                throw new PhoneException("nothing to tap called " + target);
            Touch(element);
        }

        private static void Touch(FrameworkElement element)
        {
            var chain = new List<FrameworkElement>();
            for (var e = element; e != null; e = e.Parent as FrameworkElement)
                chain.Add(e);
            foreach (var e in chain.Where(e => e.GestureListener != null))
                e.GestureListener.RaiseGestureBegin(e);
            var textBox = element as TextBox;
            FocusManager.SetFocus(textBox);
            var button = chain.OfType<ButtonBase>().FirstOrDefault();
            if (button != null)
            {
                if (button.IsEnabled)
                    button.OnClick();
                return;
            }
            var row = chain.OfType<ContentPresenter>().FirstOrDefault(c => c.Parent is LongListSelector);
            if (row != null)
            {
                var selector = (LongListSelector)row.Parent;
                if (selector.Headers.ContainsKey(row))
                {
                    selector.OpenGroupView();
                    return;
                }
                selector.SelectedItem = row.DataContext;
                if (selector.GestureListener != null)
                    selector.GestureListener.RaiseTap(selector);
                return;
            }
            element.RaiseTap();
            foreach (var e in chain.Where(e => e.GestureListener != null))
                e.GestureListener.RaiseTap(e);
        }

        private static void Type(string target, string text)
        {
            var screen = Screen();
            int number;
            var box = (int.TryParse(target, out number) ? screen.Elements.OfType<TextBox>().ElementAtOrDefault(number - 1) : Named(screen.Root, target)) as TextBox;
            if (box == null)
                throw new PhoneException("no text box " + target);
            box.Focus();
            if (box.Text.Length > 0)
            {
                box.Text = string.Empty;
                // Every keystroke is raised as Key.Unknown, unlike the phone, which reports the
                // key pressed. Handlers reacting to Enter never see it here.
                box.RaiseKeyUp(new KeyEventArgs(Key.Unknown));
            }
            foreach (var c in text)
            {
                box.Text += c;
                box.RaiseKeyUp(new KeyEventArgs(Key.Unknown));
            }
        }

        private static FrameworkElement Named(FrameworkElement root, string name)
        {
            return root.SelfAndDescendants().FirstOrDefault(e => e.Name == name);
        }

        private static bool Matches(string shown, string target)
        {
            return shown != null && string.Equals(shown.Trim(), target.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static LongListSelector GroupViewOpen()
        {
            var page = Frame.CurrentPage;
            return page == null ? null : page.SelfAndDescendants().OfType<LongListSelector>().FirstOrDefault(s => s.GroupView != null);
        }

        // ---- the screen ----

        private sealed class View
        {
            public FrameworkElement Root;
            public readonly List<FrameworkElement> Elements = new List<FrameworkElement>();
            public readonly List<string> Lines = new List<string>();
        }

        private static View Screen()
        {
            var view = new View();
            var page = Frame.CurrentPage;
            if (page == null)
                return view;
            var selector = GroupViewOpen();
            var popup = page.SelfAndDescendants().OfType<Popup>().FirstOrDefault(p => p.IsOpen && p.Child != null);
            view.Root = selector != null ? selector.GroupView : popup != null ? (FrameworkElement)popup.Child : page;
            Render(view.Root, view);
            return view;
        }

        private static void Print()
        {
            var page = Frame.CurrentPage;
            if (page == null)
                return;
            var view = Screen();
            var locked = view.Root != page && !(view.Root is ItemsControl);
            Console.WriteLine("=== " + Frame.Source.OriginalString + (locked ? " (locked)" : view.Root is ItemsControl ? " (group view)" : "") + " ===");
            foreach (var line in view.Lines)
                Console.WriteLine(line);
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible && view.Root == page)
                Console.WriteLine("app bar" + (bar.Mode == ApplicationBarMode.Minimized ? " (minimized)" : "") + ": "
                    + string.Join(" ", bar.Buttons.OfType<ApplicationBarIconButton>().Select(b => "[" + b.Text + (b.IsEnabled ? "" : " (disabled)") + "]")));
            Console.WriteLine();
        }

        private static void Render(FrameworkElement element, View view)
        {
            if (element.Visibility == Visibility.Collapsed || element.Opacity == 0 || element is Popup)
                return;
            view.Elements.Add(element);
            var textBlock = element as TextBlock;
            var textBox = element as TextBox;
            var button = element as ButtonBase;
            var image = element as Image;
            var panorama = element as Panorama;
            var selector = element as LongListSelector;
            if (textBlock != null && textBlock.Text.Length > 0)
                view.Lines.AddRange(textBlock.Text.Split('\n'));
            else if (textBox != null)
                view.Lines.Add("[" + view.Elements.OfType<TextBox>().Count() + "] " + textBox.Text);
            else if (button != null)
                view.Lines.Add((button is HyperlinkButton ? "<" + Shows(button) + ">" : "(" + Shows(button) + ")") + (button.IsEnabled ? "" : " (disabled)"));
            else if (image != null && Shows(image) != null)
                view.Lines.Add("image " + Shows(image));
            else if (panorama != null)
            {
                if (panorama.Title != null)
                    view.Lines.Add(panorama.Title.ToString());
                view.Lines.Add(string.Join(" ", panorama.Items.OfType<PanoramaItem>().Select(i => i == panorama.SelectedItem ? "[" + i.Header + "]" : Convert.ToString(i.Header))));
                Render((FrameworkElement)panorama.SelectedItem, view);
            }
            else if (selector != null)
            {
                foreach (var row in selector.VisualChildren)
                {
                    var first = view.Lines.Count;
                    Render(row, view);
                    if (selector.Headers.ContainsKey((ContentPresenter)row))
                        for (var i = first; i < view.Lines.Count; i++)
                            view.Lines[i] = "-- " + view.Lines[i] + " --";
                }
            }
            else
                foreach (var child in element.VisualChildren.ToList())
                    Render(child, view);
        }

        /// <summary>The text an element shows: a text, a button's content, an image's source.</summary>
        private static string Shows(FrameworkElement element)
        {
            var textBlock = element as TextBlock;
            if (textBlock != null)
                return textBlock.Text;
            var textBox = element as TextBox;
            if (textBox != null)
                return textBox.Text;
            var image = element as Image;
            if (image != null)
            {
                var bitmap = image.Source as BitmapImage;
                return bitmap == null || bitmap.UriSource == null ? null : bitmap.UriSource.OriginalString;
            }
            var button = element as ButtonBase;
            if (button == null)
                return null;
            if (!(button.Content is FrameworkElement))
                return Convert.ToString(button.Content);
            var inner = new View();
            Render((FrameworkElement)button.Content, inner);
            return string.Join(" | ", inner.Lines);
        }

        private sealed class AppEndedException : Exception
        {
        }

        private sealed class PhoneException : Exception
        {
            public PhoneException(string message)
                : base(message)
            {
            }
        }
    }
}
