/*
 * Starts the game with no data files and the -quicklaunch argument and, after three frames,
 * expects a ready session in Survival mode.
 */
using Xunit;

namespace Medieval.Game.Tests
{
    public class QuickLaunchTests
    {
        [Fact]
        public void QuickLaunchStartsASurvivalWorld()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);

            var session = Sandbox.Game.World.MySession.Static;
            Assert.NotNull(session);
            Assert.True(session.Ready);
            Assert.Equal(VRage.Library.Utils.MyGameModeEnum.Survival, session.Settings.GameMode);
        }
    }
}
