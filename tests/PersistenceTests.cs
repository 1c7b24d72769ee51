using System.IO;
using Sandbox.Game.World;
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

            void WalkWhile(System.Func<bool> condition)
            {
                MyInput.Static.SetKey(MyKeys.W, true);
                for (var i = 0; i < 60000 && condition(); i++)
                    run.Frames(1);
                MyInput.Static.SetKey(MyKeys.W, false);
                run.Frames(1);
            }

            for (var trip = 0; trip < 3; trip++)
            {
                ToolsTests.Turn(character, System.Math.PI, 0);
                WalkWhile(() => session.Scene.TryGetEntity(chest.Id, out _));
                Assert.False(session.Scene.TryGetEntity(chest.Id, out _));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(session.CurrentPath, "Entities"), grid + ".entity", SearchOption.AllDirectories));

                ToolsTests.Turn(character, System.Math.PI, 0);
                WalkWhile(() => !session.Scene.TryGetEntity(chest.Id, out _));
                SaveLoadTests.AssertChestBack(chest, place);
            }
        }
    }
}
