// Stand-in for the engine's Sandbox.Definitions: the physical model handler, research and projectile ammo definitions.
using System.Collections.Generic;
using System.Linq;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class PhysicalModelDefinitionHandler : MyDefinitionHandler
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ResearchDefinition))]
    public class MyResearchDefinition : MyDefinitionBase
    {
        public List<MyDefinitionId> Entries = new List<MyDefinitionId>();

        public static List<MyResearchDefinition> IsLockedBy(MyDefinitionId id) => MyDefinitionManager.GetOfType<MyResearchDefinition>().Where(r => r.Entries.Contains(id)).ToList();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ProjectileAmmoDefinition))]
    public class MyProjectileAmmoDefinition : MyInventoryItemDefinition
    {
        public float ProjectileMassDamage;
        public List<MyEffectOperation> AppliedEffects = new List<MyEffectOperation>();
    }
}
