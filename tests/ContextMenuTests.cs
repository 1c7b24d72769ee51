using System.Linq;
using Medieval.GUI.ContextMenu;
using Sandbox.Graphics.GUI;
using Xunit;

namespace Medieval.Game.Tests
{
    public class ContextMenuTests
    {
        // A menu built from its definition, whose button's action (read by its xsi:type) closes it.
        [Fact]
        public void ContextMenuCloseButtonClosesIt()
        {
            using var run = GameRun.Start(new[] { "ContextMenu.xml" }, "-quicklaunch");
            run.Frames(1);

            var menu = MyContextMenuScreen.OpenMenu(null, "Closing");
            Assert.NotNull(menu);
            var screen = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            Gui.InGameScreensTests.Press(screen, "Close");
            run.Frames(2);

            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>());
        }

        // A menu open for a frame (shown) closes on Escape.
        [Fact]
        public void EscapeClosesAContextMenu()
        {
            using var run = GameRun.Start(new[] { "ContextMenu.xml" }, "-quicklaunch");
            run.Frames(1);

            MyContextMenuScreen.OpenMenu(null, "Closing");
            run.Frames(1);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);

            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>());
        }
    }
}
