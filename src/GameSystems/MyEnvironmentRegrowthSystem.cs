/*
 * Runs a scheduled tick once a second that passes the current growth time, in whole seconds, to
 * every registered growable storage module. Growth time is session time shifted by an extra offset
 * that the tick builds up from GrowthMultiplier.
 */
using System.Collections.Generic;
using Medieval.WorldEnvironment.Modules;
using VRage.Session;

namespace Medieval.GameSystems
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyEnvironmentRegrowthSystem : MySessionComponent
    {
        private const long TickMilliseconds = 1000;

        private static double s_extraMilliseconds;

        public static bool Enabled = true;

        public static float GrowthMultiplier = 1f;

        public static long GameSeconds => (long)(((MySession.Static?.ElapsedGameTime.TotalMilliseconds ?? 0) + s_extraMilliseconds) / 1000);

        public readonly List<MyGrowableEnvironmentStorageModule> ModulesForUpdate = new List<MyGrowableEnvironmentStorageModule>();

        public void RegisterGrowableModule(MyGrowableEnvironmentStorageModule module)
        {
            if (!ModulesForUpdate.Contains(module))
                ModulesForUpdate.Add(module);
        }

        public void UnregisterGrowableModule(MyGrowableEnvironmentStorageModule module) => ModulesForUpdate.Remove(module);

        protected override void OnLoad()
        {
            base.OnLoad();
            s_extraMilliseconds = 0;
            AddScheduledUpdate(Tick, TickMilliseconds);
        }

        protected override void OnUnload()
        {
            RemoveScheduledUpdate(Tick);
            ModulesForUpdate.Clear();
            base.OnUnload();
        }

        private void Tick(long deltaMilliseconds)
        {
            if (!Enabled)
                return;
            // With GrowthMultiplier 2, a 1000 ms tick adds 1000 extra ms, so growth time moves two
            // seconds per real second. At 0.5 the same tick subtracts 500.
            s_extraMilliseconds += deltaMilliseconds * (GrowthMultiplier - 1f);
            long time = GameSeconds;
            // A copy is looped over so modules can unregister during their tick.
            foreach (var module in ModulesForUpdate.ToArray())
                module.OnRegrowthTick(time);
        }
    }
}
