using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PhantomTests
    {
        // A kiln (tests/Data/Kiln.xml) placed from the toolbar smokes within 3 m: the character walking up to it (the forward key held)
        // enters its phantom and its stamina falls; walking out (the backward key held) ends the smoke.
        [Fact]
        public void WalkingIntoAKilnsSmokeDrainsStaminaUntilTheCharacterWalksOut()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Kiln.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "kiln");
            var stamina = character.Components.Get<MyEntityStatComponent>().GetStamina();
            float Drop()
            {
                var before = stamina.Current;
                run.Frames(60);
                return before - stamina.Current;
            }
            Assert.Equal(0, Drop());

            ToolsTests.WalkUpTo(run, character, grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation);
            Assert.True(Drop() > 0);

            MyInput.Static.SetKey(MyKeys.S, true);
            run.Frames(120);
            MyInput.Static.SetKey(MyKeys.S, false);
            run.Frames(1);
            Assert.Equal(0, Drop());
        }
    }
}
