/*
 * Loads a projectile item and resolves its ammo definition by id at load time. The dependency
 * attribute names the ammo definition type that this lookup needs.
 */
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;

using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

using Medieval.ObjectBuilders.Definitions.Inventory;

namespace Medieval.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_ProjectileItemDefinition))]
    [MyDependency(typeof(MyProjectileAmmoDefinition))]
    public class MyProjectileItemDefinition : MyInventoryItemDefinition
    {
        public MyProjectileAmmoDefinition Ammo;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_ProjectileItemDefinition definition = builder as MyObjectBuilder_ProjectileItemDefinition;
            Ammo = MyDefinitionManager.Get<MyProjectileAmmoDefinition>((MyDefinitionId)definition.Ammo);
            // A missing ammo definition aborts loading with a MyDefinitionException that names
            // this item's id and the requested ammo id.
            if (Ammo == null)
                throw new MyDefinitionException($"{Id} specifies {definition.Ammo} as its ammo, but the definition was not found!");
        }
    }
}
