using System.IO;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.Scene;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class PersistenceTests
    {
        // A saved entity is written to its file and leaves the world when the player walks far from it (the forward key
        // held), and comes back when the player turns round and walks back.
        [Fact]
        public void EntityFarFromThePlayerIsUnloadedAndComesBackWhenThePlayerReturns()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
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

            void WalkWhile(System.Func<bool> condition)
            {
                MyInput.Static.SetKey(MyKeys.W, true);
                for (var i = 0; i < 60000 && condition(); i++)
                    run.Frames(1);
                MyInput.Static.SetKey(MyKeys.W, false);
                run.Frames(1);
            }

            WalkWhile(() => session.Scene.TryGetEntity(bench.Id, out _));
            Assert.False(session.Scene.TryGetEntity(bench.Id, out _));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(session.CurrentPath, "Entities"), bench.Id + ".entity", SearchOption.AllDirectories));

            ToolsTests.Turn(character, System.Math.PI, 0);
            WalkWhile(() => !session.Scene.TryGetEntity(bench.Id, out _));
            Assert.True(session.Scene.TryGetEntity(bench.Id, out var back));
            Assert.Equal(4, back.GetInventory().GetItemAmount(log));
        }
    }
}
