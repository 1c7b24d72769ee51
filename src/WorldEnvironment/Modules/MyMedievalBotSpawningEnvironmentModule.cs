/*
 * Adds two checks before the base bot spawn: the bot id must resolve to an agent definition, and
 * the AI manager must allow AI at the item's world position.
 */
using Medieval.GameSystems;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Modules;
using Sandbox.Definitions;
using VRageMath;
using VRage;
using VRage.Game;

namespace Medieval.WorldEnvironment.Modules
{
    public class MyMedievalBotSpawningEnvironmentModule : MyBotSpawningEnvironmentModule
    {
        protected override bool TrySpawnBot(MyDefinitionId botDefinitionId, ItemInfo envItem)
        {
            if(Sector == null)
                return false;
            
            if (MyDefinitionManager.Get<MyAgentDefinition>(botDefinitionId) == null)
                return false;

            // Item positions are relative to the sector centre, so the sum is a world position.
            Vector3D position = Sector.SectorCenter + envItem.Position;
            if (!MyAIManager.Instance.ShouldSpawnAI(botDefinitionId, position))
                return false;

            return base.TrySpawnBot(botDefinitionId, envItem);
        }
    }
}
