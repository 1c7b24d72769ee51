using System.Linq;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting;
using Medieval.GUI.Controls;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.Ingame.Crafting;
using Medieval.GUI.Ingame.Research;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class ResearchTests
    {
        // At a workbench the character's crafting screen lists no Planks while Carpentry, which locks it, is not researched.
        // The research key opens the handbook's research page on the first tree (the shipped one); the Woodworking tree,
        // double-clicked, lists its Carpentry node (the index bookmark lists the trees again), whose double click starts its quest; two logs picked up (the character
        // turned round) meet the quest's step, whose action unlocks Carpentry; the bench's screen then lists Planks, which craft. The research is saved
        // with the character and back when the world is continued.
        [Fact]
        public void ALockedRecipeCraftsOnceItsResearchQuestUnlocksIt()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml", "Research.xml" }, "-quicklaunch");
            run.Frames(3);
            var bench = CraftingStationTests.InSight("Workbench", @"Models\Workbench.mwm", "inventory");
            var character = MySession.Static.LocalCharacter;
            var movement = character.Components.Get<MyCharacterMovementComponent>();
            var pitch = movement.HeadPitch;
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            MyGuiControlBase[] Recipes()
            {
                Gui.InGameScreensTests.Tap(run, MyKeys.E);
                run.Frames(1);
                return Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>()).OfType<MyList>()
                    .SelectMany(list => list.Items).Where(item => item.UserData is MyCraftingRecipeDefinition).ToArray();
            }
            Assert.Empty(Recipes());
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);

            Gui.InGameScreensTests.Tap(run, MyKeys.K);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var index = Assert.IsType<MyResearchIndexPage>(handbook.LeftPage);
            Assert.Equal("Research", Gui.InGameScreensTests.Descendants(Assert.IsType<MyResearchTreeDetailPage>(handbook.RightPage)).OfType<MyGuiControlLabel>().First().Text);
            var table = Gui.InGameScreensTests.Descendants(index).OfType<MyGuiControlTable>().Single();
            string[] Rows() => Enumerable.Range(0, table.RowsCount).Select(i => ((VRage.Game.Definitions.MyVisualDefinitionBase)table.GetRow(i).UserData).DisplayNameText).ToArray();
            Assert.Equal(new[] { "Research", "Woodworking" }, Rows());
            Gui.InGameScreensTests.ClickRow(table, 1, clicks: 2);
            Assert.Contains("Carpentry", Rows());
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(handbook).OfType<MyGuiControlImageButton>()
                .Single(b => b.UserData is MyBookmark bookmark && bookmark.BookmarkIdentifier.ToString() == "Index"));
            Assert.Equal(new[] { "Research", "Woodworking" }, Rows());
            Gui.InGameScreensTests.ClickRow(table, 1, clicks: 2);
            Gui.InGameScreensTests.ClickRow(table, System.Array.IndexOf(Rows(), "Carpentry"), clicks: 2);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);

            ToolsTests.Turn(character, System.Math.PI, 0);
            PickupTests.PickUpBeforeCharacter(run, log, 2);
            var carpentry = new MyDefinitionId(typeof(Sandbox.ObjectBuilders.Definitions.MyObjectBuilder_ResearchDefinition), "Carpentry");
            Assert.True(character.Components.Get<MyResearchComponent>().IsUnlocked(carpentry));
            ToolsTests.Turn(character, System.Math.PI, pitch);
            run.Frames(1);
            var planks = Assert.Single(Recipes());
            Gui.InGameScreensTests.DoubleClick(planks);
            run.Frames(6 * 60);
            Assert.Equal(0, character.GetInventory().GetItemAmount(log));
            Assert.Equal(4, bench.Components.Get<MyCraftingComponent>().OutputInventory.GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Plank")));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);

            SaveLoadTests.PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            SaveLoadTests.PressMenuButton(run, MyCommonTexts.ScreenMenuButtonExitToMainMenu);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.No));
            run.Frames(3);
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MainMenu.MyMainMenuScreen>(), MyTexts.GetString(MyMedievalTexts.MainMenu_Continue));
            run.Frames(3);
            Assert.True(MySession.Static.LocalCharacter.Components.Get<MyResearchComponent>().IsUnlocked(carpentry));

            // The handbook set to show what is not researched too (its help button, settings bookmark and check box): the Palisades
            // variants, all locked, put on the toolbar from it; the slot key starts no placer with a locked block, the next-variant
            // key (R) and the slot key again leave the game going. A stack overflow fails here, not killing the run.
            Gui.InGameScreensTests.Tap(run, MyKeys.G);
            var book = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(book).OfType<MyGuiControlImageButton>().Single(b => b.ToolTip?.ToolTips.FirstOrDefault()?.Text.ToString() == "Inventory_ContextualHelp_Tooltip"));
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(book).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyBookmark m && m.BookmarkIdentifier.String == "SearchSettings"));
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(book).OfType<MyGuiControlCheckbox>().Single(c => c.ToolTip?.ToolTips.FirstOrDefault()?.Text.ToString() == "ScreenSearch_Settings_OnlyShowAvailable_Tooltip"));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            ToolsTests.SelectBlock(run, "palisades");
            Assert.False(MySession.Static.Components.Get<Medieval.GameSystems.Building.MyGridPlacer>().IsActive);
            Assert.Null(Record.Exception(() => Gui.InGameScreensTests.Tap(run, MyKeys.R)));
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);
        }
    }
}
