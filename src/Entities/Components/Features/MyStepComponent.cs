/*
 * Detects footfalls from skeleton bones and turns them into named component events and footprint
 * decals on non-dedicated machines. On scene entry it resolves the definition's step bones to
 * skeleton bones, each with an armed flag, and registers a fixed update. Each update, a bone is
 * armed when it rises above the higher threshold measured from the entity's local box floor. It
 * fires when it later drops below the lower threshold. A firing looks up the terrain material
 * under the bone, raises an effect name for the current movement state on the event bus, and
 * places a footprint decal, keeping only the newest ones. HasEvent reports which combined names
 * can ever be raised.
 */
using System;
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Components;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using System.Collections.Generic;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Entity.Animations;
using VRage.Components.Session;
using VRage.Definitions;
using VRage.Definitions.Engine;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Features
{
    [MyComponent(typeof(MyObjectBuilder_StepComponent))]
    [MyDependency(typeof(MySkeletonComponent))]
    [UpdateAfter(typeof(MyAnimationControllerComponent))]
    [UpdateBefore(typeof(MyAnimationControllerComponent.AnimIkUpdateProxy))]
    public class MyStepComponent : MyEntityComponent, IMyComponentEventProvider
    {
        MySkeletonComponent m_skeletonComonent;
        /// <summary>
        /// Maps each resolved step bone to its armed flag. True means the bone has been lifted
        /// above the higher threshold and is waiting to touch down.
        /// </summary>
        Dictionary<MyCharacterBone, bool> m_boneToTrigger;

        [Automatic]
        readonly MyComponentEventBus m_componentEventBus;
        MyCharacterMovementComponent m_movementComponent;
        MyEntityTerrainProviderComponent m_entityTerrainProvider;

        MyStepComponentDefinition m_definition;

        MyEntity3DSoundEmitter m_stepSoundEmitter;
        /// <summary>
        /// Ids of placed footprint decals, oldest first, capped at the definition's
        /// MaxFootprintsCount.
        /// </summary>
        List<uint> m_footstepDecalIds = new List<uint>();

        /// <summary>
        /// Static flag shared by all instances. When set, each update draws the material name under
        /// the entity.
        /// </summary>
        public static bool DebugDrawCurrentVoxel;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyStepComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            m_skeletonComonent = Container.Get<MySkeletonComponent>();
            // Step bone names that the skeleton does not contain are skipped without error, so
            // they never trigger.
            m_boneToTrigger = new Dictionary<MyCharacterBone, bool>(m_definition.StepBones.Count);

            foreach (var bone in m_definition.StepBones.Keys)
            {
                int id;
                var myBone = m_skeletonComonent.FindBone(bone, out id);
                if (myBone != null)
                {
                    m_boneToTrigger.Add(myBone, false);
                }
            }

            m_movementComponent = Container.Get<MyCharacterMovementComponent>();
            m_entityTerrainProvider = Container.Get<MyEntityTerrainProviderComponent>();

            m_stepSoundEmitter = new MyEntity3DSoundEmitter();
            m_stepSoundEmitter.AttachToEntity(Entity);

            // Dedicated servers never register the update, so no step events or decals are
            // produced there.
            if(!MySession.Static.IsDedicated)
                AddFixedUpdate(Update);
        }

        public override void OnRemovedFromScene()
        {
            RemoveFixedUpdate(Update);

            m_stepSoundEmitter.Cleanup();
            m_stepSoundEmitter = null;

            m_skeletonComonent = null;
            m_movementComponent = null;
            m_entityTerrainProvider = null;

            base.OnRemovedFromScene();
        }

        [FixedUpdate(false, -1)]
        private void Update()
        {
            if (Entity == null || Entity.MarkedForClose)
                return;

            List<MyCharacterBone> bones;
            // Pooled copy of the bone keys, so the loop can write the flags without enumerating
            // the dictionary it changes.
            PoolManager.Get(out bones);

            bones.AddRange(m_boneToTrigger.Keys);

            if(DebugDrawCurrentVoxel)
            {
                var material = m_entityTerrainProvider.GetMaterial(0, Vector3.Zero);
                if (material != null)
                    MyRenderProxy.DebugDrawText3D(Entity.PositionComp.WorldAABB.Center, material.Value.SubtypeName, Color.White, 1f, true);
            }

            foreach (var bone in bones)
            {
                Vector3 bonePos = bone.Transform.AbsoluteMatrix.Translation;
                // Height of the bone above the bottom of the entity's local bounding box, which is
                // the value both thresholds are compared against.
                float boneToLocalDist = bonePos.Y - Entity.PositionComp.LocalAABB.Min.Y;

                // The two thresholds form a hysteresis band. For example, with higher 0.2 and
                // lower 0.1, a bone at 0.25 arms and later fires once at 0.05. A bone hovering
                // between 0.1 and 0.2 does nothing.
                if (m_boneToTrigger[bone] == false && boneToLocalDist > m_definition.HigherStepThreshold)
                {
                    m_boneToTrigger[bone] = true;
                }

                if (m_boneToTrigger[bone] && boneToLocalDist < m_definition.LowerStepThreshold)
                {
                    // The flag is reset before the material lookup, so a footfall with no material
                    // still needs a new lift before it can fire again.
                    m_boneToTrigger[bone] = false;
                    var defineId = m_entityTerrainProvider.GetMaterial(bone.Index, bonePos);
                    if (defineId != null)
                    {
                        Dictionary<MyCharacterMovementModifier, string> events = null;

                        var definition = MyDefinitionManager.Get<MyDefinitionBase>(defineId.Value);
                        // Physical materials are looked up by subtype, voxel materials by their
                        // numeric index.
                        if (definition is MyPhysicalMaterialDefinition)
                        {
                            m_definition.PhysicsMaterialToEffect.TryGetValue(defineId.Value.SubtypeId, out events);
                        }
                        else if (definition is MyVoxelMaterialDefinition)
                        {
                            MyVoxelMaterialDefinition voxelMaterialDefinition = (MyVoxelMaterialDefinition)definition;
                            m_definition.VoxelMaterialToEffect.TryGetValue(voxelMaterialDefinition.Index, out events);
                        }

                        if (events == null)
                            return;

                        // The event name is the material's effect string with the bone's suffix
                        // appended. For example, effect A with suffix B raises AB.
                        string specificBoneEvent = m_definition.StepBones[bone.Name];
                        string effect = null;

                        // Only the first matching state fires, checked in the order walking,
                        // running, sprinting, crouching. When no state has an effect mapped, no
                        // event is raised, but a footprint can still be placed.
                        if(m_movementComponent.IsWalking && events.TryGetValue(MyCharacterMovementModifier.Walking, out effect))
                        {
                            m_componentEventBus.Invoke(effect + specificBoneEvent, isUniversal: false);
                        }
                        else if (m_movementComponent.IsRunning && events.TryGetValue(MyCharacterMovementModifier.Running, out effect))
                        {
                            m_componentEventBus.Invoke(effect + specificBoneEvent, isUniversal: false);
                        }
                        else if(m_movementComponent.IsSprinting && events.TryGetValue(MyCharacterMovementModifier.Sprinting, out effect))
                        {
                            m_componentEventBus.Invoke(effect + specificBoneEvent, isUniversal: false);
                        }
                        else if(m_movementComponent.IsCrouching && events.TryGetValue(MyCharacterMovementModifier.Crouching, out effect))
                        {
                            m_componentEventBus.Invoke(effect + specificBoneEvent, isUniversal: false);
                        }

                        Tuple<MyStringHash, MyStringHash> footprintDecal;
                        // The footprint mapping is keyed by material subtype. Item1 is used for
                        // bones the definition calls left feet and Item2 for all others.
                        if(m_definition.FootprintsMapping.TryGetValue(definition.Id.SubtypeId, out footprintDecal))
                        {
                            var footPrintType = m_definition.IsLeftFoot(bone.Name) ? footprintDecal.Item1 : footprintDecal.Item2;
                            var terrainHitInfo = m_entityTerrainProvider.GetTerrainHitInfo(bone.Index, bonePos);
                            // A decal can be placed only on voxel terrain. Any other hit entity
                            // leaves voxelBase null, and the callback then returns no decal.
                            MyVoxelBase voxelBase = terrainHitInfo.HasValue ? terrainHitInfo.Value.LastHitEntity as MyVoxelBase : null;

                            // The callback returns null to place nothing when the handler, the
                            // terrain hit, the entity or the voxel is missing or closing.
                            // Otherwise it adds a decal at the hit point.
                            var decalId = MyDecals.HandleAddDecal(footPrintType, (decalHandler) =>
                            {
                                if (decalHandler == null)
                                    return null;
                                if (!terrainHitInfo.HasValue || Entity == null || Entity.MarkedForClose)
                                    return null;
                                if (voxelBase == null || voxelBase.MarkedForClose || voxelBase.RootVoxel == null || voxelBase.RootVoxel.MarkedForClose || voxelBase.Physics == null)
                                    return null;
                                MyDecalRenderInfo info = default(MyDecalRenderInfo);
                                // The decal lies on the terrain normal and faces the entity's
                                // forward direction. Its material is sampled at the hit position.
                                info.Flags = MyDecalFlags.IgnoreDepth;
                                info.Position = terrainHitInfo.Value.LastHitPosition;
                                info.Normal = terrainHitInfo.Value.LastTerrainNormal;
                                info.Forward = Entity.WorldMatrix.Forward;
                                info.RenderObjectId = voxelBase.RootVoxel.Render.GetRenderObjectID();
                                info.Material = voxelBase.Physics.GetMaterialAt(terrainHitInfo.Value.LastHitPosition);
                                return decalHandler.AddDecal(ref info);
                            });
                            if(decalId != null)
                            {
                                m_footstepDecalIds.Add(decalId.Value);
                                // Keeps a rolling window. For example, with a cap of 3, adding a
                                // fourth id removes the oldest decal and its id.
                                if(m_footstepDecalIds.Count > m_definition.MaxFootprintsCount)
                                {
                                    MyDecals.RemoveDecal(m_footstepDecalIds[0]);
                                    m_footstepDecalIds.RemoveAt(0);
                                }
                            }
                        }
                    }
                }
            }

            PoolManager.Return(ref bones);
        }

        /// <summary>
        /// Tests every bone suffix against every effect string of both voxel and physical material
        /// mappings, ignoring case and movement state. Returns false without a definition.
        /// </summary>
        public bool HasEvent(string eventName)
        {
            if (m_definition == null)
                return false;

            foreach (var boneEvent in m_definition.StepBones.Values)
            {
                foreach (var effects in m_definition.VoxelMaterialToEffect)
                {
                    foreach (var effect in effects.Value)
                    {
                        if ((effect.Value + boneEvent).Equals(eventName, System.StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }
                }

                foreach (var effects in m_definition.PhysicsMaterialToEffect)
                {
                    foreach (var effect in effects.Value)
                    {
                        if ((effect.Value + boneEvent).Equals(eventName, System.StringComparison.InvariantCultureIgnoreCase))
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
