using System.Linq;
using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.World;
using VRage.Utils;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class AITests
    {
        // A deer spawner item (the planet environment's bot spawner type) in the player's sector: its bot spawning module spawns deer from
        // their definitions up to the session's bot cap; they wander on the session clock.
        [Fact]
        public void SpawnedDeerMoveAndTheBotCapHolds()
        {
            using var run = GameRun.Start(new[] { "AI.xml" }, "-quicklaunch");
            run.Frames(3);
            ((Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings)MySession.Static.Settings).MaximumBots = 2;
            var position = MySession.Static.LocalCharacter.GetPosition() + new Vector3D(10, 0, 0);
            var environment = MyGamePruningStructureSandbox.GetClosestPlanet(position).Components.Get<MyPlanetEnvironmentComponent>();
            var spawner = new MyEnvironmentItemDefinition(environment.EnvironmentDefinition.Types.TryGetTypeDefinition("BotSpawner"), MyStringHash.GetOrCompute("Deer"));
            environment.GetSectorForPosition(position).DataView.LogicalSectors[0].AddItem(position, Quaternion.Identity, environment.GetItemDefinitionIndex(ref spawner));

            run.Frames(60 * 16);
            var deer = MyAIManager.Instance.ActiveAI.ToList();
            Assert.Equal(2, deer.Count);
            var start = deer[0].GetPosition();
            run.Frames(60 * 60);
            Assert.True(Vector3D.Distance(start, deer[0].GetPosition()) > 1);
            Assert.Equal(2, MyAIManager.Instance.ActiveAI.Count());
        }
    }
}
