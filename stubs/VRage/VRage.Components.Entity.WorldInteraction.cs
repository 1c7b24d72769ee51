// Stand-in for the engine's VRage.Components.Entity.WorldInteraction: the base of components that tell which world interactions (by definition id) apply at a point of their entity.
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Components;
using VRageMath;

namespace VRage.Components.Entity.WorldInteraction
{
    public abstract class MyEntityInteractionComponent : MyEntityComponent
    {
        protected readonly Dictionary<string, MyDefinitionId> m_worldInteractionDefinitionIds = new Dictionary<string, MyDefinitionId>();

        public void SetWorldInteraction(string name, MyDefinitionId id) => m_worldInteractionDefinitionIds[name] = id;

        public IEnumerable<MyDefinitionId> GetWorldInteractions(Vector3D position, uint shapeKey) => GetValidWorldInteractions(position, shapeKey);

        public Vector3D GetInteractionPosition(Vector3D triggeringPosition, uint shapeKey) => GetInteractionEntityPosition(triggeringPosition, shapeKey);

        protected virtual Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey) => Entity?.PositionComp.GetPosition() ?? triggeringPosition;

        protected abstract IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D position, uint shapeKey);
    }
}
