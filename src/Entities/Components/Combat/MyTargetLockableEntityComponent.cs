/*
 * Gives an entity a world-space aim point, which is a definition offset in local space transformed
 * by the entity's world matrix. It also reports whether the entity still exists and is not
 * closing.
 */
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Combat;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;
using VRage.Game;

namespace Medieval.Entities.Components.Combat
{
    [MyComponent(typeof(MyObjectBuilder_TargetLockableEntityComponent))]
    public class MyTargetLockableEntityComponent : MyEntityComponent
    {
        MyTargetLockableEntityComponentDefinition m_definition;

        /// <summary>
        /// Zero when Init received no definition or a definition of another type, since the cast
        /// there uses as.
        /// </summary>
        public Vector3 TargetingOffset { get { return m_definition == null ? Vector3.Zero : m_definition.TargetingOffset; } }
        /// <summary>
        /// For example, an offset of (0, 1.5, 0) yields the point 1.5 units along the entity's
        /// local up axis from its origin.
        /// </summary>
        public Vector3D TargetingPosition { get { return Vector3D.Transform(TargetingOffset, Entity.PositionComp.WorldMatrix); } }

        public bool IsValidTarget
        {
            get
            {
                if (Entity == null || Entity.MarkedForClose)
                    return false;

                return true;
            }
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyTargetLockableEntityComponentDefinition;
        }
    }
}
