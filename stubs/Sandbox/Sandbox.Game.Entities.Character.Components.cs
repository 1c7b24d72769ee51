// Stand-in for the engine's Sandbox.Game.Entities.Character.Components: the character pickup, detector and death components (plain); the shapecast detector, the character's targeting component, made from its builder, that finds on each tick what its character looks at within reach (a planet's ground, where the aim meets its voxel content, a grid's block, an environment item's model box, an entity's box) and the use object aimed at (of it, or of an entity with no body).
using System;
using Sandbox.Game.Entities.Character;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.WorldEnvironment;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Voxels;
using VRageMath;

namespace Sandbox.Game.Entities.Character.Components
{
    public class MyCharacterPickupComponent : MyEntityComponent
    {
        protected MyCharacterDetectorComponent m_detector;
        protected MyCharacterSoundComponent m_sound;

        public event Action<MyCharacterPickupComponent> OnPickupEventFired;

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            m_detector = Container.Get<MyCharacterDetectorComponent>();
            m_sound = Container.Get<MyCharacterSoundComponent>();
        }

        public virtual MyEntity InteractedEntity => null;

        public virtual void PickUp()
        {
        }

        public virtual void PickUpContinues()
        {
        }

        public virtual void PickUpFinished(bool fromTap = false)
        {
        }

        public virtual void QuickPickUp(MyEntity entity)
        {
        }

        // The pickup animation's event fires the pickup; with no animation here it fires at once.
        public virtual void PickUpEntity(MyEntity entity, int amount)
        {
            PlayPickupAnimation(entity, amount);
            OnPickupEventFired?.Invoke(this);
        }

        protected virtual void PlayPickupAnimation(MyEntity actee, int amount)
        {
        }

        public void PlayPickupParticleEffect(Vector3D position, MyDefinitionId? definitionId)
        {
        }

        protected void RaisePickupEventFired() => OnPickupEventFired?.Invoke(this);
    }

    public class MyObjectBuilder_CharacterDetectorComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterDetectorComponent))]
    public class MyCharacterDetectorComponent : MyTargetingComponentBase
    {
        public IMyUseObject UseObject { get; set; }
        public MyEntity DetectedEntity { get; set; }
        public Vector3D HitPosition { get; set; }
    }

    public class MyObjectBuilder_CharacterShapecastDetectorComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterShapecastDetectorComponent))]
    public class MyCharacterShapecastDetectorComponent : MyCharacterDetectorComponent
    {
        // A character's reach: how far from it a detected target may be.
        public override float GetDetectionDistance() => 5f;

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            AddFixedUpdate(DoDetection);
        }

        public override void OnRemovedFromScene()
        {
            RemoveFixedUpdate(DoDetection);
            base.OnRemovedFromScene();
        }

        // The nearest thing along the aim within reach: a planet's ground, a grid's block (as its block entity
        // where it has one), or the box of another entity with a body that the aim enters from outside.
        public override void DoDetection()
        {
            var aim = AimTransform.TransformMatrix;
            var line = new LineD(aim.Translation, aim.Translation + aim.Forward * GetDetectionDistance());
            var found = new MyDetectedEntityProperties();
            var nearest = line.Length;
            void Hit(double distance, MyEntity entity, MyBlock block, Vector3D normal, uint shapeKey = 0)
            {
                if (distance > nearest)
                    return;
                nearest = distance;
                found = new MyDetectedEntityProperties { Entity = entity, Block = block, ShapeKey = shapeKey, Position = line.From + line.Direction * distance, Normal = (Vector3)normal, HitDistance = (float)distance };
            }
            // The line in a frame that is turned and moved (not scaled): distances along it are the same as in the world.
            LineD Local(MatrixD inverse) => new LineD(Vector3D.Transform(line.From, inverse), Vector3D.Transform(line.To, inverse));

            foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                foreach (var entity in scene.Entities)
                {
                    if (entity == Entity || entity.Parent != null && entity is not MyEnvironmentSector)
                        continue;
                    if (entity is MyPlanet planet)
                    {
                        // Where the aim meets its voxel content (the ground as dug and filled), and that ground's normal: away from
                        // the content's weight in the voxels around the point, weighed by their nearness.
                        Vector3D? point = null;
                        if (!planet.GetIntersectionWithLine(ref line, ref point))
                            continue;
                        var local = point.Value - planet.PositionLeftBottomCorner;
                        var min = new Vector3I(Vector3D.Round(local)) - 2;
                        var max = min + 4;
                        var data = new MyStorageData();
                        planet.Storage.ReadRange(data, MyStorageDataTypeFlags.Content, 0, ref min, ref max);
                        var normal = Vector3D.Zero;
                        var size = max - min;
                        for (var voxel = new Vector3I_RangeIterator(ref Vector3I.Zero, ref size); voxel.IsValid(); voxel.MoveNext())
                        {
                            var offset = local - (min + voxel.Current);
                            normal += offset * data.Content(data.ComputeLinear(ref voxel.Current)) * Math.Exp(-offset.LengthSquared());
                        }
                        Hit(Vector3D.Distance(line.From, point.Value), planet, null, Vector3D.Normalize(normal));
                    }
                    else if (entity.Components.Get<MyGridDataComponent>() is { } grid)
                    {
                        var local = Local(entity.PositionComp.WorldMatrixNormalizedInv);
                        foreach (var block in grid.Blocks)
                        {
                            block.GetRange(out var min, out var max);
                            var box = (BoundingBoxD)grid.GetGridLocalBounds(min, max);
                            if (box.Intersects(ref local, out var distance))
                                Hit(distance, entity.Components.Get<MyGridHierarchyComponent>()?.GetBlockEntity(block.Id) ?? entity, block, -line.Direction);
                        }
                    }
                    else if (entity is MyEnvironmentSector sector)
                    {
                        // An item with a model, by its model's box where the item stands (its shape key is its index).
                        for (var item = 0; item < sector.DataView.Items.Count; item++)
                        {
                            var info = sector.DataView.Items[item];
                            if (info.ModelIndex < 0 || sector.Owner.GetModelForId(info.ModelIndex) is not { } model)
                                continue;
                            sector.DataView.GetStorage(item, out _, out var storage);
                            var world = MatrixD.CreateFromQuaternion(info.Rotation);
                            world.Translation = storage.RelativePos + info.Position;
                            var local = Local(MatrixD.Invert(world));
                            if (((BoundingBoxD)MyModels.GetModel(model.Model).BoundingBox).Intersects(ref local, out var distance))
                                Hit(distance, sector, null, -line.Direction, (uint)item);
                        }
                    }
                    else if (entity.Physics is { Enabled: true })
                    {
                        // Its own box, turned as the entity is.
                        var local = Local(entity.PositionComp.WorldMatrixNormalizedInv);
                        var box = (BoundingBoxD)entity.PositionComp.LocalAABB;
                        if (box.Contains(local.From) == ContainmentType.Disjoint && box.Intersects(ref local, out var distance))
                            Hit(distance, entity, null, -line.Direction);
                    }
                }

            // Of the entity found, the use object whose dummy (a unit box in its activation matrix) the aim enters first.
            var useObjects = new System.Collections.Generic.List<IMyUseObject>();
            found.Entity?.Components.Get<MyUseObjectsComponentBase>()?.GetInteractiveObjects(useObjects);
            // And those of entities with no body (as a gatherable item's), found by their use objects alone.
            foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                foreach (var entity in scene.Entities)
                    if (entity.Physics == null && entity.Parent == null && entity != found.Entity)
                        entity.Components.Get<MyUseObjectsComponentBase>()?.GetInteractiveObjects(useObjects);
            UseObject = null;
            var nearestUse = double.MaxValue;
            foreach (var useObject in useObjects)
            {
                // Its matrix may be scaled: the point where the aim enters is measured in the world, in metres.
                var local = Local(MatrixD.Invert(useObject.ActivationMatrix));
                if (!new BoundingBoxD(-0.5 * Vector3D.One, 0.5 * Vector3D.One).Intersects(ref local, out var entry))
                    continue;
                var distance = Vector3D.Distance(line.From, Vector3D.Transform(local.From + local.Direction * entry, useObject.ActivationMatrix));
                if (distance < nearestUse && distance <= line.Length)
                {
                    nearestUse = distance;
                    UseObject = useObject;
                }
            }

            DetectedEntity = found.Entity;
            HitPosition = found.Position;
            SetDetected(found);
        }
    }

    public class MyDeathComponent : MyEntityComponent
    {
        public float RespawnCounter;

        public bool TryRevive() => false;
    }
}
