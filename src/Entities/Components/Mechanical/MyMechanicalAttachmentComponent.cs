/*
 * Attaches a mechanical part to a parent sub-block through a physics constraint group. The
 * attachment transform is built once from the definition's orientation and returned for every
 * connection. The parent id and dummy name are saved and restored through the object builder. When
 * no parent was restored or set through SetParent, OnAddedToScene takes the first sub-block
 * neighbour in the constraint group.
 */
using Medieval.Definitions.Components.Mechanics;
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.Components.Physics;
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Components.Mechanical
{
    [MyDefinitionRequired(typeof(MyMechanicalAttachmentComponentDefinition))]
    [MyComponent(typeof(MyObjectBuilder_MechanicalAttachmentComponent))]
    public class MyMechanicalAttachmentComponent : MyBreakableConstraintAttachmentComponent
    {
        private MyTransform m_transform;
        private EntityComponentId m_parent;

        /// <inheritdoc />
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // A direct cast, so a definition of another type throws InvalidCastException.
            MyMechanicalAttachmentComponentDefinition myDef = (MyMechanicalAttachmentComponentDefinition)definition;
            m_transform = new MyTransform(ref myDef.AttachmentOrientation);
        }

        /// <inheritdoc />
        public override bool IsSerialized => true;

        /// <inheritdoc />
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_MechanicalAttachmentComponent builder = (MyObjectBuilder_MechanicalAttachmentComponent)base.Serialize(copy);

            builder.Dummy = Dummy;
            builder.Parent = m_parent;

            return builder;
        }

        /// <inheritdoc />
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            MyObjectBuilder_MechanicalAttachmentComponent myBuilder = (MyObjectBuilder_MechanicalAttachmentComponent)builder;

            Dummy = myBuilder.Dummy;
            m_parent = myBuilder.Parent;
        }

        /// <inheritdoc />
        public override MyTransform GetAttachmentTransform(MyConstraintAttachmentComponent connection)
        {
            // The connection argument is ignored; every neighbour gets the same fixed transform.
            return m_transform;
        }

        /// <inheritdoc />
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // A parent from Deserialize or SetParent is kept; the group is searched only when none
            // is set yet.
            if (m_parent.EntityId != EntityId.Null) return;

            MyPhysicsConstraintGroup group = this.GetGroup();

            if (group == null)
            {
                return;
            }

            var neighbors = group.GetNeighbors(this);

            // The first MyMechanicalSubBlockComponent neighbour wins; with none the parent stays
            // unset.
            foreach (MyConstraintAttachmentComponent neighbor in neighbors)
            {
                if (neighbor is MyMechanicalSubBlockComponent parent)
                {
                    m_parent = parent.Id;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public void SetParent(MyMechanicalSubBlockComponent parent, string dummy)
        {
            m_parent = parent.Id;
            Dummy = dummy;
        }

        /// <summary>
        /// Gets the dummy.
        /// </summary>
        public string Dummy { get; private set; }

        /// <summary>
        /// The Id of the parent component
        /// </summary>
        public EntityComponentId ParentId => m_parent;
    }
}
