// Stand-in for Xamarin.Forms' Android backend: Forms.Init installs the platform services Forms needs with no
// native views (the main looper's timers and dispatch, the phone idiom, system resources, Application.Properties
// kept in the app's folder), and FormsAppCompatActivity shows the app's pages as the backend does: the page on
// top is enabled, laid out on the phone's screen and sent Appearing, alerts are kept open until answered, and the
// back button goes to the page on top first. As on Android, a view or an alert touched off the UI thread throws.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new Platform.Android.ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Platform.Android.Deserializer>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        public static readonly Rectangle Screen = new Rectangle(0, 0, 411, 731);

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        public Application FormsApplication { get; private set; }

        /// <summary>The alerts on screen, the last on top.</summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public Page CurrentPage
        {
            get
            {
                IReadOnlyList<Page> modals = FormsApplication?.NavigationProxy.ModalStack;
                return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : FormsApplication?.MainPage;
            }
        }

        protected void LoadApplication(Application application)
        {
            FormsApplication = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                if (Thread.CurrentThread != global::Android.OS.Looper.MainLooper.Thread)
                    throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
                lock (Alerts)
                    Alerts.Add(args);
            });
            application.ModalPushing += (sender, e) => CurrentPage?.SendDisappearing();
            application.ModalPushed += (sender, e) => Show(Enable(e.Modal));
            application.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Show(CurrentPage);
            };
            Show(Enable(application.MainPage));
        }

        /// <summary>Presses a button of the alert on top.</summary>
        public bool Answer(string button)
        {
            AlertArguments alert;
            lock (Alerts)
            {
                alert = Alerts.LastOrDefault(a => a.Accept == button || a.Cancel == button);
                if (alert == null)
                    return false;
                Alerts.Remove(alert);
            }
            global::Android.OS.Looper.MainLooper.Post(() => alert.SetResult(alert.Accept == button));
            return true;
        }

        public override void OnBackPressed()
        {
            Page page = CurrentPage;
            if (page != null && page.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        // the page gets its native views: it and every view later added to it
        static Page Enable(Page page)
        {
            SetPlatformEnabled(page);
            page.DescendantAdded += (sender, e) => SetPlatformEnabled(e.Element);
            return page;
        }

        static void SetPlatformEnabled(Element element)
        {
            foreach (VisualElement visual in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                visual.IsPlatformEnabled = true;
                visual.PropertyChanged -= CheckThread;
                visual.PropertyChanged += CheckThread;
            }
        }

        // a native view is touched only on the thread that made it
        static void CheckThread(object sender, PropertyChangedEventArgs e)
        {
            if (Thread.CurrentThread != global::Android.OS.Looper.MainLooper.Thread)
                throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }

        static void Show(Page page)
        {
            page.Layout(Screen);
            page.SendAppearing();
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly Looper _looper = Looper.MainLooper;

        public bool IsInvokeRequired => Thread.CurrentThread != _looper.Thread;

        /// <summary>
        /// Always Light here; the Android backend reads the theme from the device's night-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _looper.Post(action);

        public Ticker CreateTicker() => new NoAnimationTicker();

        public Assembly[] GetAssemblies() => AssemblyLoadContext.GetLoadContext(typeof(Forms).Assembly).Assemblies.ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        /// <summary>A native view's size, estimated from its text.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    string text = label.FormattedText?.ToString() ?? label.Text ?? "";
                    // Sizes are estimated here, where the Android backend measures the native
                    // view: a label is 0.6 of its font size wide per character, capped at the
                    // width, and 1.4 font sizes tall, so 10 characters at size 14 give 84 by 19.6.
                    return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * label.FontSize * 0.6), label.FontSize * 1.4));
                case Button button:
                    return new SizeRequest(new Size((button.Text ?? "").Length * 9 + 32, 48));
                case Entry _:
                case DatePicker _:
                    return new SizeRequest(new Size(200, 48));
                case ListView _:
                    return new SizeRequest(new Size(widthConstraint, 300));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }

        /// <summary>
        /// Throws in this stub; the Android backend fetches the URI over HTTP and returns the
        /// response stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// Throws in this stub; the Android backend returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Does nothing here, where the Android backend starts a view intent for the URI.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication()
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    _looper.Post(Tick, (long)interval.TotalMilliseconds);
            }
            _looper.Post(Tick, (long)interval.TotalMilliseconds);
        }
    }

    class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => FormsAppCompatActivity.Screen.Size;

        public override Size ScaledScreenSize => FormsAppCompatActivity.Screen.Size;

        /// <summary>
        /// Fixed at 1 here, with pixel and scaled sizes equal; on a device the factor is the
        /// display density.
        /// </summary>
        public override double ScalingFactor => 1;
    }

    // No frames are drawn, so every animation ends at once.
    class NoAnimationTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties, kept in the app's folder
    class Deserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (FileStream stream = File.OpenRead(FilePath))
                return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (FileStream stream = File.Create(FilePath))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }
}
