// Stand-in for the engine's Sandbox.Definitions: the physical model handler, research and projectile ammo definitions.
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
        public readonly System.Collections.Generic.List<MyDefinitionId> Entries = new System.Collections.Generic.List<MyDefinitionId>();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ProjectileAmmoDefinition))]
    public class MyProjectileAmmoDefinition : MyInventoryItemDefinition
    {
    }
}
