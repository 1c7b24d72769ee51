using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.ObjectBuilders;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PresetTests
    {
        // A preset's own settings (read by their xsi:type) are the new world's.
        [Fact]
        public void PresetWithItsOwnSettingsStartsAWorldWithThem()
        {
            using var run = GameRun.Start(new[] { "Preset.xml" });
            run.Frames(1);
            var menu = MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>();
            SaveLoadTests.Descendants(menu).OfType<MyGuiControlImageButton>().Single(b => b.Text == MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld)).PressButton();
            run.Frames(1);
            // The presets sorted by name, the second (this one) selected and its button focused.
            Assert.IsType<MyGuiControlImageButton>(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl).PressButton();
            run.Frames(1);
            var customize = MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>();
            SaveLoadTests.Descendants(customize).OfType<MyGuiControlImageButton>().Single(b => b.Text == MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play)).PressButton();
            run.Frames(3);

            var settings = Assert.IsType<MyObjectBuilder_MedievalSessionSettings>(MySession.Static.Settings);
            Assert.Equal(3, settings.MaximumBots);
            Assert.Equal(5f, settings.InventorySizeMultiplier);
        }
    }
}
