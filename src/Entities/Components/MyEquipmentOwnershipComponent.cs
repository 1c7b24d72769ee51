/*
 * When an equipment item enters a scene, its owner is set to the identity of the player
 * controlling the entity that holds the item's container.
 */
using ObjectBuilders.Components.Ownership;
using Sandbox.Game.Players;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_EquipmentOwnershipComponent))]
    [MyDependency(typeof(MyInventoryItemComponent))]
    public class MyEquipmentOwnershipComponent : MyEntityOwnershipComponent
    {
        public override string DebugName => "Equipment Ownership";

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            MyInventoryItemComponent item = Container.Get<MyInventoryItemComponent>();
            // If there is no container or no controlling player, the owner that was already set
            // stays unchanged.
            if (item == null || item.ItemContainer == null)
                return;
            MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(item.ItemContainer.Entity);
            if (controllingPlayer == null)
                return;
            OwnerId = controllingPlayer.Identity.Id;
        }
    }
}
