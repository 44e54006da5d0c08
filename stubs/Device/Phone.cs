// Stand-in for the phone: it keeps the app's private folder, gives the app its network and Wi-Fi, starts the app
// from its launcher activity on one UI thread as Android does, and takes a person's (or a test's) commands, showing
// each screen as text once the app is idle. An exception that escapes the app on its UI thread ends the app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Firebase.Iid;
using Firebase.Messaging;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using WindowsAzure.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public class Phone
    {
        static readonly Assembly App = typeof(Mitemex.Droid.MainActivity).Assembly;

        readonly Dictionary<SKCanvasView, int> _drawn = new Dictionary<SKCanvasView, int>();
        Looper _looper;
        Internet _internet;
        SqlServer.TdsServer _server;
        Exception _crash;
        string _token;
        int _notificationsShown;

        public bool Crashed => _crash != null;

        /// <summary>Starts the phone on the app's folder DIR and shows the first screen.</summary>
        public string Start(string dataDir, string db, bool offline)
        {
            string home = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(home);
            // the folder .NET gives for SpecialFolder.Personal, as Android gives the app's files folder
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);

            _internet = new Internet(!offline);
            WebRequest.DefaultWebProxy = new WebProxy(_internet.Address);
            _server = new SqlServer.TdsServer(db ?? Path.Combine(AppContext.BaseDirectory, "sample.sql"));
            Mitemex.Support.m_AzureServerName = "tcp:127.0.0.1," + _server.Port;

            var ready = new ManualResetEventSlim();
            Looper.UncaughtException += e => _crash = e;
            new Thread(() =>
            {
                Looper.PrepareMainLooper();
                _looper = Looper.MainLooper;
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" }.Start();
            ready.Wait();

            Type launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, launcher));
            var watch = Stopwatch.StartNew();
            while (!Crashed && watch.ElapsedMilliseconds < 30000 && OnUi(() => (ActivityManager.Top as FormsAppCompatActivity)?.FormsApplication) == null)
                Thread.Sleep(20);
            WaitIdle();
            RefreshToken();
            return Screen();
        }

        public void Stop()
        {
            _looper?.Quit();
            _internet?.Stop();
            _server?.Stop();
        }

        /// <summary>Runs one command and shows the screen that follows.</summary>
        public string Send(string command)
        {
            string error = null;
            if (!Crashed)
            {
                try
                {
                    error = Execute(command.Trim());
                }
                catch (FormatException e)
                {
                    error = e.Message;
                }
                WaitIdle();
            }
            return (error != null ? "! " + error + Environment.NewLine : "") + Screen();
        }

        string Execute(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            FormsAppCompatActivity activity = OnUi(() => ActivityManager.Top as FormsAppCompatActivity);
            bool alertOpen = activity != null && activity.Alerts.Count > 0;
            switch (verb)
            {
                case "tap":
                case "type":
                case "row":
                case "menu":
                case "date":
                    if (alertOpen)
                        return "an alert is open: answer it first";
                    if (OnUi(() => ActivityManager.SystemScreen) != null)
                        return "the system screen is open: go back first";
                    return OnUi(() => Touch(activity?.CurrentPage, verb, rest));
                case "answer":
                    return activity != null && activity.Answer(rest) ? null : "no alert has the button " + rest;
                case "back":
                    OnUi(() =>
                    {
                        if (ActivityManager.SystemScreen != null)
                            ActivityManager.SystemScreen = null;
                        else if (alertOpen)
                            activity.Answer(activity.Alerts.Last().Cancel);
                        else
                            ActivityManager.Top?.OnBackPressed();
                        return 0;
                    });
                    return null;
                case "wait":
                    Wait((long)(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    return null;
                case "internet":
                    _internet.On = rest == "on";
                    return rest == "on" || rest == "off" ? null : "internet on|off";
                case "wifi":
                    string[] network = rest.Split(' ', 2);
                    WifiManager.AddNetworkInRange(network[0], network.Length > 1 ? network[1] : "");
                    return null;
                case "token":
                    RefreshToken();
                    return null;
                case "push":
                    string[] push = rest.Split('|', 3);
                    if (push.Length < 3)
                        return "push TAG|TITLE|MESSAGE";
                    if (NotificationHub.IsRegistered(_token, push[0]))
                    {
                        var message = new RemoteMessage(new Dictionary<string, string> { ["title"] = push[1], ["message"] = push[2] });
                        RunService<FirebaseMessagingService>(service => service.OnMessageReceived(message));
                    }
                    return null;
                default:
                    return "unknown command: " + verb;
            }
        }

        // The touch commands, on the UI thread
        string Touch(Page page, string verb, string rest)
        {
            if (page == null)
                return "no page on screen";
            List<(Element Element, string Name)> views = Visible(page).ToList();
            if (verb == "tap")
            {
                var found = views.FirstOrDefault(v => v.Name == rest);
                if (found.Element == null)
                    found = views.FirstOrDefault(v => (v.Element as Button)?.Text?.Trim() == rest || (v.Element is Label label && Text(label) == rest));
                if (found.Element == null)
                    return "no view " + rest;
                return Tap(found.Element);
            }
            if (verb == "type")
            {
                string[] parts = rest.Split(' ', 2);
                if (!(views.FirstOrDefault(v => v.Name == parts[0]).Element is Entry entry))
                    return "no entry " + parts[0];
                // Typing sets the whole text in one assignment, so the entry raises one text
                // change per command, where a phone keyboard changes it a character at a time;
                // IsEnabled is not checked here, so a disabled entry still takes the text.
                entry.Text = parts.Length > 1 ? parts[1] : "";
                return null;
            }
            if (verb == "date")
            {
                if (!(views.FirstOrDefault(v => v.Element is DatePicker).Element is DatePicker picker))
                    return "no date picker";
                if (!DateTime.TryParseExact(rest, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
                    return "date YYYY-MM-DD";
                picker.Date = date;
                return null;
            }
            if (!(views.FirstOrDefault(v => v.Element is ListView).Element is ListView list))
                return "no list";
            if (!list.IsEnabled)
                return "the list is disabled";
            string[] args = rest.Split(' ', 2);
            ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!int.TryParse(args[0], out int row) || row < 1 || row > rows.Count)
                return "no row " + args[0];
            Cell cell = rows[row - 1];
            if (verb == "menu")
            {
                MenuItem item = cell.ContextActions.FirstOrDefault(m => m.Text == (args.Length > 1 ? args[1] : ""));
                if (item == null)
                    return "row " + row + " has no action " + rest;
                ((IMenuItemController)item).Activate();
                return null;
            }
            if (args.Length == 1)
            {
                list.NotifyRowTapped(row - 1, cell);
                return null;
            }
            var button = (cell as ViewCell)?.View == null ? null : Walk((cell as ViewCell).View, new Dictionary<Element, string>()).Select(v => v.Element).OfType<Button>().FirstOrDefault(b => b.Text?.Trim() == args[1]);
            return button == null ? "row " + row + " has no button " + args[1] : Tap(button);
        }

        static string Tap(Element element)
        {
            if (element is Button button)
            {
                // A tap on a disabled button comes back to the user as an error line, where on the
                // phone a touch on it simply does nothing.
                if (!button.IsEnabled)
                    return (button.Text?.Trim() ?? "the button") + " is disabled";
                button.SendClicked();
                return null;
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                List<TapGestureRecognizer> taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps != null && taps.Count > 0)
                {
                    // a view that asks for a double tap gets one
                    foreach (TapGestureRecognizer tap in taps)
                        tap.SendTapped((View)e);
                    return null;
                }
            }
            return "nothing happens on a tap there";
        }

        static IEnumerable<(Element Element, string Name)> Visible(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (Type type = page.GetType(); type != typeof(Page); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
            return Walk(page, names);
        }

        static IEnumerable<(Element Element, string Name)> Walk(Element element, Dictionary<Element, string> names)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                yield break;
            names.TryGetValue(element, out string name);
            yield return (element, name);
            if (element is ListView)
                yield break;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (var view in Walk(child, names))
                    yield return view;
        }

        static string Text(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        // The screen, as text
        string Screen()
        {
            if (Crashed)
                return "FATAL EXCEPTION: main" + Environment.NewLine + _crash;
            return OnUi(() =>
            {
                var lines = new List<string>();
                Android.App.Activity top = ActivityManager.Top;
                var forms = top as FormsAppCompatActivity;
                Page page = forms?.CurrentPage;
                lines.Add("== " + (top == null ? "Home" : page != null ? page.GetType().Name : top.GetType().Name) + " ==");
                if (page != null)
                {
                    foreach (var (element, name) in Visible(page))
                        Show(element, name, lines);
                    lock (forms.Alerts)
                        foreach (AlertArguments alert in forms.Alerts)
                            lines.Add("Alert: " + string.Join(" | ", new[] { alert.Title, alert.Message, alert.Accept, alert.Cancel }.Where(s => s != null)));
                }
                lock (NotificationManager.Posted)
                    for (; _notificationsShown < NotificationManager.Posted.Count; _notificationsShown++)
                        lines.Add("Notification: " + NotificationManager.Posted[_notificationsShown].Title + " | " + NotificationManager.Posted[_notificationsShown].Text);
                if (ActivityManager.SystemScreen != null)
                    lines.Add("System screen: " + ActivityManager.SystemScreen);
                return string.Join(Environment.NewLine, lines);
            });
        }

        void Show(Element element, string name, List<string> lines)
        {
            string prefix = name == null ? "" : name + " ";
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(Text(label)))
                        lines.Add(Text(label));
                    break;
                case Button button:
                    lines.Add("Button " + prefix + "[" + button.Text?.Trim() + "]" + (button.IsEnabled ? "" : " (disabled)"));
                    break;
                case Entry entry:
                    lines.Add(name + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
                    break;
                case DatePicker picker:
                    lines.Add(name + ": " + picker.Date.ToString("yyyy-MM-dd"));
                    break;
                case SKCanvasView canvas:
                    if (!_drawn.ContainsKey(canvas))
                    {
                        // drawn as the platform draws a view it shows
                        _drawn[canvas] = 0;
                        canvas.PaintSurface += (sender, e) => _drawn[canvas] = Drawn(e.Surface);
                        canvas.InvalidateSurface();
                    }
                    lines.Add("Canvas " + name + ": " + _drawn[canvas] + " px drawn");
                    break;
                case ListView list:
                    ITemplatedItemsList<Cell> rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var parts = new List<string>();
                        if (rows[i] is TextCell text)
                            parts.Add(text.Text);
                        else if (rows[i] is ViewCell cell && cell.View != null)
                            foreach (var (child, _) in Walk(cell.View, new Dictionary<Element, string>()))
                            {
                                if (child is Label label && !string.IsNullOrEmpty(Text(label)))
                                    parts.Add(Text(label));
                                else if (child is Button rowButton)
                                    parts.Add("Button [" + rowButton.Text?.Trim() + "]");
                            }
                        lines.Add("row " + (i + 1) + ": " + string.Join(" | ", parts));
                    }
                    break;
                default:
                    if (name != null && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                        lines.Add("Tap " + name);
                    break;
            }
        }

        static int Drawn(SKSurface surface)
        {
            using (SKImage image = surface.Snapshot())
            using (SKPixmap pixels = image.PeekPixels())
            {
                ReadOnlySpan<byte> bytes = pixels.GetPixelSpan();
                int drawn = 0;
                for (int i = 3; i < bytes.Length; i += 4)
                    if (bytes[i] != 0)
                        drawn++;
                return drawn;
            }
        }

        // Firebase makes a new token and tells the app's instance-id service
        void RefreshToken()
        {
            // Each start and each token command makes a new random token, where Firebase keeps an
            // app's token across launches until it refreshes it.
            _token = Guid.NewGuid().ToString("N");
            FirebaseInstanceId.Instance.Token = _token;
            RunService<FirebaseInstanceIdService>(service => service.OnTokenRefresh());
        }

        void RunService<T>(Action<T> call)
        {
            Type type = App.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null || Crashed)
                return;
            try
            {
                Task.Run(() => call((T)Activator.CreateInstance(type))).Wait();
            }
            catch (AggregateException e)
            {
                _crash = e.InnerException;
                _looper.Quit();
            }
            WaitIdle();
        }

        // Lets time pass on the phone's clock: the timers that fall due fire in order.
        void Wait(long millis)
        {
            long target = _looper.UptimeMillis + millis;
            while (!Crashed)
            {
                WaitIdle();
                long? next = _looper.NextDue;
                if (next == null || next > target || next <= _looper.UptimeMillis)
                    break;
                // The clock jumps straight to each due time instead of running in real time as on
                // Android, so a wait of many seconds returns without that much real time passing.
                _looper.SetUptime(next.Value);
            }
            _looper.SetUptime(target);
        }

        // Waits until the UI thread has nothing to run and the app's handlers have ended, or wait for an alert.
        void WaitIdle()
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (!Crashed && watch.ElapsedMilliseconds < 30000)
            {
                bool alert = (OnUi(() => ActivityManager.Top) as FormsAppCompatActivity)?.Alerts.Count > 0;
                bool idle = _looper.IsIdle && (_looper.Operations == 0 || alert);
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= (_looper.Operations == 0 ? 3 : 15))
                    return;
                Thread.Sleep(20);
            }
        }

        T OnUi<T>(Func<T> func)
        {
            T result = default;
            if (_looper == null || _looper.IsQuit)
                return result;
            var done = new ManualResetEventSlim();
            _looper.Post(() =>
            {
                try { result = func(); }
                finally { done.Set(); }
            });
            while (!done.Wait(50))
                if (_looper.IsQuit)
                    return result;
            return result;
        }
    }
}
