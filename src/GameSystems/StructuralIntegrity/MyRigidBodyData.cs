/*
 * Tracks one simulated rigid body in the structural-integrity world and the fixed constraints that
 * tie it to its neighbours. Each step, UpdateConstraintInfo sums the impulse each constraint
 * applied and turns the sum into an average in NetImpulseApplied. It keeps the largest average in
 * MaxImpulseApplied and lets the body deactivate once those averages stop changing. Reset returns
 * the body to the pose recorded at construction and clears the averages, so sampling starts over.
 */
using Havok;
using Medieval.Entities.Components.Grid;
using System;
using System.Collections.Generic;
using VRageMath;

namespace Medieval.GameSystems.StructuralIntegrity
{
    public class MyRigidBodyData
    {
        /// <summary>
        /// Sampling state for one constraint. SampledImpulseApplied sums raw impulses until
        /// SampleCtr reaches 1000; then that sum divided by 1000 becomes NetImpulseApplied.
        /// </summary>
        internal class MyConstraintData
        {
            internal HkConstraint Constraint;
            internal Vector3 NetImpulseApplied;
            internal Vector3 SampledImpulseApplied;
            internal float NetImpulseValue;
            internal int SampleCtr;
        }

        internal HkRigidBody RigidBody { get; set; }
        internal Vector3 OriginalPosition { get; private set; }
        internal Quaternion OriginalRotation { get; private set; }
        internal List<MyConstraintData> Constraints
        {
            get
            {
                return m_constraints;
            }
        }

        internal MyGridSIComponent ParentSIComponent { get; private set; }

        /// <summary>
        /// The largest NetImpulseApplied seen on any of this body's constraints, compared by
        /// length. It only grows, and Reset leaves it unchanged.
        /// </summary>
        public Vector3 MaxImpulseApplied { get; private set; }

        /// <summary>
        /// Starts true so the first active update does not restart the sample window; only a change
        /// from inactive to active does.
        /// </summary>
        private bool m_lastActive = true;
        private List<MyConstraintData> m_constraints = new List<MyConstraintData>();

        internal MyRigidBodyData(Vector3 originalPos, Quaternion originalRotation, MyGridSIComponent parentSIComponent)
        {
            OriginalPosition = originalPos;
            OriginalRotation = originalRotation;
            ParentSIComponent = parentSIComponent;
            MaxImpulseApplied = Vector3.Zero;
        }

        internal void AddConstraint(MyConstraintData constraintData)
        {
            m_constraints.Add(constraintData);
        }

        internal void RemoveConstraint(MyConstraintData constraintData)
        {
            m_constraints.Remove(constraintData);
        }

        internal void UpdateConstraintInfo()
        {
            // Stays true only if every constraint's average stayed within 1% of its previous
            // length. With no constraints it stays true and deactivation is allowed at once.
            bool isStabilized = true;

            if (RigidBody.IsActive)
            {
                foreach (var constraint in m_constraints)
                {
                    Vector3 impulse = Vector3.Zero;
                    constraint.Constraint.GetImpulseApplied(ref impulse);

                    if (!m_lastActive && RigidBody.IsActive)
                    {
                        constraint.SampleCtr = 0;
                    }

                    constraint.SampledImpulseApplied += impulse;

                    float lastApplied = constraint.NetImpulseApplied.Length();
                    if (constraint.SampleCtr == 1000)
                    {
                        constraint.NetImpulseApplied = constraint.SampledImpulseApplied / 1000.0f;
                        constraint.SampledImpulseApplied = Vector3.Zero;
                        constraint.SampleCtr = 0;
                    }
                    else if (constraint.SampleCtr < 1000)
                    {
                        constraint.SampleCtr++;
                    }

                    // Example: a previous average of 200 and a new one of 201 differ by 1, which
                    // is under 2, so the body is still stable. Between averaging steps the
                    // difference is 0, which passes whenever the previous length is above 0. A
                    // length of 0, as after Reset, never passes because 0 < 0 fails.
                    isStabilized &= Math.Abs(lastApplied - constraint.NetImpulseApplied.Length()) < (lastApplied * 0.01);

                    if (constraint.NetImpulseApplied.Length() > MaxImpulseApplied.Length())
                    {
                        MaxImpulseApplied = constraint.NetImpulseApplied;
                    }
                }
                if (isStabilized)
                {
                    // Deactivation is only switched on here; Reset and body creation switch it
                    // off.
                    RigidBody.EnableDeactivation = true;
                }
            }
            m_lastActive = RigidBody.IsActive;
        }

        internal void Reset()
        {
            RigidBody.Position = OriginalPosition;
            RigidBody.Rotation = OriginalRotation;
            RigidBody.AngularVelocity = Vector3.Zero;
            RigidBody.LinearVelocity = Vector3.Zero;
            // Keeps the body simulating until UpdateConstraintInfo finds its impulses stable
            // again.
            RigidBody.EnableDeactivation = false;

            StabilizeConstraints();
        }

        private void StabilizeConstraints()
        {
            List<HkConstraint> constraints = new List<HkConstraint>();
            foreach (var constraint in m_constraints)
            {
                constraints.Add(constraint.Constraint);
                // Zeroed averages stop the body from counting as stable until a fresh nonzero
                // average exists.
                constraint.NetImpulseApplied = Vector3.Zero;
            }
        }
    }
}
