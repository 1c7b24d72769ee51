// Stand-in for the engine's Sandbox.Game.Entities.Entity.Stats.Extensions: the entity-died event any stat component can raise, and the stamina stat's name.
using VRage.Game.Entity;
using VRage.Utils;

namespace Sandbox.Game.Entities.Entity.Stats.Extensions
{
    public static class MyEntityHealthExtensions
    {
        public delegate void EntityDiedDelegate(MyEntity entity);

        private static event EntityDiedDelegate s_onDied;

        public static void RegisterOnDiedEvent(this MyEntityStatComponent stats, EntityDiedDelegate handler) => s_onDied += handler;

        public static void UnregisterOnDiedEvent(this MyEntityStatComponent stats, EntityDiedDelegate handler) => s_onDied -= handler;

        public static void RaiseOnDied(MyEntity entity) => s_onDied?.Invoke(entity);
    }

    public static class MyEntityStaminaExtensions
    {
        public static readonly MyStringHash DefaultStatStamina = MyStringHash.GetOrCompute("Stamina");
    }
}
