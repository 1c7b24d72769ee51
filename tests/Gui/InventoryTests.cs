/*
 * Drives the in-game inventory screen through simulated keys, clicks and drags in a quick-launched
 * world loaded with Inventory.xml. Results are checked in the inventories, the toolbar and the
 * scene, not in the screen. Each test starts its own GameRun, disposed at the end of its using
 * scope, and runs frames after changes so the session catches up. Grids are found by matching each
 * MyInventoryControl to the inventory it shows, and InGameScreensTests helpers turn slot indexes
 * into clicks and drags, so the slot order after each move decides which stack the next step
 * touches.
 */
using System.Linq;
using Medieval;
using Medieval.Entities.Inventory;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Game.Entities;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    public class InventoryTests
    {
        // The character looks at a woodpile that takes only logs and taps Use: the inventory screen shows the character's
        // inventory beside the woodpile's. Logs dragged onto the woodpile's grid go there, onto the stack already there, and
        // a shift-click there takes them all back (the transfer request); stone dragged there is refused; stone dragged out
        // of the screen with Shift asks the amount (one typed), and without, confirmed; it lies on the ground before the character.
        [Fact]
        public void ItemsDraggedInTheInventoryScreenMoveStackAreRefusedByAConstraintAndDropToTheGround()
        {
            // Three frames let the quick-launched session finish loading before the character and
            // the woodpile are read.
            using var run = GameRun.Start(new[] { "Inventory.xml" }, "-quicklaunch");
            run.Frames(3);
            var pile = CraftingStationTests.InSight("Woodpile", @"Models\Woodpile.mwm", "inventory");
            MyDefinitionId log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log"), stone = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone");
            var character = MySession.Static.LocalCharacter;
            // Clearing first makes slot 0 the logs and slot 1 the stone, which the index-based
            // drags below rely on.
            character.GetInventory().Clear();
            character.GetInventory().AddItems(log, 3);
            character.GetInventory().AddItems(stone, 2);
            // One log already in the woodpile shows that moved logs join the existing stack: 3 + 1
            // = 4 in a single item.
            pile.GetInventory().AddItems(log, 1);
            run.Frames(1);

            InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var controls = InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().ToArray();
            // Single also asserts that exactly one control shows each inventory.
            var mine = controls.Single(c => c.Inventory == character.GetInventory()).InventoryGrid;
            var theirs = controls.Single(c => c.Inventory == pile.GetInventory()).InventoryGrid;
            // Every drag starts from the character's own grid; a null target is the drag out of
            // the screen.
            void Drag(int index, MyGrid to) => InGameScreensTests.DragSlot(mine, index, to);

            Drag(0, theirs);
            Assert.Equal(0, character.GetInventory().GetItemAmount(log));
            Assert.Equal(4, pile.GetInventory().GetItemAmount(log));
            Assert.Single(pile.GetInventory().Items);
            MyInput.Static.SetKey(MyKeys.LeftShift, true);
            // Shift held on the woodpile's slot 0 takes the whole stack of 4 back, leaving the
            // woodpile empty.
            InGameScreensTests.ClickSlot(theirs, 0);
            MyInput.Static.SetKey(MyKeys.LeftShift, false);
            Assert.Equal(4, character.GetInventory().GetItemAmount(log));
            Assert.Empty(pile.GetInventory().Items);

            // With the logs gone out and back, slot 0 now holds the stone, so this drag tries
            // stone on the log-only woodpile and both counts stay as they were.
            Drag(0, theirs);
            Assert.Equal(2, character.GetInventory().GetItemAmount(stone));
            Assert.Equal(0, pile.GetInventory().GetItemAmount(stone));

            MyInput.Static.SetKey(MyKeys.Shift, true);
            Drag(0, null);
            MyInput.Static.SetKey(MyKeys.Shift, false);
            // A backspace clears the amount box before 1 is typed, so Enter drops one of the two
            // stones.
            InGameScreensTests.Type(run, "\b1");
            InGameScreensTests.Tap(run, MyKeys.Enter);
            Assert.Equal(1, character.GetInventory().GetItemAmount(stone));
            // Without Shift the whole remaining stack goes and a dialog asks first; Yes drops the
            // last stone.
            Drag(0, null);
            InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), VRage.MyTexts.GetString(MyCommonTexts.Yes));
            Assert.Equal(0, character.GetInventory().GetItemAmount(stone));
            var dropped = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().ToArray();
            // The two drops make two floating objects of one stone each, not one merged stack of
            // two.
            Assert.Equal(new[] { 1, 1 }, dropped.Select(d => d.Item.Amount));
            // The distance is measured in every direction, so this checks nearness to the
            // character, not which side the stones lie on.
            Assert.All(dropped, d => Assert.InRange((d.PositionComp.GetPosition() - character.PositionComp.GetPosition()).Length(), 0.5, 2.5));
        }

        // The inventory key opens the inventory screen; an item right-clicked there goes on the toolbar.
        [Fact]
        public void AnItemRightClickedInTheInventoryScreenGoesOnTheToolbar()
        {
            using var run = GameRun.Start(new[] { "Inventory.xml" }, "-quicklaunch");
            run.Frames(3);
            var stone = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone");
            var character = MySession.Static.LocalCharacter;
            // The inventory is not cleared here, so the stone's slot is looked up below rather
            // than assumed to be 0.
            character.GetInventory().AddItems(stone, 1);

            InGameScreensTests.Tap(run, MyKeys.I);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var mine = InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().Single(c => c.Inventory == character.GetInventory()).InventoryGrid;
            // A right-button click on the stone's slot is the action expected to put it on the
            // toolbar.
            InGameScreensTests.ClickSlot(mine, character.GetInventory().Items.ToList().FindIndex(i => i.DefinitionId == stone), VRage.Input.Devices.Mouse.MyMouseButtons.Right);

            var toolbar = Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current;
            // Every toolbar slot is scanned, so the stone may land on any of them; empty slots and
            // other kinds of toolbar items are dropped by OfType.
            Assert.Contains(Enumerable.Range(0, toolbar.ItemCount).Select(toolbar.GetItemAtIndex).OfType<Sandbox.Game.Screens.Helpers.MyToolbarItemDefinition>(), item => item.DefinitionId == stone);
        }

        // Logs lie on the ground beside the character: the inventory key shows them in the screen's ground inventory, and
        // dragged across onto the character's inventory they are taken from the ground into it.
        [Fact]
        public void TheInventoryScreenShowsTheItemsOnTheGroundAndTakesThem()
        {
            using var run = GameRun.Start(new[] { "Inventory.xml" }, "-quicklaunch");
            run.Frames(3);
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            var character = MySession.Static.LocalCharacter;
            var at = character.WorldMatrix;
            // Two logs are spawned as one floating object 2 m ahead of the character along its
            // facing.
            var floating = MyFloatingObjects.Instance.Spawn(MyInventoryItem.Create(log, 2), at.Translation + at.Forward * 2, at.Forward, at.Up, null);
            run.Frames(1);

            InGameScreensTests.Tap(run, MyKeys.I);
            // Ten frames run before the grids are read, giving the ground inventory time to list
            // the spawned logs.
            run.Frames(10);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var controls = InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().ToArray();
            // The ground inventory is told apart by its type, since no entity the test holds owns
            // it.
            var ground = controls.Single(c => c.Inventory is MyGroundInventory).InventoryGrid;
            var mine = controls.Single(c => c.Inventory == character.GetInventory()).InventoryGrid;
            // Each grid slot carries its MyInventoryItem in UserData, the link from the drawn slot
            // back to the item.
            Assert.Equal(log, ((MyInventoryItem)ground.GetItemAt(0).UserData).DefinitionId);

            InGameScreensTests.DragSlot(ground, 0, mine);
            run.Frames(1);
            Assert.Equal(2, character.GetInventory().GetItemAmount(log));
            // Taking the whole stack closes the floating object itself.
            Assert.True(floating.Closed);
        }

        // With no container open, half the logs Ctrl-clicked (20: 10 left), a stone Alt-clicked (3: 2 left) and the other logs dragged
        // onto the ground's grid lie in the world before the character, where the ground lists them; dragged back, they are taken.
        [Fact]
        public void ItemsMovedToTheGroundLieBeforeTheCharacterAndAreTakenBack()
        {
            using var run = GameRun.Start(new[] { "Inventory.xml" }, "-quicklaunch");
            run.Frames(3);
            MyDefinitionId log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log"), stone = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone");
            var character = MySession.Static.LocalCharacter;
            var inventory = character.GetInventory();
            // Cleared so slot 0 is the 20 logs and slot 1 the 3 stones.
            inventory.Clear();
            inventory.AddItems(log, 20);
            inventory.AddItems(stone, 3);

            InGameScreensTests.Tap(run, MyKeys.I);
            var controls = InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>()).OfType<MyInventoryControl>().ToArray();
            var ground = controls.Single(c => c.Inventory is MyGroundInventory).InventoryGrid;
            var mine = controls.Single(c => c.Inventory == inventory).InventoryGrid;
            // Ctrl on slot 0 moves half the logs (20 → 10 left) and Alt on slot 1 a single stone
            // (3 → 2 left); each key is released before the next click.
            foreach (var (key, slot) in new[] { (MyKeys.LeftControl, 0), (MyKeys.LeftAlt, 1) })
            {
                MyInput.Static.SetKey(key, true);
                InGameScreensTests.ClickSlot(mine, slot);
                MyInput.Static.SetKey(key, false);
            }
            Assert.Equal(10, inventory.GetItemAmount(log));
            Assert.Equal(2, inventory.GetItemAmount(stone));
            // After the two clicks slot 0 still holds the remaining 10 logs, which this drag sends
            // to the ground grid.
            InGameScreensTests.DragSlot(mine, 0, ground);
            Assert.Equal(0, inventory.GetItemAmount(log));
            // Sixty frames pass before the scene's floating objects are read.
            run.Frames(60);

            var lying = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().ToArray();
            // 10 + 1 + 10 = 21 items lie in the world, summed across however many floating objects
            // they form.
            Assert.Equal(21, lying.Sum(d => d.Item.Amount));
            // The offset is projected on the character's forward axis, so each must lie 0.5 to 1.5
            // m in front, whatever its sideways spread.
            Assert.All(lying, d => Assert.InRange(Vector3D.Dot(d.PositionComp.GetPosition() - character.PositionComp.GetPosition(), character.WorldMatrix.Forward), 0.5, 1.5));
            // GetItemsCount(true) bounds the walk over listed slots; logs may be listed as one
            // stack or several, so amounts are summed per type.
            var listed = Enumerable.Range(0, ground.GetItemsCount(true)).Select(i => (MyInventoryItem)ground.GetItemAt(i).UserData).ToArray();
            Assert.Equal(20, listed.Where(i => i.DefinitionId == log).Sum(i => i.Amount));
            Assert.Equal(1, listed.Where(i => i.DefinitionId == stone).Sum(i => i.Amount));
            // Each drag empties slot 0 and the next listed item moves up into it, so dragging slot
            // 0 once per listed item takes everything back: 20 logs, and the stone up to 3.
            foreach (var item in listed)
                InGameScreensTests.DragSlot(ground, 0, mine);
            Assert.Equal(20, inventory.GetItemAmount(log));
            Assert.Equal(3, inventory.GetItemAmount(stone));
        }
    }
}
