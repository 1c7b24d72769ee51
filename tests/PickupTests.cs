using System;
using System.Linq;
using Medieval.Entities.Components.Grid;
using Medieval.GUI.ContextMenu;
using Medieval.Inventory.Items;
using Sandbox.Entities.Components;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Inventory;
using Sandbox.Game.WorldEnvironment;
using VRage.Game.Models;
using VRage.Utils;
using VRageRender.Import;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PickupTests
    {
        // The items lie on the ground before the character, which looks at them (the detector sees them on the next
        // frame) and taps the Use key.
        internal static MyEntity PickUpBeforeCharacter(GameRun run, MyDefinitionId item, int amount)
        {
            var character = MySession.Static.LocalCharacter;
            var head = MyCameraHeadHelper.GetHeadMatrix(character);
            var floating = MyFloatingObjects.Instance.Spawn(MyInventoryItem.Create(item, amount), head.Translation + head.Forward * 1.5 - head.Up, head.Forward, head.Up, null);
            ToolsTests.LookAt(character, floating.PositionComp.GetPosition());
            run.Frames(1);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            return floating;
        }

        // Logs lie on the ground before the character, which looks at them and taps the Use key: the character's pickup
        // component takes them into its inventory, on the stack of logs there, and they are gone from the world.
        [Fact]
        public void TappingUseOnAnItemOnTheGroundPicksItUpOntoItsStack()
        {
            using var run = GameRun.Start(new[] { "Pickup.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            character.GetInventory().AddItems(log, 1);
            var floating = PickUpBeforeCharacter(run, log, 2);

            Assert.True(floating.Closed);
            Assert.Empty(MySession.Static.Scene.Entities.OfType<MyFloatingObject>());
            Assert.Equal(3, character.GetInventory().GetItemAmount(log));
            Assert.Single(character.GetInventory().Items);
        }

        // A stone set down on soil (an item of the planet's environment sector) is looked at; tapping Use gathers it:
        // its yield is in the character's inventory and the item is gone from the sector.
        [Fact]
        public void TappingUseOnAGatherableItemGathersIt()
        {
            using var run = GameRun.Start(new[] { "Gather.xml" }, "-quicklaunch");
            run.Frames(2);
            var model = MyModels.GetModel(@"Models\Stone.mwm");
            model.BoundingBox = new BoundingBox(-0.5f * Vector3.One, 0.5f * Vector3.One);
            model.Dummies["gatherable"] = new MyModelDummy { Name = "gatherable", Matrix = Matrix.Identity };
            var character = MySession.Static.LocalCharacter;
            ToolsTests.Turn(character, 0, -MathHelper.PiOver4);
            run.Frames(1);
            var planet = (MyPlanet)character.Components.Get<MyTargetingComponentBase>().Detected.Entity;
            var target = character.Components.Get<MyTargetingComponentBase>().Detected.Position;
            var bag = new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "StoneBag");
            var key = ToolsTests.TakeUp(run, bag);
            ToolsTests.Click(run);
            Gui.InGameScreensTests.Tap(run, key);
            var sector = planet.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(target);

            run.Frames(1);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);

            Assert.Equal(2, character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone")));
            Assert.False(sector.DataView.LogicalSectors[0].SupportsAction(0, MyStringHash.GetOrCompute("Gather")));
        }

        // A stool (Stool.xml: a small block of one timber) placed from the toolbar: Use tapped on it, unfinished, leaves it and the HUD
        // says why; hammered up, Use tapped takes it into the inventory as its block item and it is gone. A crank's wheel, E tapped on it,
        // opens its shipped TurnWheelMenu, whose Pick up takes the wheel off its axle into the inventory. The world saved, loaded
        // and continued, the stool is still its block's item.
        [Fact]
        public void UseTappedOnABuiltBlockAndTheWheelMenusPickUpTakeItIntoTheInventory()
        {
            MyModels.GetModel(@"Models\Crank.mwm").Dummies["wheel"] = new MyModelDummy { Name = "wheel", Matrix = Matrix.CreateTranslation(1.4f, 0, 0) };
            MyModels.GetModel(@"Models\CrankWheel.mwm").Dummies["wheel"] = new MyModelDummy { Name = "wheel", Matrix = Matrix.Identity };
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml", "Crank.xml", "Stool.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var inventory = character.GetInventory();
            inventory.AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 3);
            var grid = ToolsTests.PlaceFromToolbar(run, "stool");
            var stool = grid.Entity;
            var state = stool.Get<MyGridBuildingComponent>().GetBlockState(grid.GetFirstBlock().Id);
            ToolsTests.TakeUp(run, "Hammer");
            ToolsTests.WalkUpTo(run, character, grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            Assert.Equal(1, grid.BlockCount);
            Assert.Contains(MyTexts.GetString(MyMedievalTexts.Notification_Pickup_Damaged), MyHud.Notifications.Shown.Select(n => n.GetText()));

            for (var i = 0; i < 100 && !state.IsFullyBuilt; i++)
                ToolsTests.Click(run);
            ToolsTests.Turn(character, 0.01, character.Components.Get<MyCharacterMovementComponent>().HeadPitch); // seen anew
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            Assert.Equal(1, inventory.GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_Block), "Stool")));
            Assert.True(stool.Closed);

            var crank = ToolsTests.PlaceFromToolbar(run, "crank", MyKeys.D3); // the slot after the stool's and the hammer's
            MyGridDataComponent Wheel() => MySession.Static.Scene.Entities.Select(e => e.Components.Get<MyGridDataComponent>())
                .SingleOrDefault(g => g != null && g.BlockCount == 1 && g.GetFirstBlock().Definition.Id.SubtypeName == "CrankWheel");
            var wheel = Wheel().GetBlockWorldMatrix(Wheel().GetFirstBlock()).Translation;
            // Walked up beside the wheel, away from the crank, the character looks at it.
            var side = wheel + Vector3D.Normalize(wheel - crank.GetBlockWorldMatrix(crank.GetFirstBlock()).Translation) * 2.5;
            ToolsTests.LookAt(character, side);
            ToolsTests.WalkUpTo(run, character, side);
            ToolsTests.LookAt(character, wheel);
            run.Frames(1);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            Assert.NotNull(MyContextMenuScreen.GetContextMenu("TurnWheelMenu"));
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>(), "Pick up");
            Assert.Equal(1, inventory.GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_Block), "CrankWheel")));
            Assert.Null(Wheel());
            SaveLoadTests.SaveLoadAndContinue(run, () => Assert.Equal(1, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_Block), "Stool"))));
        }
    }
}
