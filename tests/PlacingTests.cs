using System.Linq;
using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.World;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Models;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PlacingTests
    {
        // A barrel stand placed from the toolbar (its placement spot over the middle of its top); a barrel lying before the character
        // is picked up (the primary button held), carried to the stand, looked up at its spot and set on it by Use: let go there, it rests on the stand.
        [Fact]
        public void ABarrelSetOnAPlacementSpotRestsOnTheBlock()
        {
            MyModels.GetModel(@"Models\BarrelStand.mwm").Dummies["placement"] = new MyModelDummy { Name = "placement", Matrix = Matrix.CreateTranslation(0, 1.25f, 0) };
            using var run = GameRun.Start(new[] { "Building.xml", "Placing.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var barrel = CarryTests.Lay("Barrel");
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "barrel stand");
            var stand = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.GetFirstBlock().Id);
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);

            ToolsTests.LookAt(character, barrel.PositionComp.GetPosition());
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            ToolsTests.WalkUpTo(run, character, stand.PositionComp.GetPosition());
            ToolsTests.LookAt(character, stand.PositionComp.GetPosition() + stand.WorldMatrix.Up * 1.25);
            Assert.True(MySession.Static.Components.Get<MyManipulationComponent>().IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, false);
            run.Frames(60);
            Assert.True(barrel.Physics.Enabled);
            Assert.Equal(Vector3.Zero, barrel.Physics.LinearVelocity);
            // Its box (a unit cube, turned as it was carried) stands on the stand's top, its cell's half (1.25 m) over the stand's centre.
            Assert.InRange(Vector3D.Dot(barrel.PositionComp.GetPosition() - stand.PositionComp.GetPosition(), stand.WorldMatrix.Up), 1.75, 1.25 + 0.5 * System.Math.Sqrt(3));
        }

        // With nothing carried, Use on the stand's spot (looked up at from beside it) loads a projectile from the inventory: one fewer
        // there, its entity comes to rest on the stand's top.
        [Fact]
        public void APlacementSpotLoadsAProjectileFromTheInventory()
        {
            MyModels.GetModel(@"Models\BarrelStand.mwm").Dummies["placement"] = new MyModelDummy { Name = "placement", Matrix = Matrix.CreateTranslation(0, 1.25f, 0) };
            using var run = GameRun.Start(new[] { "Building.xml", "Placing.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var projectile = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "ProjectileCatapult");
            character.GetInventory().AddItems(projectile, 2);
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "barrel stand");
            var stand = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.GetFirstBlock().Id);
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);

            ToolsTests.WalkUpTo(run, character, stand.PositionComp.GetPosition());
            ToolsTests.LookAt(character, stand.PositionComp.GetPosition() + stand.WorldMatrix.Up * 1.25);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            run.Frames(60);
            Assert.Equal(1, character.GetInventory().GetItemAmount(projectile));
            var loaded = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().Single(e => e.Item.DefinitionId == projectile);
            // Its box (half a metre) stands on the stand's top, its cell's half (1.25 m) over the stand's centre.
            Assert.Equal(1.5, Vector3D.Dot(loaded.PositionComp.GetPosition() - stand.PositionComp.GetPosition(), stand.WorldMatrix.Up), 1);
        }

        // A scarecrow kit taken up (two in the inventory) and clicked at the ground before the character places a scarecrow where it
        // is aimed, standing upright; one kit is used.
        [Fact]
        public void AnEntityPlacerPlacesItsEntityUprightOnTheGround()
        {
            using var run = GameRun.Start(new[] { "Placing.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var kit = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Scarecrow");
            character.GetInventory().AddItems(kit, 1);
            ToolsTests.TakeUp(run, kit);
            ToolsTests.Turn(character, 0, -MathHelper.PiOver4);
            run.Frames(1);
            var aim = character.Components.Get<MyTargetingComponentBase>().Detected.Position;

            ToolsTests.Click(run);
            var scarecrow = MySession.Static.Scene.Entities.Single(e => e.Definition?.Id.SubtypeName == "Scarecrow");
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(aim);
            Assert.Equal(0, Vector3D.Distance(scarecrow.PositionComp.GetPosition(), aim), 2);
            Assert.Equal(1, Vector3D.Dot(scarecrow.WorldMatrix.Up, Vector3D.Normalize(aim - planet.WorldMatrix.Translation)), 3);
            Assert.Equal(1, character.GetInventory().GetItemAmount(kit));
        }
    }
}
