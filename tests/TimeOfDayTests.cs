using System;
using Medieval.GameSystems.EnvironmentRules;
using Sandbox.Game.World;
using Xunit;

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
    }
}
