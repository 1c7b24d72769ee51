/*
 * Lets an entity be a rope endpoint joined to another such endpoint by a MyRopeConstraint in a
 * physics constraint group. On entering the scene it places the attachment point at the model
 * dummy whose name starts with "detector_rope", or at the entity origin. Rope state is read from
 * the group: group membership with neighbours means a rope exists, and sharing a group means two
 * endpoints are joined. Attaching links both components with a new constraint, and detaching
 * unlinks one or all neighbours.
 */
using System;
using System.Linq;
using Medieval.Definitions.Physics;
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.Components.Physics;
using VRage.Definitions.Physics;
using VRage.Entity.EntityComponents;
using VRage.Game.Components;
using VRage.Scene;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace Medieval.Entities.Components.Mechanical
{
    [MyComponent(typeof(MyObjectBuilder_MechanicalRopeAttachmentComponent))]
    public class MyMechanicalRopeAttachmentComponent : MyBreakableConstraintAttachmentComponent, IMyRopeAttachmentComponent
    {
        private MyTransform m_attachmentTransform;

        /// <inheritdoc />
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            MyTransform transform = MyTransform.Identity;

            MyModelComponent modelContainer = Entity.ModelComp;

            if (modelContainer?.Model is not null)
            {
                // Only the first matching dummy is used, and only its translation, so the dummy's
                // rotation does not affect the attachment.
                MyModelDummy dummy = modelContainer.Model.Dummies.FirstOrDefault(x => x.Name.StartsWith("detector_rope"));

                if (dummy is not null)
                {
                    Vector3 localPosition = dummy.Matrix.Translation;
                    transform = new MyTransform(ref localPosition);
                }
            }

            m_attachmentTransform = transform;
        }

        /// <inheritdoc />
        public virtual bool HasRope()
        {
            MyPhysicsConstraintGroup group = this.GetGroup();

            // Any neighbour counts as a rope; a component outside any group has none.
            return group is not null && group.GetNeighbors(this).Count > 0;
        }

        /// <inheritdoc />
        public virtual bool CanConnectRope()
        {
            // One rope per endpoint: connecting is refused while any neighbour exists.
            return !HasRope();
        }

        /// <inheritdoc />
        public virtual bool CanConnectRope(IMyRopeAttachmentComponent secondEntityAttachmentComp)
        {
            // Pairs are allowed only with other mechanical rope attachments; this component's own
            // free state is checked by the parameterless overload.
            return secondEntityAttachmentComp is MyMechanicalRopeAttachmentComponent;
        }

        /// <inheritdoc />
        public virtual bool IsAttachedTo(IMyRopeAttachmentComponent secondEntityAttachmentComp)
        {
            if (!(secondEntityAttachmentComp is MyMechanicalRopeAttachmentComponent mechanical))
            {
                return false;
            }

            MyPhysicsConstraintGroup myGroup = this.GetGroup();

            if (myGroup is null)
            {
                return false;
            }

            MyPhysicsConstraintGroup secondGroup = mechanical.GetGroup();

            // Two endpoints count as attached when both resolve to the same group instance, even
            // with other members between them.
            return ReferenceEquals(myGroup, secondGroup);
        }

        /// <inheritdoc />
        public virtual bool AttachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp, MyRopeConstraintDefinition ropeDefinition)
        {
            if (!(secondEntityAttachmentComp is MyMechanicalRopeAttachmentComponent mechanical))
            {
                return false;
            }

            // The rope's length and strength come from the definition and from MyRopeConstraint
            // itself when it activates.
            MyRopeConstraint constraint = MyConstraint.Factory.CreateInstance<MyRopeConstraint>(ropeDefinition);

            Groups<MyPhysicsConstraintGroup>().Link(this, mechanical, constraint);
            return true;
        }

        /// <inheritdoc />
        public virtual void DetachRopes()
        {
            // Removes every constraint link of this component, unlike DetachRope which removes one
            // pair.
            Groups<MyPhysicsConstraintGroup>().Disconnect<MyConstraintAttachmentComponent>(this);
        }

        /// <inheritdoc />
        public virtual void DetachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp)
        {
            Groups<MyPhysicsConstraintGroup>().Unlink(this, (MyMechanicalRopeAttachmentComponent)secondEntityAttachmentComp);
        }

        /// <inheritdoc />
        public virtual Vector3D WorldAttachmentPosition => GetAttachmentPositionWorld();

        /// <inheritdoc />
        public override MyTransform GetAttachmentTransform(MyConstraintAttachmentComponent connection = null)
        {
            return m_attachmentTransform;
        }

        /// <inheritdoc />
        public virtual float Size => Container.Get<MyPositionComponent>().LocalAABB.Size.AbsMax() / 2f;
    }
}
