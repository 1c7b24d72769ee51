using System.IO;
using System.Linq;
using Medieval.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.SessionComponents;
using Sandbox.Graphics.GUI;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRageMath;
using Xunit;
using static Medieval.Game.Tests.Gui.InGameScreensTests;

namespace Medieval.Game.Tests.Gui
{
    public class InputDialogTests
    {
        // The admin menu's Sun page (admin mode ticked, sun rotation unticked): a Ctrl-click on the time-of-day slider asks for
        // its value, and 1.5 typed and Enter set the sun's day angle.
        [Fact]
        public void ACtrlClickedSliderTakesATypedValue()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var time = TimeOfDayTests.OpenSunPage(run);

            MyInput.Static.SetKey(MyKeys.LeftControl, true);
            Click(time);
            MyInput.Static.SetKey(MyKeys.LeftControl, false);
            var dialog = MyScreenManager.GetFirstScreenOfType<MyFloatInputDialog>();
            Type(run, new string('\b', dialog.Controls.OfType<MyGuiControlTextbox>().Single().Text.Length) + "1.5");
            Tap(run, MyKeys.Enter);

            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyFloatInputDialog>());
            Assert.Equal(1.5f, MySectorWeatherComponent.Static.GetDayAngle(), 3);
        }

        // Save As's name box clicked at its centre takes the typed name (OK stands under it); OK then saves under that name.
        [Fact]
        public void SaveAsNameBoxClickedTakesTheTypedName()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            SaveLoadTests.PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            var dialog = MyScreenManager.GetFirstScreenOfType<MyTextInputDialog>();
            var name = dialog.Controls.OfType<MyGuiControlTextbox>().Single();
            Click(name);
            Type(run, new string('\b', name.Text.Length) + "Clicked world");
            Click(dialog.Controls.OfType<MyGuiControlButton>().Single());

            Assert.True(File.Exists(Path.Combine(run.UserDataPath, "Saves", "Clicked world", "Sandbox.sbc")));
        }
    }
}
