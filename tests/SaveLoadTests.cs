using System.IO;
using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.ObjectBuilders;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders.Inventory;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using Xunit;

namespace Medieval.Game.Tests
{
    public class SaveLoadTests
    {
        private static void Tap(GameRun run, MyKeys key)
        {
            MyInput.Static.SetKey(key, true);
            run.Frames(1);
            MyInput.Static.SetKey(key, false);
            run.Frames(1);
        }

        // The in-game menu (Escape) and one of its buttons pressed.
        internal static void PressMenuButton(GameRun run, VRage.Utils.MyStringId text)
        {
            if (MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>() == null)
                Tap(run, MyKeys.Escape);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(text));
        }

        internal static System.Collections.Generic.IEnumerable<MyGuiControlBase> Descendants(IMyGuiControlsParent parent) =>
            parent.Controls.SelectMany(c => new[] { c }.Concat(c is IMyGuiControlsParent p ? Descendants(p) : Enumerable.Empty<MyGuiControlBase>()));

        internal static void SaveAs(string name)
        {
            var dialog = MyScreenManager.GetFirstScreenOfType<MyTextInputDialog>();
            dialog.Controls.OfType<MyGuiControlTextbox>().Single().Text = name;
            Gui.InGameScreensTests.Click(dialog.Controls.OfType<MyGuiControlButton>().Single());
        }

        [Fact]
        public void WorldSavedFromTheInGameMenuLoadsBackFromLoadWorld()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            MySession.Static.LocalCharacter.GetInventory().AddItems(log, 3);
            var characterId = MySession.Static.LocalCharacter.EntityId;
            var settings = (MyObjectBuilder_MedievalSessionSettings)MySession.Static.Settings;
            settings.MaximumBots = 7;
            run.Frames(30);
            var played = MySession.Static.ElapsedGameTime;

            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var first = MySession.Static.CurrentPath;
            Assert.True(File.Exists(Path.Combine(first, "Sandbox.sbc")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(first, "Entities"), "*.entity", SearchOption.AllDirectories));

            PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            SaveAs("abc");
            var refused = ((MyMessageBox)MyScreenManager.GetScreenWithFocus());
            Assert.Equal(MyTexts.GetString(MyCommonTexts.ErrorNameTooShort), refused.Text);
            Gui.InGameScreensTests.Press(refused, MyTexts.GetString(MyCommonTexts.Ok));
            Assert.False(Directory.Exists(Path.Combine(run.UserDataPath, "Saves", "abc")));
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            SaveAs("Second world");
            Assert.True(File.Exists(Path.Combine(run.UserDataPath, "Saves", "Second world", "Sandbox.sbc")));

            PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var load = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>();
            var saves = load.Controls.OfType<MyGuiControlListbox>().Single();
            Assert.Equal(2, saves.Items.Count);
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == first));
            Gui.InGameScreensTests.Click(load.Controls.OfType<MyGuiControlButton>().Single());

            Assert.True(MySession.Static.Ready);
            Assert.Equal(first, MySession.Static.CurrentPath);
            Assert.Equal(7, ((MyObjectBuilder_MedievalSessionSettings)MySession.Static.Settings).MaximumBots);
            // The played time, and the frame of the click on Load since.
            Assert.InRange(MySession.Static.ElapsedGameTime - played, System.TimeSpan.Zero, Sandbox.MySandboxGame.FrameTime);
            run.Frames(3);
            Assert.Equal(characterId, MySession.Static.LocalCharacter.EntityId);
            Assert.Equal(3, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(log));
            Assert.NotNull(MyGamePruningStructureSandbox.GetClosestPlanet(MySession.Static.LocalCharacter.GetPosition()));
        }

        // Two chests with their gold, saved and left by Exit to main menu (not saved again), come back on Continue
        // and again from Load World, which first leaves the running world.
        [Fact]
        public void ChestsOfASavedWorldComeBackAfterLeavingIt()
        {
            using var run = GameRun.Start(new[] { "TreasureMap.xml" }, "-quicklaunch");
            var gold = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Gold");
            var chests = new[] { GameRun.Spawn("Chest"), GameRun.Spawn("Chest") };
            for (var i = 0; i < 2; i++)
            {
                chests[i].PositionComp.SetPosition(MySession.Static.LocalCharacter.GetPosition() + new VRageMath.Vector3D(2, 0, i));
                chests[i].GetInventory().AddItems(gold, i + 1);
            }
            run.Frames(30);
            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var saved = MySession.Static.CurrentPath;

            void AssertChestsBack()
            {
                Assert.True(MySession.Static.Ready);
                Assert.Equal(saved, MySession.Static.CurrentPath);
                run.Frames(3);
                for (var i = 0; i < 2; i++)
                {
                    Assert.True(MySession.Static.Scene.TryGetEntity(chests[i].Id, out var chest));
                    Assert.Equal(i + 1, chest.GetInventory().GetItemAmount(gold));
                }
            }

            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonExitToMainMenu);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.No));
            run.Frames(3);
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyMedievalTexts.MainMenu_Continue));
            AssertChestsBack();

            // Load World's save, double-clicked, loads.
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var saves = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>().Controls.OfType<MyGuiControlListbox>().Single();
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved), clicks: 2);
            AssertChestsBack();
        }
    }
}
