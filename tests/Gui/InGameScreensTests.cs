using System.Linq;
using Medieval.GUI;
using Medieval.GUI.Hud;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.MainMenu;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    public class InGameScreensTests
    {
        // A key pressed for one frame and let go the next, as a player taps it.
        private static void Tap(GameRun run, MyKeys key)
        {
            MyInput.Static.SetKey(key, true);
            run.Frames(1);
            MyInput.Static.SetKey(key, false);
            run.Frames(1);
        }

        [Fact]
        public void QuickLaunchShowsTheHudAndItsKeysOpenScreens()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);

            Assert.NotNull(MyGuiScreenGamePlay.Static);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>());
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>());

            Tap(run, MyKeys.F10);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyMedievalMasterScreen>());
        }
    }
}
