using System;
using System.Linq;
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
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input.Devices.Keyboard;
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
    }
}
