/*
 * These tests start the app against a ZipaboxServer and check both sides: the rendered screen and
 * alerts on the app's side, and the server's Values dictionary and console output on the box's
 * side. Most tests first wait for Connected, so commands act on a fully loaded list. The last two
 * tests also call ZipatoClient directly, using the box and the cloud URL that the AppRun
 * constructor set up.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZipaTenant.Phone;
using ZipaTenant.Zipato;

namespace ZipaTenant.Tests
{
    /// <summary>The switch and scene jobs, against the stand-in box.</summary>
    public class BoxTests
    {
        static readonly Guid Hallway = Guid.Parse(AppRun.Hallway);
        static readonly Guid Kitchen = Guid.Parse("596ec8a2-81a9-4136-8ae7-2d9718caa609");
        static readonly Guid Dimmer = Guid.Parse(AppRun.Dimmer);
        static readonly Guid Garden = Guid.Parse("b3347301-2d56-47bb-a154-41f7a3f1c2ae");

        [Fact]
        public void TheSwitchesTabShowsEachDeviceTheBoxKnowsWithItsState()
        {
            using AppRun run = new AppRun().Start();
            string screen = run.Shows("1. Hallway light  [off]", "2. Kitchen light  [on]", "3. Living room dimmer  [25]");
            // Garden can hold a value on the box, but it must never be listed.
            Assert.DoesNotContain("Garden", screen);
            run.Do("pull");
            // With the default serveLocal, a pull reports that it refreshed over the local route.
            run.Shows("Refreshed LOCAL @");
        }

        [Fact]
        public void TogglingAndSlidingSetTheBoxButTheBoxsOwnValueSendsNothing()
        {
            using AppRun run = new AppRun().Start();
            // Without this wait, a toggle could arrive before the list exists.
            run.Connected();
            run.Do("toggle 1", "slide 3 40");
            AppRun.Until(() => run.Box.Values[Hallway] == "true" && run.Box.Values[Dimmer] == "40");

            // Console output is captured because the assertion below reads the box's "set to"
            // lines from it.
            TextWriter console = Console.Out;
            StringWriter boxLines = new StringWriter();
            Console.SetOut(boxLines);
            try
            {
                // The box already holds the value that the toggle will produce. Within the
                // one-second wait, no "set to" line may appear.
                run.Box.Values[Kitchen] = "false";
                run.Do("toggle 2");
                Thread.Sleep(1000);
            }
            finally
            {
                // The console is restored even if a command fails, so later output is not
                // swallowed.
                Console.SetOut(console);
            }
            Assert.DoesNotContain("set to", boxLines.ToString());

            // With the box stopped, the next toggle must fail, and the failure must show up as an
            // alert starting with "Alert: ".
            run.Box.Stop();
            run.Do("toggle 1");
            AppRun.Until(() => PhonePlatform.Alerts.Exists(alert => alert.StartsWith("Alert: ")));
        }

        [Fact]
        public void APullShowsValuesChangedOnTheBox()
        {
            using AppRun run = new AppRun().Start();
            run.Connected();
            // These values change on the box without the app knowing, so only the pull can bring
            // them onto the screen.
            run.Box.Values[Hallway] = "true";
            run.Box.Values[Dimmer] = "70";
            run.Box.Values[Garden] = "true";
            run.Do("pull");
            run.Shows("Hallway light  [on]", "Living room dimmer  [70]", "Refreshed LOCAL @");
        }

        [Fact]
        public void TappingASceneRunsItOnTheBoxAndSaysSo()
        {
            using AppRun run = new AppRun().Start();
            run.Connected();
            run.Do("tab Scenes", "pull");
            run.Shows("1. Evening", "2. All off");
            run.Do("tap 1");
            Assert.Contains("Triggred scene: Evening", PhonePlatform.Alerts);
            // Running Evening on the box sets Hallway to true and the dimmer to 60.
            AppRun.Until(() => run.Box.Values[Hallway] == "true" && run.Box.Values[Dimmer] == "60");
        }

        [Fact]
        public void ResumeLogsInAgainAndRebuildsTheList()
        {
            using AppRun run = new AppRun().Start();
            run.Connected();
            run.Box.Values[Hallway] = "true";
            // The value changes before the sleep, and the resume must log in again and rebuild the
            // list to show it.
            run.Do("sleep", "resume");
            run.Shows("Hallway light  [on]");
        }

        [Fact]
        public void AwayFromHomeTheListFillsAndTogglesThroughTheCloud()
        {
            using AppRun run = new AppRun(serveLocal: false).Start();
            run.Connected();
            run.Shows("Hallway light  [off]");
            run.Do("toggle 1");
            AppRun.Until(() => run.Box.Values[Hallway] == "true");
        }

        [Fact]
        public async Task CheckConnectionTellsWhetherTheBoxAnswers()
        {
            using AppRun run = new AppRun();
            ZipatoClient client = new ZipatoClient(disposeClient: true, forceV2: true, forceLocal: false);
            await client.LoginAsync(AppRun.User, "tenant-secret");
            Assert.True(await client.CheckConnection());
            run.Box.Stop();
            // After the box stops, CheckConnection returns false instead of throwing.
            Assert.False(await client.CheckConnection());
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAndLeavesTheListEmpty()
        {
            using AppRun run = new AppRun(password: "wrong").Start();
            ZipatoClient client = new ZipatoClient(disposeClient: true, forceV2: true, forceLocal: false);
            await Assert.ThrowsAsync<InvalidOperationException>(() => client.LoginAsync(AppRun.User, "wrong"));
            // This gives the app time to try loading, so an empty list means it did not fill
            // rather than had not yet tried.
            Thread.Sleep(1000);
            Assert.Empty(((pageMain)run.Screen.Top)._switchesList);
        }
    }
}
