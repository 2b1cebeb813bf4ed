/*
 * These tests drive the whole app through AppRun: each builds a new home folder and box,
 * optionally seeds a saved login and device list, starts the app, sends text commands to the
 * screen, and then checks PhonePlatform's closed flag and alerts, the GlobalVar lists, the saved
 * settings and the files in the home folder. The token and slider tests call their units directly
 * and start no app. Tests must not run in parallel, because they share environment variables,
 * settings and the static GlobalVar lists.
 */
using System.IO;
using System.Linq;
using Acr.Settings;
using Xunit;
using ZipaTenant.CustomControls;
using ZipaTenant.Phone;
using ZipaTenant.Zipato;

namespace ZipaTenant.Tests
{
    public class AppTests
    {
        [Fact]
        public void OpeningADeviceListSavesItAndClosesTheAppButABadEntryIsReportedAndSavesNothing()
        {
            using AppRun run = new AppRun(saved: false).Start();
            // With saved set to false, no list exists in the home folder yet, so opening one has
            // to create ZipaTenant.zcfg.
            run.Do("open example.zcfg");
            Assert.True(PhonePlatform.Closed);
            // The types and scene names come back in the same order as the entries in
            // example.zcfg.
            Assert.Equal(new[] { "onoff", "onoff", "slider", "onoff" }, GlobalVar.ZipatoSwitches.Select(s => s.Type));
            Assert.Equal(new[] { "Evening", "All off" }, GlobalVar.ZipatoScenes.Select(s => s.Name));
            string saved = Path.Combine(run.Home, "ZipaTenant.zcfg");
            Assert.Equal(File.ReadAllText("example.zcfg"), File.ReadAllText(saved));

            // The second start reuses the same home folder, so the list saved by the first start
            // is still there to compare against at the end.
            run.Start();
            string bad = Path.Combine(run.Home, "bad.zcfg");
            // The first switch has no guid and the second has no name. Only the third switch and
            // the scene are complete entries.
            File.WriteAllText(bad, "<list><switch name=\"Porch\" type=\"onoff\" /><switch type=\"onoff\" guid=\"" + AppRun.Dimmer + "\" />"
                + "<switch name=\"Hall\" type=\"onoff\" guid=\"" + AppRun.Hallway + "\" /><scene name=\"Evening\" guid=\"" + AppRun.Hallway + "\" /></list>");
            run.Do("open " + bad);
            Assert.False(PhonePlatform.Closed);
            // Two alerts are expected, one naming Porch. The app stays open, and only the complete
            // entries reach GlobalVar.
            Assert.Contains("Alert: Error processing switch Porch", PhonePlatform.Alerts);
            Assert.Equal(2, PhonePlatform.Alerts.Count);
            Assert.Equal("Hall", GlobalVar.ZipatoSwitches.Single().Name);
            Assert.Single(GlobalVar.ZipatoScenes);
            // The valid entries were loaded into memory, but the saved file must still match the
            // first list.
            Assert.Equal(File.ReadAllText("example.zcfg"), File.ReadAllText(saved));
        }

        [Fact]
        public void FirstStartAsksForTheLoginAndTheNextStartOpensTheTabsWithTheSavedList()
        {
            using AppRun run = new AppRun(saved: false).Start();
            run.Do("type zipaUser " + AppRun.User, "type zipaPass tenant-secret");
            // The password stays masked until chkPlain is toggled.
            run.Shows("entry zipaPass (Password): *************");
            run.Do("toggle chkPlain");
            run.Shows("entry zipaPass (Password): tenant-secret");
            run.Do("tap Save");
            Assert.IsType<pageMain>(run.Screen.Top);
            Assert.Equal(AppRun.User, CrossSettings.Current.Get<string>("zipaUser", null));
            Assert.Equal("tenant-secret", CrossSettings.Current.Get<string>("zipaPass", null));

            // The list is copied only after the login is saved, so the second start finds both and
            // skips the login page.
            File.Copy("example.zcfg", Path.Combine(run.Home, "ZipaTenant.zcfg"));
            run.Start();
            Assert.IsType<pageMain>(run.Screen.Top);
            // The list fills asynchronously, so this polls for up to ten seconds instead of
            // checking once.
            AppRun.Until(() => GlobalVar.ZipatoSwitches.Count == 4 && GlobalVar.ZipatoScenes.Count == 2);
        }

        [Fact]
        public void TheTitleFollowsTheSelectedTab()
        {
            using AppRun run = new AppRun().Start();
            run.Do("tab Scenes");
            run.Shows("== Zipato Scenes");
            run.Do("tab ZipaBox Switches");
            run.Shows("== Zipato Switches");
        }

        [Fact]
        public void ConfigFromTheToolbarShowsTheSavedLoginAndSaveKeepsIt()
        {
            using AppRun run = new AppRun().Start();
            run.Do("tap Config", "toggle chkPlain");
            run.Shows("entry zipaUser (User): " + AppRun.User, "entry zipaPass (Password): tenant-secret");
            run.Do("tap Save");
            Assert.Equal("tenant-secret", CrossSettings.Current.Get<string>("zipaPass", null));
        }

        [Fact]
        public void TheLoginTokenIsTheSha1OfTheNonceAndThePasswordsSha1()
        {
            Assert.Equal("1ed49eca565602a65e5c40766c09d589e12089fa", Utils.GetToken("password", "abc123"));
        }

        [Fact]
        public void ZipaTenantPageOpens()
        {
            using AppRun run = new AppRun().Start();
            // Top is the page on top of the navigation stack after the push.
            run.App.MainPage.Navigation.PushAsync(new ZipaTenantPage());
            Assert.IsType<ZipaTenantPage>(run.Screen.Top);
        }

        [Fact]
        public void StoppingASliderDragSetsItsValueAndRaisesStopedDraging()
        {
            // No app is started here; the slider is built on its own.
            ExtendedSlider slider = new ExtendedSlider();
            string seen = null;
            // The value is read from the sender to show that SliderValue is already set when the
            // event fires.
            slider.StopedDraging += (sender, e) => seen = ((ExtendedSlider)sender).SliderValue;
            slider.OnStopedDrag("40");
            Assert.Equal("40", seen);
        }
    }
}
