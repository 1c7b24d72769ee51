using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medieval.GUI.MainMenu.Options;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.FileSystem;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    [Collection("Gui")]
    public class GameOptionsScreenTests : IDisposable
    {
        private readonly string m_userData = Path.Combine(Path.GetTempPath(), "options-" + Guid.NewGuid().ToString("N"));

        public GameOptionsScreenTests()
        {
            MyScreenManager.CloseAllScreensNowExcept(null);
            MyFileSystem.Init(MyFileSystem.ContentPath, m_userData);
            MySandboxGame.Config = new MyConfig { GDPRConsent = false };
        }

        public void Dispose()
        {
            MyScreenManager.CloseAllScreensNowExcept(null);
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        private static IEnumerable<MyGuiControlBase> Descendants(IMyGuiControlsParent parent)
        {
            foreach (var control in parent.Controls)
            {
                yield return control;
                if (control is IMyGuiControlsParent child)
                    foreach (var inner in Descendants(child))
                        yield return inner;
            }
        }

        // As the main menu's Options button opens the options menu, then its Game button (the first one, focused).
        private static MyGameOptionsScreen OpenGameOptions()
        {
            var options = MyScreenManager.GetFirstScreenOfType<MyOptionsScreen>();
            if (options == null)
            {
                MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyOptionsScreen>());
                options = MyScreenManager.GetFirstScreenOfType<MyOptionsScreen>();
            }
            Assert.IsType<MyGuiControlImageButton>(options.FocusedControl).PressButton();
            var screen = MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>();
            Assert.Same(screen, MyScreenManager.GetScreenWithFocus());
            return screen;
        }

        private static void PressOk(MyGuiScreenBase screen) =>
            Descendants(screen).OfType<MyGuiControlImageButton>().Single(b => b.Text == MyTexts.GetString(MyCommonTexts.Ok)).PressButton();

        [Fact]
        public void Changing_a_setting_and_pressing_ok_stores_and_saves_it()
        {
            var screen = OpenGameOptions();
            var options = MyScreenManager.GetFirstScreenOfType<MyOptionsScreen>();

            // The first checkbox is "show crosshair".
            bool before = MySandboxGame.Config.ShowCrosshair;
            var showCrosshair = Descendants(screen).OfType<MyGuiControlCheckbox>().First();
            Assert.Equal(before, showCrosshair.IsChecked);
            showCrosshair.IsChecked = !before;

            PressOk(screen);

            Assert.Equal(!before, MySandboxGame.Config.ShowCrosshair);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>());
            Assert.Same(options, MyScreenManager.GetScreenWithFocus());

            var saved = new MyConfig();
            Assert.True(saved.Load());
            Assert.Equal(!before, saved.ShowCrosshair);
        }
    
        [Fact]
        public void Pressing_ok_with_nothing_changed_saves_nothing()
        {
            int saves = MySandboxGame.Config.SaveCount;
            PressOk(OpenGameOptions());
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>());
            Assert.Equal(saves, MySandboxGame.Config.SaveCount);
        }
    }
}
