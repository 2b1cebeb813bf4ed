// Stand-in for the phone's Forms platform (no Forms renderer runs here): main-thread calls and
// timers, the system resources, IsPlatformEnabled on each page the app shows, alerts printed and
// answered, and the platform's ICloseApplication, which ends the phone's run, not the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZipaTenant.Phone
{
    public static class PhonePlatform
    {
        /// <summary>Every alert shown since Start, as "title: message".</summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>Set once the app has closed itself.</summary>
        public static bool Closed { get; private set; }

        static bool initialized;

        /// <summary>Readies Forms for a new App; call it before each App is made.</summary>
        public static void Start()
        {
            Closed = false;
            lock (Alerts)
            {
                Alerts.Clear();
            }
            if (initialized)
            {
                return;
            }
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.RegisterSingleton<ICloseApplication>(new CloseApplication());
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(PhonePlatform), Page.AlertSignalName, (page, alert) =>
            {
                lock (Alerts)
                {
                    Alerts.Add(alert.Title + ": " + alert.Message);
                }
                Console.WriteLine("ALERT " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
                alert.SetResult(true);
            });
        }

        /// <summary>Shows the app: each page it holds now or later is enabled, as a platform does.</summary>
        public static void Show(Application app)
        {
            app.DescendantAdded += (sender, e) => Enable(e.Element);
            foreach (Element element in app.Descendants())
            {
                Enable(element);
            }
        }

        static void Enable(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
        }

        class CloseApplication : ICloseApplication
        {
            public void closeApplication()
            {
                Closed = true;
            }
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => "Phone";

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => action();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Run(async () =>
                {
                    do
                    {
                        await Task.Delay(interval);
                    }
                    while (callback());
                });
            }

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public Ticker CreateTicker() => throw new NotSupportedException("The phone stand-in draws no animations.");
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => Closed = true;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
