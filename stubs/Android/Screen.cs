// Stand-in for the Android screen and the Xamarin.Forms renderers: the page on top is printed
// as text, one line an element, and typed commands from standard input stand in for touches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Gcm;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        /// <summary>
        /// One shown element: what a command finds it by (its field name or text) and its line.
        /// </summary>
        class Shown
        {
            public object Element;
            public string Name;
            public string Text;
            public string Line;
        }

        /// <summary>
        /// The main thread's loop: posted work, and the async operations still running
        /// that were started on it.
        /// </summary>
        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Screen.Post(() => d(state)); }
            public override void OperationStarted() { Interlocked.Increment(ref operations); }
            public override void OperationCompleted() { Interlocked.Decrement(ref operations); }
        }

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        static readonly List<string> opened = new List<string>();
        static readonly object subscriber = new object();
        static int operations;
        static int mainThread;
        static Application application;
        static readonly HashSet<Element> watched = new HashSet<Element>();
        static List<Page> chain = new List<Page>();
        static List<Shown> shown = new List<Shown>();

        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThread; } }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        public static void Open(Uri uri)
        {
            lock (opened) opened.Add(uri.ToString());
        }

        public static void Load(Application app)
        {
            application = app;
        }

        /// <summary>
        /// Starts the app on this thread, then reads commands till the input ends or says quit.
        /// </summary>
        public static void Run(Action start)
        {
            mainThread = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", (page, args) =>
            {
                CheckThread();
                lock (alerts) alerts.Add(args);
            });
            Execute(start);
            Print();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line.Trim());
                Execute(() => Command(line.Trim()));
                Print();
            }
        }

        static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e));
            }
        }

        /// <summary>
        /// Runs posted work till nothing is posted or running for a while; work that waits for
        /// an open alert waits for the user.
        /// </summary>
        static void WaitQuiet()
        {
            var quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 150)
            {
                Action action;
                if (queue.TryTake(out action, 10))
                    Execute(action);
                else if (Volatile.Read(ref operations) == 0 || AlertOpen())
                    continue;
                quiet.Restart();
            }
        }

        /// <summary>
        /// As Android's views do, a shown element and an alert refuse any thread but the main one.
        /// </summary>
        static void Watch(Element element)
        {
            if (watched.Add(element))
                element.PropertyChanged += (sender, e) => CheckThread();
            foreach (var child in ((IElementController)element).LogicalChildren)
                Watch(child);
        }

        static void CheckThread()
        {
            // Android throws CalledFromWrongThreadException here; this stub throws
            // InvalidOperationException with the same message, so a catch written for the Android
            // type would not match.
            if (!IsMainThread)
                throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }

        static bool AlertOpen()
        {
            lock (alerts) return alerts.Count > 0;
        }

        /// <summary>
        /// The pages shown: the top of the modal stack, then each container's current page.
        /// </summary>
        static List<Page> Chain()
        {
            var pages = new List<Page>();
            if (application == null || application.MainPage == null)
                return pages;
            var modals = application.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            while (page != null)
            {
                pages.Add(page);
                var container = page as IPageContainer<Page>;
                page = container == null ? null : container.CurrentPage;
            }
            return pages;
        }

        /// <summary>
        /// Tells pages that left the screen and pages that came on it, as a renderer does, till
        /// the app settles; then prints the screen.
        /// </summary>
        static void Print()
        {
            WaitQuiet();
            var now = Chain();
            while (!now.SequenceEqual(chain))
            {
                foreach (var page in chain.AsEnumerable().Reverse().Where(p => !now.Contains(p)))
                    page.SendDisappearing();
                foreach (var page in now)
                {
                    page.IsPlatformEnabled = true;
                    Watch(page);
                }
                chain = now;
                foreach (var page in now)
                    page.SendAppearing();
                WaitQuiet();
                now = Chain();
            }
            shown = new List<Shown>();
            var leaf = chain.LastOrDefault();
            if (leaf == null)
                return;
            var lines = new List<string> { "== " + leaf.GetType().Name + (string.IsNullOrEmpty(leaf.Title) ? "" : ": " + leaf.Title) + " ==" };
            foreach (var tabs in chain.OfType<TabbedPage>())
                lines.Add("tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                Add(item, null, item.Text, "toolbar: " + item.Text);
            var names = Names(leaf);
            var content = leaf as ContentPage;
            if (content != null)
                Describe(content.Content, names);
            lines.AddRange(shown.Select(s => s.Line));
            lock (alerts)
                lines.AddRange(alerts.Select(a => "alert: " + Join(" | ", a.Title, a.Message) + " [" + (a.Accept ?? a.Cancel) + "]"));
            lock (opened)
            {
                lines.AddRange(opened.Select(u => "opened: " + u));
                opened.Clear();
            }
            // A blank line ends each screen.
            Console.WriteLine(string.Join(Environment.NewLine, lines) + Environment.NewLine);
        }

        static string Join(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// The page's fields that hold its elements, by element: x:Name fields among them.
        /// </summary>
        static Dictionary<object, string> Names(Page page)
        {
            var names = new Dictionary<object, string>();
            for (var type = page.GetType(); type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(page);
                    if ((value is Element) && !names.ContainsKey(value))
                        names[value] = field.Name;
                }
            return names;
        }

        static void Add(object element, string name, string text, string line)
        {
            shown.Add(new Shown { Element = element, Name = name, Text = text, Line = line });
        }

        static void Describe(View view, Dictionary<object, string> names)
        {
            if (view == null || !view.IsVisible)
                return;
            string name;
            names.TryGetValue(view, out name);
            // ScrollView, Frame and ContentView derive from Layout but not Layout<View>, so their
            // content is neither printed nor reachable by commands here, unlike the Android
            // renderers, which show it.
            var layout = view as Layout<View>;
            if (layout != null)
            {
                foreach (var child in layout.Children)
                    Describe(child, names);
                return;
            }
            var list = view as ListView;
            if (list != null)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    var text = Text(cells[i]);
                    Add(list, name, text, (name ?? "list") + " " + (i + 1) + ": " + text);
                }
                return;
            }
            var table = view as TableView;
            if (table != null)
            {
                foreach (var section in table.Root)
                    foreach (var cell in section)
                    {
                        if (cell is ViewCell)
                        {
                            Describe(((ViewCell)cell).View, names);
                            continue;
                        }
                        string cellName;
                        names.TryGetValue(cell, out cellName);
                        var text = Text(cell);
                        Add(cell, cellName, text, (cellName == null ? "" : cellName + ": ") + text);
                    }
                return;
            }
            var plain = Text(view);
            if (plain != null)
                Add(view, name, plain, (name == null ? "" : name + ": ") + plain);
        }

        /// <summary>
        /// What a cell shows, on one line.
        /// </summary>
        static string Text(Cell cell)
        {
            var textCell = cell as TextCell;
            if (textCell != null)
                return Join(" | ", textCell.Text, textCell.Detail);
            var switchCell = cell as SwitchCell;
            if (switchCell != null)
                return switchCell.Text + ": " + (switchCell.On ? "on" : "off");
            var entryCell = cell as EntryCell;
            if (entryCell != null)
                return entryCell.Label + ": [" + entryCell.Placeholder + "] " + entryCell.Text;
            var viewCell = cell as ViewCell;
            if (viewCell != null)
            {
                var outer = shown;
                shown = new List<Shown>();
                Describe(viewCell.View, new Dictionary<object, string>());
                var text = string.Join(" | ", shown.Select(s => s.Line));
                shown = outer;
                return text;
            }
            return cell.GetType().Name;
        }

        /// <summary>
        /// What a view shows, or null for one that shows nothing.
        /// </summary>
        static string Text(View view)
        {
            var label = view as Label;
            if (label != null)
                return label.Text;
            var entry = view as Entry;
            if (entry != null)
                return "[" + entry.Placeholder + "] " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text);
            var search = view as SearchBar;
            if (search != null)
                return "[" + search.Placeholder + "] " + search.Text;
            var button = view as Button;
            if (button != null)
                return "(" + button.Text + ")" + (button.IsEnabled ? "" : " disabled");
            var image = view as Image;
            // A URI image is never loaded, since GetStreamAsync throws; only the last segment of
            // its address is printed.
            if (image != null)
                return Source(image.Source);
            var indicator = view as ActivityIndicator;
            if (indicator != null)
                return indicator.IsRunning ? "(running)" : null;
            var toggle = view as Switch;
            if (toggle != null)
                return toggle.IsToggled ? "on" : "off";
            var picker = view as Picker;
            if (picker != null)
                return "<" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + ">";
            var date = view as DatePicker;
            if (date != null)
                return date.Date.ToString("yyyy-MM-dd");
            var web = view as WebView;
            if (web != null)
                return "web " + ((web.Source as UrlWebViewSource)?.Url);
            return null;
        }

        static string Source(ImageSource source)
        {
            var file = source as FileImageSource;
            if (file != null)
                return "[" + file.File + "]";
            var uri = source as UriImageSource;
            if (uri != null && uri.Uri != null)
                return "[" + uri.Uri.Segments.Last() + "]";
            // A StreamImageSource or any other kind gives null, so such an image is not printed at
            // all, though Android would show it.
            return null;
        }

        static Shown Find(string target)
        {
            return shown.FirstOrDefault(s => s.Name == target) ?? shown.FirstOrDefault(s => s.Text == target)
                ?? throw new ArgumentException("nothing shown is named " + target);
        }

        static int Index(string number)
        {
            return int.Parse(number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Does what a touch or key on the screen would.
        /// </summary>
        static void Command(string line)
        {
            var verb = line.Split(' ')[0];
            if (verb == "ok")
            {
                AlertArguments alert;
                lock (alerts)
                {
                    alert = alerts.FirstOrDefault() ?? throw new ArgumentException("no alert is open");
                    alerts.Remove(alert);
                }
                // Only the first open alert is answered, and always with Accept when it has one,
                // so unlike on Android the Cancel button of a two-button alert can't be chosen.
                alert.SetResult(alert.Accept != null);
                return;
            }
            if (verb == "back")
            {
                // When no page handles back and no modal is open, nothing happens here, whereas
                // Android's default back closes the activity.
                if (!chain[0].SendBackButtonPressed() && application.NavigationProxy.ModalStack.Count > 0)
                    application.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (verb == "push")
            {
                // Each push makes a new listener instance and hands it the sender "gcm" with an
                // empty Bundle, so a listener reading the message's data finds none, unlike a real
                // GCM delivery.
                var service = typeof(Screen).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(GcmListenerService))
                    && t.GetCustomAttribute<ServiceAttribute>() != null);
                // Android hands a message to the listener service on a worker thread.
                Task.Run(() => ((GcmListenerService)Activator.CreateInstance(service)).OnMessageReceived("gcm", new Bundle())).Wait();
                return;
            }
            if (verb == "tab")
            {
                var tabs = chain.OfType<TabbedPage>().Last();
                var title = line.Substring(3).Trim();
                tabs.CurrentPage = tabs.Children.FirstOrDefault(c => c.Title == title) ?? throw new ArgumentException("no tab " + title);
                return;
            }
            // A target may have spaces: type takes one word before its text, pick, date and
            // select take the last word as their value, and the others take the rest.
            var argument = line.Substring(verb.Length).Trim();
            var split = verb == "type" ? argument.IndexOf(' ') : "pick date select".Contains(verb) ? argument.LastIndexOf(' ') : -1;
            var target = Find(split < 0 ? argument : argument.Substring(0, split)).Element;
            var rest = split < 0 ? string.Empty : argument.Substring(split + 1);
            switch (verb)
            {
                // The text is set in one step, so TextChanged fires once instead of once per typed
                // character as on Android.
                case "type":
                    if (target is EntryCell)
                        ((EntryCell)target).Text = rest;
                    else
                        ((InputView)target).Text = rest;
                    break;
                case "enter":
                    if (target is SearchBar)
                        ((SearchBar)target).OnSearchButtonPressed();
                    else if (target is EntryCell)
                        ((EntryCell)target).SendCompleted();
                    else
                        ((Entry)target).SendCompleted();
                    break;
                case "tap":
                    if (target is Button)
                        ((Button)target).SendClicked();
                    else if (target is ToolbarItem)
                        ((IMenuItemController)target).Activate();
                    else if (target is Cell)
                        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
                    else
                        foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>())
                            tap.SendTapped((View)target);
                    break;
                case "toggle":
                    if (target is SwitchCell)
                        ((SwitchCell)target).On = !((SwitchCell)target).On;
                    else
                        ((Switch)target).IsToggled = !((Switch)target).IsToggled;
                    break;
                case "pick":
                    ((Picker)target).SelectedIndex = Index(rest);
                    break;
                case "date":
                    ((DatePicker)target).Date = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "select":
                    var list = (ListView)target;
                    var row = Index(rest) - 1;
                    list.NotifyRowTapped(row, ((ITemplatedItemsView<Cell>)list).TemplatedItems[row]);
                    break;
                // Refreshing is sent even when IsPullToRefreshEnabled is false, which on Android
                // turns the pull gesture off.
                case "refresh":
                    ((ListView)target).SendRefreshing();
                    break;
                default:
                    throw new ArgumentException("unknown command " + verb);
            }
        }
    }
}
