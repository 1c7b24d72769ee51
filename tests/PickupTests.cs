using System;
using System.Linq;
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
            var head = MyCameraHeadHelper.GetHeadMatrix(character);
            var floating = MyFloatingObjects.Instance.Spawn(MyInventoryItem.Create(log, 2), head.Translation + head.Forward * 1.5 - head.Up, head.Forward, head.Up, null);
            character.Components.Get<MyCharacterMovementComponent>().HeadPitch = (float)Math.Asin(Vector3D.Dot(Vector3D.Normalize(floating.PositionComp.GetPosition() - head.Translation), head.Up));

            run.Frames(1);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);

            Assert.True(floating.Closed);
            Assert.Empty(MySession.Static.Scene.Entities.OfType<MyFloatingObject>());
            Assert.Equal(3, character.GetInventory().GetItemAmount(log));
            Assert.Single(character.GetInventory().Items);
        }
    }
}
