using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Acr.Settings;
using Xamarin.Forms;
using Xunit;
using Zipabox;
using ZipaTenant.Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZipaTenant.Tests
{
    /// <summary>
    /// One start of the app on the phone stand-in, in a new home folder, against a new stand-in box
    /// on a free cloud port.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public const string User = "tenant@example.com";
        public const string Hallway = "f0265fbd-4d5f-4de2-811c-279a82c116ca";
        public const string Dimmer = "54e826bc-fae8-403d-aa2d-0e4ba47e3c1a";

        public ZipaboxServer Box { get; } = new ZipaboxServer("zipabox.xml");
        public App App { get; private set; }
        public Screen Screen { get; private set; }
        public string Home { get; } = Directory.CreateTempSubdirectory().FullName;

        /// <summary>Readies the home (a saved login and the example device list unless told not to) and the box; Start starts the app.</summary>
        public AppRun(string password = "tenant-secret", bool saved = true, bool serveLocal = true)
        {
            Environment.SetEnvironmentVariable("ZIPATENANT_HOME", Home);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Box.Start(port, serveLocal);
            Environment.SetEnvironmentVariable("ZIPATO_CLOUD_URL", "http://127.0.0.1:" + port + "/zipato-web/v2/");
            if (saved)
            {
                CrossSettings.Current.Set("zipaUser", User);
                CrossSettings.Current.Set("zipaPass", password);
                File.Copy("example.zcfg", Path.Combine(Home, "ZipaTenant.zcfg"));
            }
        }

        public AppRun Start()
        {
            Close();
            PhonePlatform.Start();
            App = new App();
            PhonePlatform.Show(App);
            App.SendStart();
            Screen = new Screen(App);
            return this;
        }

        public void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Assert.Null(Screen.Do(command));
            }
        }

        /// <summary>Waits up to ten seconds for the screen to show all of the texts.</summary>
        public string Shows(params string[] texts)
        {
            string screen = "";
            for (int i = 0; i < 100 && !Array.TrueForAll(texts, screen.Contains); i++)
            {
                Thread.Sleep(100);
                screen = Screen.Render();
            }
            Assert.All(texts, text => Assert.Contains(text, screen));
            return screen;
        }

        /// <summary>Waits until the switches page has finished connecting, as a user waits for the list.</summary>
        public pageMain Connected()
        {
            pageMain page = (pageMain)Screen.Pages()[1];
            FieldInfo finished = typeof(pageMain).GetField("FinishedLoading", BindingFlags.Instance | BindingFlags.NonPublic);
            Until(() => (bool)finished.GetValue(page));
            return page;
        }

        public static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>Ends this start's pages as the end of the app's process would: they no longer hear the app wake.</summary>
        void Close()
        {
            foreach (pageMain page in App?.MainPage.Descendants().OfType<pageMain>() ?? Enumerable.Empty<pageMain>())
            {
                MessagingCenter.Unsubscribe<App>(page, "appWake");
            }
        }

        public void Dispose()
        {
            Close();
            Box.Stop();
        }
    }
}
