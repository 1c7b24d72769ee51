/*
 * Marks itself as deprecated by logging an error each time it is added to a container. It reports
 * the world origin as its interaction position and offers no interactions.
 */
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
    [MyComponent(typeof(MyObjectBuilder_CubeGridInteractionComponent))]
    public class MyCubeGridInteractionComponent : MyEntityInteractionComponent
    {
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            MyLog.Default.Error("deprecated component MyCubeGridInteractionComponent");
        }

        protected override Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey)
        {
            // Fixed origin, regardless of the triggering position or shape key.
            return Vector3D.Zero;
        }

        protected override IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D triggeringPosition, uint shapeKey)
        {
            // Yields an empty sequence rather than null.
            yield break;
        }
    }
}
