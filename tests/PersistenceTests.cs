using System.IO;
using System.Linq;
using Medieval.Entities.Components.Mechanical;
using Sandbox.Game.World;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Inventory;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PersistenceTests
    {
        // A chest placed with its flints is written to its grid's file and leaves the world when the player walks far from it
        // (the forward key held), and comes back in place with them when the player turns round and walks back; three times.
        [Fact]
        public void APlacedChestFarFromThePlayerIsUnloadedAndComesBackWhenThePlayerReturns()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "ChestBlock.xml" }, "-quicklaunch");
            run.Frames(2);
            var session = MySession.Static;
            var character = session.LocalCharacter;
            var chest = SaveLoadTests.PlaceChestWithFlints(run);
            var (place, grid) = (chest.GetPosition(), chest.Parent.Id);
            run.Frames(60);

            for (var trip = 0; trip < 3; trip++)
            {
                ToolsTests.Turn(character, System.Math.PI, 0);
                WalkWhile(run, () => session.Scene.TryGetEntity(chest.Id, out _));
                Assert.False(session.Scene.TryGetEntity(chest.Id, out _));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(session.CurrentPath, "Entities"), grid + ".entity", SearchOption.AllDirectories));

                ToolsTests.Turn(character, System.Math.PI, 0);
                WalkWhile(run, () => !session.Scene.TryGetEntity(chest.Id, out _));
                SaveLoadTests.AssertChestBack(chest, place);
            }
        }

        // The forward key (W) held while the condition holds.
        private static void WalkWhile(GameRun run, System.Func<bool> condition)
        {
            MyInput.Static.SetKey(MyKeys.W, true);
            for (var i = 0; i < 60000 && condition(); i++)
                run.Frames(1);
            MyInput.Static.SetKey(MyKeys.W, false);
            run.Frames(1);
        }

        // Two posts tied by the rope tool leave the world when the player walks far from them, and come back tied by one rope when he walks back.
        [Fact]
        public void TiedPostsFarFromThePlayerComeBackTiedWhenThePlayerReturns()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Rope.xml" }, "-quicklaunch");
            run.Frames(2);
            var session = MySession.Static;
            var character = session.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 2);
            var at = character.PositionComp.WorldMatrix;
            var first = ToolsTests.PlaceFromToolbar(run, "post");
            ToolsTests.LookAt(character, at.Translation + at.Right * 9.8);
            run.Frames(2);
            var posts = new[] { first, ToolsTests.ClickPlace(run) };
            var ids = posts.Select(p => p.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(p.GetFirstBlock().Id).Id).ToList();
            ToolsTests.TakeUp(run, "Rope");
            SaveLoadTests.TieEach(run, posts);
            MyEntity Block(int i) => session.Scene.TryGetEntity(ids[i], out var entity) ? entity : null;

            ToolsTests.Turn(character, System.Math.PI, 0);
            WalkWhile(run, () => Block(0) != null || Block(1) != null);
            ToolsTests.Turn(character, System.Math.PI, 0);
            WalkWhile(run, () => Block(0) == null || Block(1) == null);
            run.Frames(2);
            var rope = Assert.Single(Block(0).Get<MyMechanicalRopeAttachmentComponent>().Constraints);
            Assert.Same(rope, Assert.Single(Block(1).Get<MyMechanicalRopeAttachmentComponent>().Constraints));
        }
    }
}
