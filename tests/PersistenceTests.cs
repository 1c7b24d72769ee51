using System.IO;
using Sandbox.Game.World;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.Scene;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PersistenceTests
    {
        // A saved entity is written to its file and leaves the world when no viewer is near, and comes back when one returns.
        [Fact]
        public void EntityFarFromThePlayerIsUnloadedAndComesBackWhenThePlayerReturns()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml", "Persistence.xml" }, "-quicklaunch");
            var session = MySession.Static;
            var character = session.LocalCharacter;
            var home = character.GetPosition();
            var bench = session.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Bench"));
            bench.PositionComp.SetPosition(home + new Vector3D(2, 0, 0));
            session.Scene.ActivateEntity(bench);
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            bench.GetInventory().AddItems(log, 4);
            run.Frames(60);
            Assert.True(session.Scene.TryGetEntity(bench.Id, out _));

            character.PositionComp.SetPosition(home + new Vector3D(5000, 0, 0));
            run.Frames(60);
            Assert.False(session.Scene.TryGetEntity(bench.Id, out _));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(session.CurrentPath, "Entities"), bench.Id + ".entity", SearchOption.AllDirectories));

            character.PositionComp.SetPosition(home);
            run.Frames(60);
            Assert.True(session.Scene.TryGetEntity(bench.Id, out var back));
            Assert.Equal(4, back.GetInventory().GetItemAmount(log));
        }
    }
}
