/*
 * Handles interactions for an environment sector entity. The shape key of the hit is mapped to an
 * item index in the sector. That index gives the interaction position: the sector centre plus the
 * item's stored offset. No interactions are offered for any item.
 */
using Sandbox.Game.WorldEnvironment;
using System.Collections.Generic;
using VRage.Components.Entity.WorldInteraction;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.WorldInteraction;
using VRageMath;

namespace Medieval.Entities.Components.WorldInteraction
{
    [MyComponent(typeof(MyObjectBuilder_EnvironmentInteractionComponent))]
    public class MyEnvironmentInteractionComponent : MyEntityInteractionComponent
    {
        private MyEnvironmentSector EnvironmentSector { get; set; }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // The entity must itself be a sector; otherwise this is null and an error is logged.
            EnvironmentSector = Entity as MyEnvironmentSector;

            if (EnvironmentSector == null)
            {
                MyLog.Default.Error("Entity is of incorrect type for MyEnvironmentInteractionComponent");
            }
        }

        protected override Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey)
        {
            // Get the item that was hit using the selected shape key
            EnvironmentSector.GetItemFromShapeKey(shapeKey, out int itemIndex);
            // Example: a sector centre of (100,0,0) and an item position of (2,1,0) give
            // (102,1,0).
            return EnvironmentSector.SectorCenter + EnvironmentSector.DataView.Items[itemIndex].Position;
        }

        protected override IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D triggeringPosition, uint shapeKey)
        {
            // Get the item that was hit using the selected shape key
            EnvironmentSector.GetItemFromShapeKey(shapeKey, out int itemIndex);

            // Get the definition of the item
            var definition = EnvironmentSector.GetDefinitionOfItem(itemIndex);

            // Always an empty list, so no item in the sector offers an interaction.
            return new List<MyDefinitionId>();
        }
    }
}
