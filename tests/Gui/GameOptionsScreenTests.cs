/*
 * Tests the game options screen opened from the main menu: a changed setting must be stored in the
 * config and written to its file when OK is pressed, OK and Cancel must sit below the settings on
 * either side of the panel's centre, and OK with nothing changed must not save. Each test starts
 * its own game run and reaches the screen through the same helper, which also checks that the
 * screen has focus.
 */
using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.GUI.MainMenu.Options;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRage;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    public class GameOptionsScreenTests
    {
        // As the main menu's Options button opens the options menu, then its Game button (the first one, focused).
        private static MyGameOptionsScreen OpenGameOptions(GameRun run)
        {
            run.Frames(1);
            InGameScreensTests.AnswerStartQuestions();
            InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonOptions));
            // The focused control must be an image button, or the cast check fails, and clicking
            // it opens the game options.
            InGameScreensTests.Click(Assert.IsType<MyGuiControlImageButton>(MyScreenManager.GetFirstScreenOfType<MyOptionsScreen>().FocusedControl));
            var screen = MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>();
            Assert.Same(screen, MyScreenManager.GetScreenWithFocus());
            return screen;
        }

        private static void PressOk(MyGuiScreenBase screen) => InGameScreensTests.Press(screen, MyTexts.GetString(MyCommonTexts.Ok));

        [Fact]
        public void Changing_a_setting_and_pressing_ok_stores_and_saves_it()
        {
            using var run = GameRun.Start();
            var screen = OpenGameOptions(run);
            // Kept so the test can check that focus returns to the options menu after OK.
            var options = MyScreenManager.GetFirstScreenOfType<MyOptionsScreen>();

            // The first checkbox is "show crosshair".
            bool before = MySandboxGame.Config.ShowCrosshair;
            var showCrosshair = InGameScreensTests.Descendants(screen).OfType<MyGuiControlCheckbox>().First();
            // The checkbox starts out matching the stored config value.
            Assert.Equal(before, showCrosshair.IsChecked);
            InGameScreensTests.Click(showCrosshair);

            PressOk(screen);

            // The config in memory is flipped, the game options screen is closed and the options
            // menu has focus again.
            Assert.Equal(!before, MySandboxGame.Config.ShowCrosshair);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>());
            Assert.Same(options, MyScreenManager.GetScreenWithFocus());

            // A new config read back from the config file shows the change was written to disk,
            // not only kept in memory.
            var saved = new MyConfig(MySandboxGame.ConfigFileName);
            Assert.True(saved.Load());
            Assert.Equal(!before, saved.ShowCrosshair);
        }
    
        // OK and Cancel stand at the panel's foot, under its settings, OK on the left and Cancel on the right; Cancel, clicked
        // there, closes the screen.
        [Fact]
        public void Ok_and_cancel_stand_at_the_panels_foot()
        {
            using var run = GameRun.Start();
            var screen = OpenGameOptions(run);
            var panel = InGameScreensTests.Descendants(screen).OfType<Sandbox.Game.GUI.Controls.MyDecoratedPanel>().Single();
            // Only buttons with text count as OK and Cancel; image buttons without text are
            // counted among the settings.
            var buttons = panel.Controls.OfType<MyGuiControlImageButton>().Where(b => b.Text.Length > 0).ToList();
            var ok = buttons.Single(b => b.Text == MyTexts.GetString(MyCommonTexts.Ok));
            var cancel = buttons.Single(b => b.Text == MyTexts.GetString(MyCommonTexts.Cancel));
            float Top(MyGuiControlBase c) => c.GetPositionAbsoluteTopLeft().Y;
            // The lowest bottom edge of all other controls, as top plus height, with Y growing
            // down the screen.
            float settingsBottom = panel.Controls.Except(buttons).Max(c => Top(c) + c.Size.Y);
            var panelCentre = panel.GetPositionAbsoluteTopLeft() + panel.Size / 2;
            foreach (var button in buttons)
                Assert.InRange(Top(button), settingsBottom, Top(panel) + panel.Size.Y - button.Size.Y);
            // OK's right edge is left of the panel's centre and Cancel's left edge is right of it.
            Assert.True(ok.GetPositionAbsoluteTopLeft().X + ok.Size.X < panelCentre.X && cancel.GetPositionAbsoluteTopLeft().X > panelCentre.X);

            InGameScreensTests.Click(cancel);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>());
        }

        [Fact]
        public void Pressing_ok_with_nothing_changed_saves_nothing()
        {
            using var run = GameRun.Start();
            var screen = OpenGameOptions(run);
            // The config's save count before OK; an equal count after OK shows that nothing was
            // written.
            int saves = MySandboxGame.Config.SaveCount;
            PressOk(screen);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGameOptionsScreen>());
            Assert.Equal(saves, MySandboxGame.Config.SaveCount);
        }
    }
}
