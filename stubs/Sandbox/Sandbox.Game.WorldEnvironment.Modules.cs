// Stand-in for the engine's Sandbox.Game.WorldEnvironment.Modules: the bot spawning proxy module; every few seconds of the clock each spawner item of its sector (the item definition's subtype names the bot) tries to spawn its bot: the entity made from the bot's definition at the item, OnBeforeBotSpawned raised, the bot added to the AI component.
using System.Collections.Generic;
using System.Linq;
using Sandbox.Definitions;
using Sandbox.Game.AI;
using VRage.Components;
using VRage.Game;
using VRageMath;

namespace Sandbox.Game.WorldEnvironment.Modules
{
    public class MyBotSpawningEnvironmentModule : MyEnvironmentModuleBase
    {
        public const float BOT_SPAWN_RANGE_MAX = 80f;
        public const long SPAWN_INTERVAL_MS = 5000;

        private readonly List<int> m_items = new List<int>();

        protected override void InitInternal(MyEnvironmentSector sector, List<int> items)
        {
            m_items.AddRange(items);
            MyUpdateScheduler.Static.AddScheduledUpdate(TrySpawnBots, SPAWN_INTERVAL_MS);
        }

        public override void OnItemAdd(int item) => m_items.Add(item);

        public override void OnItemRemove(int item) => m_items.Remove(item);

        public override void Close() => MyUpdateScheduler.Static.RemoveScheduledUpdate(TrySpawnBots);

        private void TrySpawnBots(long deltaMilliseconds)
        {
            if (Sector.IsClosed || Sector.DataView == null)
                return;
            foreach (var item in m_items.ToList())
            {
                var itemDefinition = Sector.GetDefinitionOfItem(item);
                var bot = itemDefinition == null ? null : MyDefinitionManager.GetOfType<MyAgentDefinition>().FirstOrDefault(d => d.Id.SubtypeId == itemDefinition.Value.Subtype);
                if (bot != null)
                    TrySpawnBot(bot.Id, Sector.DataView.Items[item]);
            }
        }

        protected virtual bool TrySpawnBot(MyDefinitionId botDefinitionId, ItemInfo envItem)
        {
            var definition = MyDefinitionManager.Get<MyBotDefinition>(botDefinitionId);
            var scene = VRage.Session.MySession.Static?.Scene;
            var entity = definition == null ? null : scene?.CreateEntity(definition.Entity);
            if (entity == null)
                return false;
            var up = Sector.Owner == null ? Vector3D.Up : default;
            var position = Sector.SectorCenter + envItem.Position;
            Sector.Owner?.GetSurfaceZenithForPoint(ref position, out up);
            entity.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(position, Vector3D.CalculatePerpendicularVector(up), up));
            MyBotDefinition.RaiseBeforeBotSpawned(entity, definition);
            scene.ActivateEntity(entity);
            if (definition is MyAgentDefinition agent)
                MyAIComponent.Static?.AddBot(agent is MyHumanoidBotDefinition humanoid ? new MyHumanoidBot(entity, humanoid) : new MyAgentBot(entity, agent));
            return true;
        }
    }
}
