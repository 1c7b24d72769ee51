/*
 * Rope between two attachment points, built on Havok rope constraint data and drawn as a
 * line-based render object. On activation it fixes the maximum length to the current distance
 * unless one was deserialized, creates the render object and draws it. Every Update applies
 * pending network corrections, reads the solver impulse, can release the rope when a ray between
 * the ends hits another body, and moves the drawn line. The maximum length is the only replicated
 * state: WriteState sends it and ReadState turns the received value into an immediate or five-step
 * correction.
 */
using System;
using System.Collections.Generic;
using Havok;
using Medieval.Definitions.Physics;
using Medieval.ObjectBuilders.Components.Mechanical;
using Sandbox.Engine.Physics;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Definitions.Physics;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders.Components.Physics;
using VRage.Physics;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components.Mechanical
{
    [MyConstraint(typeof(MyObjectBuilder_RopeConstraint), true)]
    public class MyRopeConstraint : MyBreakableConstraint<HkRopeConstraintData>
    {
        private float m_maxRopeLength;

        private float m_lastSolverImpulse;

        /// <summary>
        /// UInt32.MaxValue means no render object exists; Update and OnDeactivate check for it.
        /// </summary>
        private uint m_renderObject = UInt32.MaxValue;

        public MyRopeConstraintDefinition Definition => (MyRopeConstraintDefinition)base.Definition;

        /// <inheritdoc />
        protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
        {
            // Zero means no length was deserialized; a restored rope keeps its saved length.
            if (m_maxRopeLength == 0.0f)
            {
                // We must use maximum distance not to loosen the rope.
                m_maxRopeLength = (float)Vector3D.Distance(Left.GetAttachmentPositionWorld(), Right.GetAttachmentPositionWorld());
            }

            // The render object is created and positioned before base activation, so the line is
            // drawn from the first frame.
            m_renderObject = MyRenderProxy.CreateLineBasedObject(Definition.ColorMetalTexture, Definition.NormalGlossTexture, Definition.AddMapsTexture);
            // Starting drawing.
            UpdateRopePosition();

            base.OnActivate(left, right);

            // The first impulse reading is taken only when base activation produced a live
            // constraint.
            if (Constraint is not null)
            {
                m_lastSolverImpulse = ConstraintData.Update(Constraint);
            }
        }

        protected override HkRopeConstraintData CreateConstraintData()
        {
            Vector3 leftInBody = GetLeftTransformInParentSpace().Position;
            Vector3 rightInBody = GetRightTransformInParentSpace().Position;

            // The linear limit is the maximum length, so the ends may come closer but not farther
            // apart than it.
            HkRopeConstraintData data = new HkRopeConstraintData
            {
                LinearLimit = m_maxRopeLength,
                Strength = Definition.Strength
            };

            data.SetInBodySpaceInternal(ref leftInBody, ref rightInBody);
            return data;
        }

        /// <inheritdoc />
        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (m_renderObject != UInt32.MaxValue)
            {
                MyRenderProxy.RemoveRenderObject(ref m_renderObject);
            }
        }

        /// <summary>
        /// Gets or sets the Rope maximum constrained length.
        /// </summary>
        public float MaxRopeLength
        {
            get => m_maxRopeLength;
            set
            {
                m_maxRopeLength = value;

                // Writing through to the constraint data changes the live rope; Deserialize writes
                // the field directly because no data exists yet.
                if (ConstraintData is not null)
                {
                    ConstraintData.LinearLimit = value;
                }
            }
        }

        /// <summary>
        /// Gets the Rope current length.
        /// </summary>
        public float CurrentLength => (float)Vector3D.Distance(Left.GetAttachmentPositionWorld(), Right.GetAttachmentPositionWorld());

        /// <inheritdoc />
        public override float LastAbsoluteImpulseSquared => m_lastSolverImpulse * m_lastSolverImpulse;

        /// <inheritdoc />
        public override bool NeedsUpdate => true;

        /// <inheritdoc />
        public override void Update()
        {
            // Each Update consumes at most one correction step before reading the solver impulse.
            if (m_correction.CorrectionStepsLeft > 0)
            {
                Correct();
            }

            if (Constraint is not null)
            {
                m_lastSolverImpulse = ConstraintData.Update(Constraint);
            }

            base.Update();

            if (Definition.EnableRayCastRelease)
            {
                DetectTerrible();
            }

            if (m_renderObject == UInt32.MaxValue)
            {
                return;
            }

            UpdateRopePosition();
        }

        private void DetectTerrible()
        {
            Vector3D leftPosition = Left.GetAttachmentPositionWorld();
            Vector3D rightPosition = Right.GetAttachmentPositionWorld();

            using (PoolManager.Get(out List<MyPhysicsSandbox.HitInfo> hits))
            {
                MyPhysicsSandbox.CastRay(leftPosition, rightPosition, hits);

                for (int index = 0; index < hits.Count; index++)
                {
                    MyPhysicsComponentBase to = hits[index].HkHitInfo.Body.GetBody();

                    // Hits on either connected body are ignored; the first hit on any other body
                    // disconnects the rope.
                    if (to == LeftPhysics || to == RightPhysics) continue;

                    Disconnect();
                    return;
                }
            }
        }

        private void UpdateRopePosition()
        {
            Vector3D leftPosition = Left.GetAttachmentPositionWorld();
            Vector3D rightPosition = Right.GetAttachmentPositionWorld();

            MyRenderProxy.UpdateLineBasedObject(m_renderObject, leftPosition, rightPosition);
        }

        public override MyObjectBuilder_Constraint Serialize()
        {
            MyObjectBuilder_RopeConstraint result = (MyObjectBuilder_RopeConstraint)base.Serialize();

            result.MaxRopeLength = MaxRopeLength;

            return result;
        }

        public override void Deserialize(MyObjectBuilder_Constraint builder)
        {
            base.Deserialize(builder);

            MyObjectBuilder_RopeConstraint myBuilder = (MyObjectBuilder_RopeConstraint)builder;
            m_maxRopeLength = myBuilder.MaxRopeLength;
        }

        #region Physics Correction

        private RopeCorrection m_correction;

        private void Correct()
        {
            if (m_correction.CorrectionStepsLeft == 0)
            {
                return;
            }

            m_correction.CorrectionStepsLeft--;

            MySingleValueTimeline.Snapshot correctionStep = m_correction.CorrectionStep;
            MaxRopeLength += correctionStep.Value;
        }

        /// <inheritdoc />
        protected override bool HasChangingState => Constraint is not null;

        /// <inheritdoc />
        protected override void WriteState(BitStream stream)
        {
            stream.WriteFloat(MaxRopeLength);
        }

        /// <inheritdoc />
        protected override void ReadState(BitStream stream, long timestamp, PhysicsCorrectionType correctionType)
        {
            // Networking Usage
            float newMaxRopeLength = stream.ReadFloat();
            MySingleValueTimeline.Snapshot? error = null;
            MySingleValueTimeline.Snapshot snapshot = new MySingleValueTimeline.Snapshot(timestamp, newMaxRopeLength);

            // The error is the received length minus the local one, stamped with the received
            // timestamp.
            if (error is null || correctionType == PhysicsCorrectionType.Complete)
            {
                error = new MySingleValueTimeline.Snapshot(snapshot.Timestamp, snapshot.Value - MaxRopeLength);
            }
            else
            {
                error = new MySingleValueTimeline.Snapshot(error.Value.Timestamp, 0.5f * error.Value.Value);
            }

            // Errors of 0.025 or less are ignored, which keeps small jitter from causing
            // corrections.
            if (Math.Abs(error.Value.Value) > 0.025f)
            {
                // A complete correction clears pending steps and applies the full error at once.
                if (correctionType == PhysicsCorrectionType.Complete)
                {
                    m_correction.CorrectionStep = new MySingleValueTimeline.Snapshot();
                    m_correction.CorrectionStepsLeft = 0;
                    MaxRopeLength += error.Value.Value;
                }
                else
                {
                    // Otherwise the error is spread over the next five Updates; a local 10 and
                    // received 10.5 give five steps of 0.1.
                    m_correction.CorrectionStep = new MySingleValueTimeline.Snapshot(error.Value.Timestamp, error.Value.Value / 5);
                    m_correction.CorrectionStepsLeft = 5;
                }
            }
        }

        #endregion

        protected override void DebugDrawInternal(Vector3D position)
        {
            base.DebugDrawInternal(position);

            Vector3D leftPosition = Left.GetAttachmentPositionWorld();
            Vector3D rightPosition = Right.GetAttachmentPositionWorld();

            MyRenderProxy.DebugDrawText3D(position, $"Rope: {Definition.Id.ToString()}\nLength: {CurrentLength}\nConstrained: {MaxRopeLength}", Color.Red, 0.7f, true);

            Color color = new Color(Color.Red, 0.3f);
            MyRenderProxy.DebugDrawLine3D(leftPosition, rightPosition, color, color, false);
        }

        /// <summary>
        /// Pending network correction: the number of Updates still to adjust the length and the
        /// amount added at each.
        /// </summary>
        private struct RopeCorrection
        {
            public int CorrectionStepsLeft;
            public MySingleValueTimeline.Snapshot CorrectionStep;
        }
    }
}
