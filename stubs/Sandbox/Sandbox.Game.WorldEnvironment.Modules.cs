// Stand-in for the engine's Sandbox.Game.WorldEnvironment.Modules: the bot spawning proxy module; it spawns nothing by itself.
using System.Collections.Generic;
using VRage.Game;

namespace Sandbox.Game.WorldEnvironment.Modules
{
    public class MyBotSpawningEnvironmentModule : MyEnvironmentModuleBase
    {
        public const float BOT_SPAWN_RANGE_MAX = 80f;

        protected override void InitInternal(MyEnvironmentSector sector, List<int> items) { }

        protected virtual bool TrySpawnBot(MyDefinitionId botDefinitionId, ItemInfo envItem) => false;
    }
}
