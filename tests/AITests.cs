using System.Linq;
using Medieval.GameSystems;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.World;
using VRage.Utils;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class AITests
    {
        // An environment sector by the player with a deer spawner item: its bot spawning module spawns deer from
        // their definitions up to the session's bot cap; they wander on the session clock.
        [Fact]
        public void SpawnedDeerMoveAndTheBotCapHolds()
        {
            using var run = GameRun.Start(new[] { "AI.xml" }, "-quicklaunch");
            run.Frames(3);
            ((Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings)MySession.Static.Settings).MaximumBots = 2;
            var environment = new MyPlanetEnvironmentComponent();
            var spawner = new MyEnvironmentItemDefinition(new MyItemTypeDefinition { ProxyModules = new[] { new MyItemTypeDefinition.Module { Type = typeof(MyMedievalBotSpawningEnvironmentModule) } } }, MyStringHash.GetOrCompute("Deer"));
            var sector = new MyEnvironmentSector { SectorCenter = MySession.Static.LocalCharacter.GetPosition(), Owner = environment, DataView = new MyEnvironmentDataView() };
            sector.DataView.Items.Add(new ItemInfo { Position = new Vector3(10, 0, 0), DefinitionIndex = environment.GetItemDefinitionIndex(ref spawner) });
            sector.LoadModules();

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
