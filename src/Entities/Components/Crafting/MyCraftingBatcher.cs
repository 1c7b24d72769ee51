/*
 * Brings a newly registered crafting component up to date by simulating the time that passed while
 * it was unloaded, capped at the session's total elapsed game time.
 */
using System;
using Sandbox.Game.World;

namespace Medieval.Entities.Components.Crafting
{
    public class MyCraftingBatcher
    {
        public static MyCraftingBatcher Instance { get; } = new MyCraftingBatcher();

        public void RegisterComponent(MyCraftingComponent component, TimeSpan timeSinceLastLoad)
        {
            var now = MySession.Static.ElapsedGameTime;
            component.SimulatePassageOfTime(timeSinceLastLoad < now ? timeSinceLastLoad : now, now);
        }
    }
}
