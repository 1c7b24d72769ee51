using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Entities.Components.Quests;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage.Game;
using VRage.Input.Devices.Keyboard;
using VRage.Logging;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRage.Utils;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    // Items used as a player uses them (item data in tests/Data/Food.xml: an apple, food adding 20 Food over 4 s; a letter starting its quest).
    public class UseItemsTests
    {
        private static readonly MyDefinitionId Apple = new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "Apple");

        // The character (Food just above 30) with the items in its inventory; its Food.
        private static MyEntityStat Setup(GameRun run, params MyDefinitionId[] items)
        {
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            foreach (var item in items)
                character.GetInventory().AddItems(item, 2);
            var food = character.Components.Get<MyEntityStatComponent>().GetFood();
            food.Current = 30.05f;
            return food;
        }

        // The character's inventory grid on the screen, and the slot of the item in it.
        private static MyGrid Grid(MyGuiScreenBase screen, MyDefinitionId item, out int slot)
        {
            var inventory = MySession.Static.LocalCharacter.GetInventory();
            slot = inventory.Items.ToList().FindIndex(i => i.DefinitionId == item);
            return InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().Single(c => c.Inventory == inventory).InventoryGrid;
        }

        // An apple right-clicked in the inventory screen is eaten: one fewer, Food up by its 20 over its 4 seconds.
        [Fact]
        public void FoodRightClickedInTheInventoryIsEatenOverItsTime()
        {
            using var run = GameRun.Start(new[] { "Food.xml" }, "-quicklaunch");
            var food = Setup(run, Apple);
            InGameScreensTests.Tap(run, MyKeys.I);
            var grid = Grid(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>(), Apple, out var slot);
            InGameScreensTests.ClickSlot(grid, slot, MyMouseButtons.Right);
            Assert.Equal(1, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(Apple));
            run.Frames(2 * 60);
            Assert.InRange(food.Current, 31, 45);
            run.Frames(3 * 60);
            Assert.InRange(food.Current, 49.9f, 50.1f);
        }

        // An apple dragged onto the toolbar's fifth slot lands there and its key eats it; a hammer dragged onto the first slot is
        // taken up by its key; stone, which can't be used, is not taken by the toolbar (disabled as it is dragged).
        [Fact]
        public void FoodAndAHandItemDraggedOntoTheToolbarAreUsedByTheirSlotKeys()
        {
            using var run = GameRun.Start(new[] { "Food.xml", "Tools.xml", "Inventory.xml" }, "-quicklaunch");
            MyDefinitionId hammer = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Hammer"), stone = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone");
            var food = Setup(run, Apple, hammer, stone);
            var character = MySession.Static.LocalCharacter;
            InGameScreensTests.Tap(run, MyKeys.I);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var toolbar = InGameScreensTests.Descendants(screen).OfType<MyGuiControlToolbar>().Single().ToolbarGrid;
            InGameScreensTests.DragSlot(Grid(screen, Apple, out var slot), slot, toolbar, 4);
            InGameScreensTests.DragSlot(Grid(screen, hammer, out slot), slot, toolbar, 0);
            InGameScreensTests.DragSlot(Grid(screen, stone, out slot), slot, toolbar, 2);
            Assert.Equal(Apple, ((MyToolbarItemDefinition)MyLocalToolbar.Current.GetSlotItem(4)).DefinitionId);
            Assert.Null(MyLocalToolbar.Current.GetSlotItem(2));
            InGameScreensTests.Tap(run, MyKeys.I);

            InGameScreensTests.Tap(run, MyKeys.D5);
            Assert.Equal(1, character.GetInventory().GetItemAmount(Apple));
            run.Frames(5 * 60);
            Assert.True(food.Current > 49.9f);
            InGameScreensTests.Tap(run, MyKeys.D1);
            Assert.True(character.Components.Get<MyEntityEquipmentComponent>().IsEquipped(hammer));
        }

        // A letter right-clicked in a workbench's crafting screen (the character's inventory beside its recipes) starts its quest
        // and is used up.
        [Fact]
        public void AQuestItemRightClickedStartsItsQuestAndIsUsedUp()
        {
            using var run = GameRun.Start(new[] { "Food.xml", "CraftingStation.xml" }, "-quicklaunch");
            var letter = new MyDefinitionId(typeof(Medieval.Inventory.Items.MyObjectBuilder_QuestItem), "Letter");
            Setup(run, letter);
            CraftingStationTests.InSight("Workbench", @"Models\Workbench.mwm", "inventory");
            InGameScreensTests.Tap(run, MyKeys.E);
            var grid = Grid(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Crafting.MyCraftingScreen>(), letter, out var slot);
            InGameScreensTests.ClickSlot(grid, slot, MyMouseButtons.Right);

            var quests = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
            Assert.Contains(quests.ActiveQuests, q => q.Definition.Id.SubtypeName == "Letter");
            Assert.Equal(1, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(letter));
        }

        // Food falling below 30 by itself (the shipped hunger) starts the shipped hunger quest, with no error logged; an apple
        // right-clicked in the inventory completes it.
        [Fact]
        public void GrowingHungryStartsTheHungerQuestThatEatingCompletes()
        {
            using var run = GameRun.Start(new[] { "Food.xml" }, "-quicklaunch");
            var errors = new List<string>();
            Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            var food = Setup(run, Apple);
            run.Frames(4 * 60);
            MyLog.Default.LineWritten -= onLine;
            Assert.True(food.Current < 30);
            Assert.Empty(errors);
            var quests = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
            Assert.Contains(quests.ActiveQuests, q => q.Definition.Id.SubtypeName == "Hunger");

            InGameScreensTests.Tap(run, MyKeys.I);
            var grid = Grid(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>(), Apple, out var slot);
            InGameScreensTests.ClickSlot(grid, slot, MyMouseButtons.Right);
            Assert.Contains(MyStringHash.GetOrCompute("Hunger"), quests.CompletedQuests);
        }

        // A hammer, then a pickaxe right-clicked in a workbench's crafting screen go on the toolbar and into the hand, the pickaxe
        // in place of the hammer; the slot keys switch between them.
        [Fact]
        public void ASecondToolRightClickedReplacesTheFirstInTheHand()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Pickaxe.xml", "CraftingStation.xml" }, "-quicklaunch");
            MyDefinitionId hammer = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Hammer"), pickaxe = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Pickaxe");
            Setup(run, hammer, pickaxe);
            CraftingStationTests.InSight("Workbench", @"Models\Workbench.mwm", "inventory");
            InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Crafting.MyCraftingScreen>();
            foreach (var tool in new[] { hammer, pickaxe })
                InGameScreensTests.ClickSlot(Grid(screen, tool, out var slot), slot, MyMouseButtons.Right);
            var equipment = MySession.Static.LocalCharacter.Components.Get<MyEntityEquipmentComponent>();
            Assert.Equal(new[] { pickaxe }, equipment.EquippedItems.Select(i => i.DefinitionId));
            InGameScreensTests.Tap(run, MyKeys.Escape);

            foreach (var tool in new[] { hammer, pickaxe })
            {
                var slot = Enumerable.Range(0, MyToolbar.SlotCount).Single(s => (MyLocalToolbar.Current.GetSlotItem(s) as MyToolbarItemDefinition)?.DefinitionId == tool);
                InGameScreensTests.Tap(run, (MyKeys)Enum.Parse(typeof(MyKeys), "D" + (slot + 1)));
                Assert.Equal(new[] { tool }, equipment.EquippedItems.Select(i => i.DefinitionId));
                Assert.Equal(tool, MySession.Static.LocalCharacter.Components.Get<Sandbox.Game.EntityComponents.Character.MyCharacterHandItemsComponent>().MainHand.DefinitionId);
            }
        }
    }
}
