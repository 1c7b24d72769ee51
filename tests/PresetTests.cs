/*
 * Drives the main menu's New game flow the way a player would, through the GUI helpers. Each test
 * starts a game run, with a preset data file or none, answers the start questions and opens New
 * game. It then acts on preset cards and on the Customize and Save Preset screens, running frames
 * between presses so that screens can open and close before the next lookup. The assertions then
 * read the started session or the presets folder. The test that saves "My preset" deletes its file
 * in a finally block, and the delete test removes "Spare" through the card's own Yes.
 */
using System.IO;
using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.GUI.MainMenu.ScenarioPresets;
using Medieval.ObjectBuilders;
using Sandbox.Game.GUI;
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
            // The run is disposed at the end of the method by the using declaration.
            using var run = GameRun.Start(new[] { "Preset.xml" });
            run.Frames(1);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            // The presets sorted by name, the second (this one) selected and its button focused.
            Gui.InGameScreensTests.Click(Assert.IsType<MyGuiControlImageButton>(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl));
            run.Frames(1);
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>(), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play));
            // Three frames give the world time to start before its settings are read.
            run.Frames(3);

            // IsType demands the exact type, so a base settings object, one that ignored the
            // preset's own settings type, fails here before any value is compared.
            var settings = Assert.IsType<MyObjectBuilder_MedievalSessionSettings>(MySession.Static.Settings);
            Assert.Equal(3, settings.MaximumBots);
            Assert.Equal(5f, settings.InventorySizeMultiplier);
        }

        // A preset needing a workshop mod can't have it downloaded. Played from its card's Play in New game, and online
        // (Friends) from Customize (its card's gear, tooltip Configure), an error is shown over the screen it was played
        // from: no world starts and no blank loading screen is left behind.
        [Fact]
        public void APresetWhoseModsFailToDownloadSaysSoAndGoesBack()
        {
            using var run = GameRun.Start(new[] { "ModPreset.xml" });
            run.Frames(1);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            var newGame = MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>();
            // Single fails unless exactly one visible card has this title; hidden cards with the
            // same title are skipped by the Visible check.
            var card = Gui.InGameScreensTests.Descendants(newGame).OfType<MyScenarioPresetControl>().Single(c => c.Visible && c.Title == "Woods with a workshop mod");
            // Shared by both ways of playing, so each route gets the same checks, ending with the
            // message box dismissed and focus back on the screen passed in.
            void PlayFails(MyGuiScreenBase playedFrom)
            {
                run.Frames(3);
                // MySession.Static may be null when no world was ever created; the ?? false counts
                // that case as not ready.
                Assert.False(MySession.Static?.Ready ?? false);
                Assert.Null(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Helpers.MyGuiScreenBlank>());
                var error = Assert.IsAssignableFrom<MyMessageBox>(MyScreenManager.GetScreenWithFocus());
                Assert.Equal(MyTexts.GetString(MyCommonTexts.DialogTextDownloadModsFailed), error.Text);
                Gui.InGameScreensTests.Press(error, MyTexts.GetString(MyCommonTexts.Ok));
                run.Frames(1);
                // Assert.Same requires the very screen instance that started the play, not just
                // one of the same type.
                Assert.Same(playedFrom, MyScreenManager.GetScreenWithFocus());
            }

            Gui.InGameScreensTests.Click(card.StartButton);
            PlayFails(newGame);

            // The gear is found by its tooltip text; ToolTip?. skips buttons without a tooltip,
            // and Single fails if none or several match.
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(card).OfType<MyGuiControlImageButton>().Single(b => b.ToolTip?.ToolTips[0].Text == MyTexts.GetString(MyMedievalTexts.NewGameScreen_Preset_Configure)));
            run.Frames(1);
            var customize = MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>();
            // Friends is pressed before Play, so this second attempt takes the online route.
            Gui.InGameScreensTests.Press(customize, MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModeFriends));
            Gui.InGameScreensTests.Press(customize, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play));
            PlayFails(customize);
        }

        // Customize (Creative) → Save Preset: an empty name is refused; saved under a name, the
        // preset is listed in New game and its Play starts a world with its settings.
        [Fact]
        public void APresetSavedFromCustomizeStartsAWorldWithItsSettings()
        {
            using var run = GameRun.Start();
            run.Frames(1);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            // IsType fails if focus rests on anything but an image button, which would mean New
            // game opened with a different focus.
            Gui.InGameScreensTests.Click(Assert.IsType<MyGuiControlImageButton>(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl));
            run.Frames(1);
            var customize = MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>();
            // Creative is chosen before saving so the preset carries it; the check after Play
            // reads it back.
            Gui.InGameScreensTests.Press(customize, MyTexts.GetString(MyCommonTexts.WorldSettings_GameModeCreative));
            Gui.InGameScreensTests.Press(customize, MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_SavePreset));
            run.Frames(1);
            var save = MyScreenManager.GetFirstScreenOfType<MySavePresetScreen>();
            var name = Gui.InGameScreensTests.Descendants(save).OfType<MyGuiControlTextbox>().Single();
            // Built before the try so the finally can delete the file even when an assert fails;
            // File.Delete does not throw when the file was never written.
            var path = Path.Combine(MyScenarioPresetManager.PresetsFolder, "My preset.sbp");
            try
            {
                // One backspace per current character empties the box, so a 10-character default
                // name gets ten backspaces.
                Gui.InGameScreensTests.Type(run, new string('\b', name.Text.Length));
                Gui.InGameScreensTests.Press(save, MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave));
                // A plain cast: if focus went anywhere but a message box, the test stops with an
                // InvalidCastException.
                var refused = (MyMessageBox)MyScreenManager.GetScreenWithFocus();
                Assert.Equal(MyTexts.GetString(MyMedievalTexts.SavePresetsScreen_EmptyName), refused.Text);
                Gui.InGameScreensTests.Press(refused, MyTexts.GetString(MyCommonTexts.Ok));
                // After the message box closes, clicking the textbox gives it focus again so the
                // typed name lands there.
                Gui.InGameScreensTests.Click(name);
                Gui.InGameScreensTests.Type(run, "My preset");
                Gui.InGameScreensTests.Press(save, MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave));
                Assert.True(File.Exists(path));
                // The save screen fades out for a second (of the clock) before it closes.
                for (var i = 0; i < 30 && MyScreenManager.GetFirstScreenOfType<MySavePresetScreen>() != null; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    run.Frames(1);
                }
                var preset = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>()).OfType<MyScenarioPresetControl>().Single(c => c.Visible && c.Title == "My preset");
                Gui.InGameScreensTests.Click(preset.StartButton);
                run.Frames(3);

                // Ready after three frames shows the saved preset started a world rather than
                // failing on the way.
                Assert.True(MySession.Static.Ready);
                Assert.Equal(VRage.Library.Utils.MyGameModeEnum.Creative, MySession.Static.Settings.GameMode);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A preset saved from Customize: its card's top-right button (its tooltip Delete) asks first; No keeps the card and
        // its file, Yes removes both.
        [Fact]
        public void ASavedPresetIsDeletedFromItsCard()
        {
            using var run = GameRun.Start();
            run.Frames(1);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            Gui.InGameScreensTests.Click(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl);
            run.Frames(1);
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>(), MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_SavePreset));
            run.Frames(1);
            var save = MyScreenManager.GetFirstScreenOfType<MySavePresetScreen>();
            // Clearing and typing the new name happen in one Type call; the name becomes the file
            // name Spare.sbp.
            Gui.InGameScreensTests.Type(run, new string('\b', Gui.InGameScreensTests.Descendants(save).OfType<MyGuiControlTextbox>().Single().Text.Length) + "Spare");
            Gui.InGameScreensTests.Press(save, MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave));
            // Same wait as in the save test, for the save screen to fade out and close.
            for (var i = 0; i < 30 && MyScreenManager.GetFirstScreenOfType<MySavePresetScreen>() != null; i++)
            {
                System.Threading.Thread.Sleep(100);
                run.Frames(1);
            }
            var path = Path.Combine(MyScenarioPresetManager.PresetsFolder, "Spare.sbp");
            // Queried anew on each call, so it returns null through SingleOrDefault once the card
            // is gone.
            MyScenarioPresetControl Card() => Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>()).OfType<MyScenarioPresetControl>().SingleOrDefault(c => c.Visible && c.Title == "Spare");
            // Found once and reused by both answers; this holds only while the card survives,
            // which the No answer leaves it to do.
            var delete = Gui.InGameScreensTests.Descendants(Card()).OfType<MyGuiControlImageButton>().Single(b => b.ToolTip?.ToolTips[0].Text == MyTexts.GetString(MyMedievalTexts.NewGameScreen_Preset_Delete));
            // The delete button opens a confirmation box; the answer is pressed on whichever
            // screen then has focus.
            void Answer(VRage.Utils.MyStringId button)
            {
                Gui.InGameScreensTests.Click(delete);
                Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(button));
            }

            Answer(MyCommonTexts.No);
            Assert.NotNull(Card());
            Assert.True(File.Exists(path));
            Answer(MyCommonTexts.Yes);
            Assert.Null(Card());
            Assert.False(File.Exists(path));
        }
    }
}
