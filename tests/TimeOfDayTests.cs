using System;
using System.Linq;
using Medieval.GameSystems.EnvironmentRules;
using Medieval.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Input.Devices.Keyboard;
using VRageMath;
using Xunit;
using static Medieval.Game.Tests.Gui.InGameScreensTests;

namespace Medieval.Game.Tests
{
    public class TimeOfDayTests
    {
        // The environment rules observe the sun at the character's camera; half a day of the session's clock later it is the other half of the day.
        [Fact]
        public void TheObservedTimeOfDayFollowsTheSessionClock()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(70);
            var morning = MyEnvironmentRulesSystem.LatestObservation.Value;

            MySession.Static.ElapsedGameTime += TimeSpan.FromMinutes(60);
            run.Frames(70);
            var evening = MyEnvironmentRulesSystem.LatestObservation.Value;

            Assert.Equal(0.5, Math.Abs(evening.InterpolatedTimeOfDay - morning.InterpolatedTimeOfDay), 0.01);
            Assert.NotEqual(morning.TimeOfDay, evening.TimeOfDay);
            Assert.Equal(-morning.SolarElevation, evening.SolarElevation, 0.05);
        }

        // The admin menu (F10) with admin mode ticked, its page list's Sun page chosen and sun rotation unticked: its time-of-day slider.
        internal static MyGuiControlSlider OpenSunPage(GameRun run)
        {
            Tap(run, MyKeys.F10);
            var admin = MyScreenManager.GetFirstScreenOfType<MyMedievalMasterScreen>();
            Click(admin.FocusedControl);
            var pages = Descendants(admin).OfType<MyGuiControlCombobox>().First();
            Click(pages);
            Click(pages, new Vector2(0.5f, 4.5f));
            Assert.Equal(3, pages.GetSelectedKey());
            Click(Descendants(admin).OfType<MyHorizontalAnchoredControlParent>().Single(p => ((MyGuiControlLabel)p.LeftControl).Text == "Enable Sun Rotation").RightControl);
            return Descendants(admin).OfType<MyGuiControlSlider>().First();
        }

        // In the admin menu (F10, admin mode ticked) the page list's Sun page: sun rotation unticked, the time-of-day slider
        // (a full day along its rail) dragged to its middle sets the sun at noon, which the environment rules observe.
        [Fact]
        public void TheAdminMenusSunPageSetsTheTimeOfDay()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(70);
            var time = OpenSunPage(run);
            Drag(time, new Vector2(time.Ratio, 0.5f), new Vector2(0.5f, 0.5f));
            Tap(run, MyKeys.Escape);
            run.Frames(70);

            Assert.False(MySession.Static.Settings.EnableSunRotation);
            Assert.Equal(MathHelper.Pi, MySectorWeatherComponent.Static.GetDayAngle(), 2);
            // Noon on the planets' longitude 0, the character's local time from its longitude.
            var observed = MyEnvironmentRulesSystem.LatestObservation.Value;
            var local = (MathHelper.Pi - observed.Longitude) / MathHelper.TwoPi;
            Assert.Equal(local - Math.Floor(local), observed.InterpolatedTimeOfDay, 2);
        }
    }
}
