/*
 * Wraps a Havok limited-hinge constraint whose limits are disabled and whose friction comes from
 * the definition. It adds a pull-out check and keeps the hinge angle across activation and saving.
 * While the constraint is inactive the angle lives in m_angle: OnDeactivate captures it,
 * Deserialize loads it, and OnActivate pushes it into the Havok data, computing it from world
 * transforms while it is still NaN. Update runs the base tension logic first, then measures the
 * gap between the two world attachment points. Past MaxPullDistanceSq it starts a timer, and on
 * the server it breaks after MaxPullTime. RefreshAttachment builds each body's hinge frame from
 * its parent-space transform.
 */
using System;
using Havok;
using Medieval.Definitions.Physics;
using Medieval.ObjectBuilders.Components.Mechanical;
using Medieval.ObjectBuilders.Definitions.Physics;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Library.Utils;
using VRage.ObjectBuilders.Components.Physics;
using VRage.Physics;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Mechanical
{
    [MyConstraint(typeof(MyObjectBuilder_HingeConstraint), true)]
    public class MyHingeConstraint : MyBreakableConstraint<HkLimitedHingeConstraintData>
    {
        public new MyHingeConstraintDefinition Definition => (MyHingeConstraintDefinition) base.Definition;

        /// <summary>
        /// NaN marks that no angle is known yet; OnActivate replaces it with the angle derived from
        /// world transforms.
        /// </summary>
        private float m_angle = float.NaN;

        public float Angle
        {
            get
            {
                // While the constraint is in the physics world, the angle Havok reports takes
                // precedence over the stored one.
                if (Constraint != null && Constraint.InWorld)
                {
                    return HkLimitedHingeConstraintData.GetCurrentAngle(Constraint);
                }
                if(Left != null && float.IsNaN(m_angle))
                {
                    return CalculateWorldAngle();
                }
                return m_angle;
            }
        }

        private float CalculateWorldAngle()
        {
            // Returns 0 rather than NaN when there is no live, unbroken constraint or either side
            // is missing.
            if (Constraint == null || !Constraint.InWorld || State == TensionState.Broken)
                return 0;

            if (Left == null || Right == null)
                return 0;

            float angleCos;
            
            // Each side's attachment frame is moved into world space by composing it with its
            // entity's world matrix.
            var attachmentA = (MyTransformD) Left.GetAttachmentTransform(Right);
            var worldMatrixA = Left.Entity.PositionComp.WorldMatrix;
            var worldA = new MyTransformD(ref worldMatrixA);
            var attachA = MyTransformD.Transform(ref attachmentA, ref worldA);

            var attachmentB = (MyTransformD) Right.GetAttachmentTransform(Left);
            var worldMatrixB = Right.Entity.PositionComp.WorldMatrix;
            var worldB = new MyTransformD(ref worldMatrixB);
            var attachB = MyTransformD.Transform(ref attachmentB, ref worldB);
            
            var quaternionOfA = attachA.Rotation;
            var quaternionOfB = attachB.Rotation;

            // The sine comes from A's Up against B's Right and the cosine from A's Right against
            // B's Right; Atan2 yields a signed angle in radians. If B's Right equals A's Right
            // this gives atan2(0, 1) = 0, and if it equals minus A's Up it gives atan2(1, 0) =
            // π/2.
            float angleSin = -quaternionOfA.Up.Dot(quaternionOfB.Right);
            angleCos = quaternionOfA.Right.Dot(quaternionOfB.Right);
            
            return (float)Math.Atan2(angleSin, (double)angleCos);
        }

        protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
        {
            base.OnActivate(left, right);
            if (float.IsNaN(m_angle))
            {
                m_angle = CalculateWorldAngle();
            }
            // Seeds Havok with the stored or computed angle, so the hinge resumes where it was
            // saved or deactivated.
            HkLimitedHingeConstraintData.SetCurrentAngle(Constraint, m_angle);
        }

        protected override void OnDeactivate()
        {
            // Read before base.OnDeactivate runs, so the value reflects the constraint as it is
            // before deactivation.
            m_angle = Angle;
            base.OnDeactivate();
        }

        /// <summary>
        /// Session time at which the attachment points first moved past the pull distance; null
        /// while they are within it.
        /// </summary>
        private TimeSpan? m_pulledOutTime;

        protected override HkLimitedHingeConstraintData CreateConstraintData()
        {
            var data = new HkLimitedHingeConstraintData();
            data.SetSolvingMethod(HkSolvingMethod.Stabilized);
            data.SetInertiaStabilizationFactor(0.0f);
            
            data.MaxFrictionTorque = Definition.MaxFrictionTorque;
            // With limits disabled the hinge turns freely, and only the friction torque from the
            // definition resists rotation.
            data.DisableLimits();
            RefreshAttachment(data);
            return data;
        }

        public override void Update()
        {
            base.Update();

            // A broken hinge skips the pull-out check.
            if (State == TensionState.Broken)
                return;

            var posA = Left.GetAttachmentPositionWorld(Right);
            var posB = Right.GetAttachmentPositionWorld(Left);

            // Squared distance is compared with a squared limit; for example, MaxPullDistanceSq
            // 0.04 allows a 0.2 m gap.
            var distSq = Vector3D.DistanceSquared(posA, posB);
            if (distSq > Definition.MaxPullDistanceSq)
            {
                // connector is pulled out
                if (m_pulledOutTime == null)
                {
                    m_pulledOutTime = MySession.Static.ElapsedGameTime;
                    // Only the first pulled-out update starts the timer and marks the hinge
                    // Tensioned; later ones measure against it.
                    State = TensionState.Tensioned;
                }
                else
                {
                    var time = MySession.Static.ElapsedGameTime - m_pulledOutTime.Value;
                    // Timed with MySession elapsed game time rather than the scheduler time the
                    // base class uses, and only the server breaks the hinge.
                    if (Sync.IsServer && time > Definition.MaxPullTime)
                        BreakConstraint();
                }
            }
            else
            {
                // Back within range the timer clears, so a later pull-out starts counting from
                // zero.
                m_pulledOutTime = null;
                State = TensionState.Loose;
            }

        }

        protected virtual void RefreshAttachment(HkLimitedHingeConstraintData constraint)
        {
            var trnA = GetLeftTransformInParentSpace();
            var trnB = GetRightTransformInParentSpace();

            Vector3 bodyAPos = (Vector3) trnA.Position;
            Vector3 bodyBPos = (Vector3) trnB.Position;

            // The hinge axis is each frame's negative Forward, and the perpendicular is its Right,
            // the same vector CalculateWorldAngle measures rotation with.
            Vector3 bodyAAxis = -trnA.Rotation.Forward;
            Vector3 bodyBAxis = -trnB.Rotation.Forward;

            Vector3 bodyAPerp = trnA.Rotation.Right;
            Vector3 bodyBPerp = trnB.Rotation.Right;

            constraint.SetInBodySpaceInternal(ref bodyAPos, ref bodyBPos, ref bodyAAxis, ref bodyBAxis, ref bodyAPerp, ref bodyBPerp);
        }

        public override void Deserialize(MyObjectBuilder_Constraint builder)
        {
            base.Deserialize(builder);
            var myObjectBuilder = (MyObjectBuilder_HingeConstraint) builder;
            // The loaded angle is applied to Havok at the next OnActivate.
            m_angle = myObjectBuilder.Angle;
        }
        
        public override MyObjectBuilder_Constraint Serialize()
        {
            var myObjectBuilder = (MyObjectBuilder_HingeConstraint) base.Serialize();
            // Saves whatever the Angle getter picks: the live Havok angle, a computed one, or the
            // stored value.
            myObjectBuilder.Angle = Angle;
            return myObjectBuilder;
        }

        protected override void DebugDrawInternal(Vector3D position)
        {
            base.DebugDrawInternal(position);

            // Draws each pivot as a red sphere, the hinge axes in blue and the perpendiculars in
            // green, each arrow 0.5 units long.
            var transformA = Left.Entity.WorldMatrix;
            var transformB = Right.Entity.WorldMatrix;

            var trnA = Left.GetAttachmentTransform(Right);
            var trnB = Right.GetAttachmentTransform(Left);

            Vector3D bodyAPos = Vector3D.Transform(trnA.Position, transformA);
            Vector3D bodyBPos = Vector3D.Transform(trnB.Position, transformB);

            var bodyAAxis = Vector3.TransformNormal(-trnA.Rotation.Forward, transformA);
            var bodyAPerp = Vector3.TransformNormal(trnA.Rotation.Right, transformA);

            var bodyBAxis = Vector3.TransformNormal(-trnB.Rotation.Forward, transformB);
            var bodyBPerp = Vector3.TransformNormal(trnB.Rotation.Right, transformB);

            MyRenderProxy.DebugDrawSphere(bodyAPos, 0.05f, Color.Red, 1f, depthRead: true, shaded: false);
            MyRenderProxy.DebugDrawSphere(bodyBPos, 0.05f, Color.Red, 1f, depthRead: true, shaded: false);

            Vector3D p2 = bodyAPos;
            MyRenderProxy.DebugDrawArrow3D(p2, p2 + bodyAAxis * 0.5f, Color.Blue);

            Vector3D p3 = bodyBPos;
            MyRenderProxy.DebugDrawArrow3D(p3, p3 + bodyBAxis * 0.5f, Color.Blue);

            MyRenderProxy.DebugDrawArrow3D(bodyAPos, bodyAPos + bodyAPerp * 0.5f, Color.Green);
            MyRenderProxy.DebugDrawArrow3D(bodyBPos, bodyBPos + bodyBPerp * 0.5f, Color.Green);
            
            MyRenderProxy.DebugDrawText3D(position, DebugText, Color.Red, 0.6f, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
        }

        /// <summary>
        /// Shows the reported angle beside the angle computed from world transforms, both in
        /// degrees, which makes drift between them visible.
        /// </summary>
        protected virtual string DebugText => MathHelper.ToDegrees(Angle) + "° " + MathHelper.ToDegrees(CalculateWorldAngle()) + "°";
    }
}
