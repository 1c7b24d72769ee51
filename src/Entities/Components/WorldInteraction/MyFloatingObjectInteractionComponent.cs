/*
 * Handles interactions for a floating object. It offers every interaction configured for the
 * component, whatever point or shape was hit, and keeps the base class's interaction position. A
 * non-floating-object entity leaves the cached reference null and logs an error.
 */
using Sandbox.Game.Entities;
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
    [MyComponent(typeof(MyObjectBuilder_FloatingObjectInteractionComponent))]
    public class MyFloatingObjectInteractionComponent : MyEntityInteractionComponent
    {
        private MyFloatingObject FloatingObject { get; set; }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            FloatingObject = Entity as MyFloatingObject;

            if (FloatingObject == null)
            {
                MyLog.Default.Error("Entity is of incorrect type for MyFloatingObjectEntInteractionComponent");
            }
        }

        protected override IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D position, uint shapeKey)
        {
            // Returns every configured interaction id.
            return m_worldInteractionDefinitionIds.Values;
        }
    }
}
