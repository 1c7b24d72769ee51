/*
 * Computes a collision offset for animated bones. For each configured bone it sweeps a sphere from
 * the bone's rest-pose position toward its animated position, and measures how far the motion went
 * past the first contact. While enabled, the component is installed as the animation controller's
 * dynamic offset, and the controller calls ComputeOffset to get one combined vector. Runtime bones
 * and Havok shapes are built in OnAddedToScene and released in OnRemovedFromScene. Between those
 * calls, AutoEnable and the animation key callback switch the component on and off.
 */
using System;
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Components;
using VRage.Components.Entity.Animations;
using VRage.Game;
using VRageMath;
using Havok;
using Sandbox.Engine.Physics;
using VRage.Library.Collections;
using VRage.Entity.EntityComponents;
using VRage.Utils;
using Medieval.ObjectBuilders.Components.Animation;
using Medieval.ObjectBuilders.Definitions.Components.Animation;
using Medieval.Definitions.Components.Animation;

namespace Medieval.Entities.Components.Animation
{
    [MyComponent(typeof(MyObjectBuilder_AnimationCollisionComponent))]
    [MyDependency(typeof(MySkeletonComponent), Critical = true, Recursive = true)]
    [MyDependency(typeof(MyAnimationControllerComponent))]
    public class MyAnimationCollisionComponent : MyEntityComponent, IMyAnimationDynamicOffset
    {
        static readonly MyStringId m_strIdEnableCollision = MyStringId.GetOrCompute("*enable_collision");

        /// <summary>
        /// Reads as true only while the controller's current dynamic offset is this instance.
        /// Setting false clears the slot even if another offset was installed. Setting does nothing
        /// before OnAddedToScene finds the controller or after removal.
        /// </summary>
        public bool Enabled
        {
            get { return (m_animationComponent != null) && (m_animationComponent.DynamicOffset == this); }
            set
            {
                if (m_animationComponent == null)
                    return;
                m_animationComponent.DynamicOffset = value ? this : null;
            }
        }

        RuntimeBoneDesc[] m_bones; //null when inactive. not null when active.
        MyAnimationControllerComponent m_animationComponent;
        MyAnimationCollisionComponentDefinition m_definition;
        
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyAnimationCollisionComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // With no bones there is nothing to cast, so the component stays disabled, m_bones
            // stays null and the animation callback is never registered.
            if (m_definition == null || m_definition.Bones == null || m_definition.Bones.Length == 0)
            {
                ((IMyAnimationDynamicOffset)this).Enabled = false;
                return;
            }

            var skeletonComp = Entity.Components.Get<MySkeletonComponent>();
            m_bones = new RuntimeBoneDesc[m_definition.Bones.Length];
            // One runtime entry is made per definition bone, in the same order; bones not found in
            // the skeleton still get an entry and later yield a zero offset.
            for (int pt = 0; pt < m_definition.Bones.Length; ++pt)
            {
                var boneDesc = m_definition.Bones[pt];
                m_bones[pt] = new RuntimeBoneDesc(skeletonComp, ref boneDesc);
            }

            m_animationComponent = Entity.Components.Get<MyAnimationControllerComponent>();
            // The animation graph can toggle collision through this key; the handler is
            // AnimEngineRequestedEnable.
            m_animationComponent.Callbacks.RegisterCallback(m_strIdEnableCollision, AnimEngineRequestedEnable);
            if (m_definition.AutoEnable)
                ((IMyAnimationDynamicOffset)this).Enabled = true;
        }

        public override void OnRemovedFromScene()
        {
            ((IMyAnimationDynamicOffset)this).Enabled = false;
            if (m_animationComponent != null)
                m_animationComponent.Callbacks.UnregisterCallback(m_strIdEnableCollision, AnimEngineRequestedEnable);
            m_animationComponent = null;
            // Each entry holds a reference to its sphere shape, which is released here once.
            if (m_bones != null)
                foreach (var pt in m_bones)
                    pt.Dispose();
            m_bones = null;
        }

        Vector3 IMyAnimationDynamicOffset.ComputeOffset()
        {
            // A pooled hit list is reused for every bone, cleared before each cast and returned
            // afterwards.
            var tmpPts = PoolManager.Get<List<MyPhysicsSandbox.HitInfo>>();
            var boundingBox = BoundingBox.CreateInvalid();
            for (int i = 0; i < m_bones.Length; i++)
            {
                tmpPts.Clear();
                var velocity = ComputeOffset(ref m_bones[i], tmpPts);
                boundingBox.Include(ref velocity);
            }

            PoolManager.Return(ref tmpPts);
            // Min + Max keeps, per axis, the largest positive and the most negative offset, with
            // zero offsets included. Example on X: bone offsets 0.2 and -0.1 give 0.1, while 0.2
            // and 0 give 0.2.
            return boundingBox.Min + boundingBox.Max;
        }

        /// <summary>
        /// Per-bone runtime data built from one definition entry; it owns one reference to its
        /// sphere shape, which Dispose releases.
        /// </summary>
        protected struct RuntimeBoneDesc : IDisposable
        {
            public MyCharacterBone Bone;
            public Matrix BoneRestMatrix;

            //Computed from the definition.
            public float Radius;
            public HkShape Shape;
            public Vector3? DirectionConstraint;

            public RuntimeBoneDesc(MySkeletonComponent skeletonComp, ref MyAnimationCollisionBoneDesc definitionData)
            {
                int idx;
                Bone = skeletonComp.FindBone(definitionData.Name, out idx);
                // A missing bone falls back to identity, so the entry stays usable and
                // ComputeOffset returns zero for it.
                BoneRestMatrix = (Bone != null) ? Bone.Transform.GetAbsoluteRigMatrix() : Matrix.Identity;
                // The clamp keeps the sphere shape from getting a zero or negative radius.
                Radius = Math.Max(1e-5f, definitionData.Radius);
                // A zero-length constraint cannot be normalized, so it is treated as no
                // constraint.
                if (definitionData.DirectionConstraint != null && !Vector3.IsZero(definitionData.DirectionConstraint.Value))
                    DirectionConstraint =Vector3.Normalize(definitionData.DirectionConstraint.Value);
                else
                    DirectionConstraint = null;
                Shape = new HkSphereShape(Radius);
            }

            public void Dispose()
            {
                Shape.RemoveReference();
            }
        }

        private Vector3 ComputeOffset(ref RuntimeBoneDesc boneDesc, List<MyPhysicsSandbox.HitInfo> tmpPts)
        {
            //There is a bone.
            if (boneDesc.Bone == null)
                return Vector3.Zero;

            //The bone in the world.
            MatrixD boneMatrix;
            Vector3D worldPos;
            {
                // The animated bone position and the rest-pose matrix are both taken into world
                // space; the sweep starts at the rest-pose translation.
                var localPos = boneDesc.Bone.Transform.AbsoluteTransform.Position;
                var worldMatrix = Entity.PositionComp.WorldMatrix;
                worldPos = Vector3D.Transform(localPos, worldMatrix);
                boneMatrix = boneDesc.BoneRestMatrix * Entity.PositionComp.WorldMatrix;
            }

            //Collision layers to cast the bone shape against.
            var layers = (uint)(m_definition.IgnoreCharacters ? 30 : 15);

            Vector3D distance;
            {
                Vector3D toBone = worldPos - boneMatrix.Translation;
                double toBoneDist = toBone.Length();
                if (toBoneDist > 1e-5f)
                {
                    //When the length is too small, we don't do anything, accept the old length.
                    double newToBoneDist = Math.Max(toBoneDist - boneDesc.Radius, 1e-5f);
                    // The move is shortened by the sphere radius: a 0.5 move with radius 0.1
                    // scales toBone by 0.8, giving length 0.4.
                    toBone = toBone * newToBoneDist / toBoneDist;
                }

                distance = toBone;
            }


            // The sphere is swept from the rest position to rest plus distance with the rest
            // orientation; no hit means no offset.
            if (!MyPhysicsSandbox.CastShapeReturnContactBodyDatas(boneMatrix.Translation + distance, boneDesc.Shape, ref boneMatrix, layers, 0.0f, tmpPts, true))
                return Vector3.Zero;

            float closestDistance = float.MaxValue;
            bool noInterference = true;
            foreach (var v in tmpPts)
            {
                var hit = v;
                var hitEntity = hit.HkHitInfo.GetHitEntity();

                // Hits on the component's own entity are ignored; the smallest remaining
                // HitFraction marks the first contact along the sweep.
                if (hitEntity != Entity)
                {
                    closestDistance = Math.Min(closestDistance, hit.HkHitInfo.HitFraction);
                    noInterference = false;
                }
            }

            if (noInterference)
                return Vector3.Zero;

            // This is the part of the sweep past the first contact: with fraction 0.25 and a
            // distance 0.4 long, the offset is 0.3 long along distance.
            Vector3 offset = (1.0f - closestDistance) * (Vector3)distance;

            // Only the component along the normalized constraint axis is kept.
            if (boneDesc.DirectionConstraint != null)
                offset = Vector3.Dot(boneDesc.DirectionConstraint.Value, offset) * boneDesc.DirectionConstraint.Value;

            return offset;
        }

        /// <summary>
        /// Any positive value for the key enables collision; zero or a negative value disables it.
        /// </summary>
        private void AnimEngineRequestedEnable(MyAnimationControllerComponent comp, MyStringId key, float oldvalue, float newvalue)
        {
            ((IMyAnimationDynamicOffset)this).Enabled = newvalue > 0.0f;
        }
    }
}
