/*
 * Links a block to the sub-blocks created at its model dummies through physics constraints, and
 * deconstructs those sub-blocks when the block is deconstructed or picked up. When
 * MySubBlockComponent reports a new sub-block, OnSubBlockCreated finds the sub-block's mechanical
 * attachment component and makes this component its parent for that dummy. It then creates the
 * constraint the definition lists for the dummy and links both sides into the physics constraint
 * group. GetAttachmentTransform answers with the normalized dummy matrix from this block's model.
 * A deserialized builder is kept in m_serialized, and once in the scene Migrate replays
 * OnSubBlockCreated for each saved dummy and sub-block pair.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Components.Block;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.Components.Mechanical;
using Medieval.ObjectBuilders.Definitions.Physics;
using NLog;
using Sandbox.Game.Entities.Inventory;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Entity.Block;
using VRage.Entity.EntityComponents;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.ObjectBuilders;
using VRage.Physics;
using VRage.Scene;
using VRage.Session;
using VRageMath;

namespace Medieval.Entities.Components.Mechanical
{
    [MyDefinitionRequired(typeof(MyMechanicalSubBlockComponentDefinition))]
    [MyDependency(typeof(MySubBlockComponent), Critical = true)]
    [MyComponent(typeof(MyObjectBuilder_MechanicalSubBlockComponent))]
    public class MyMechanicalSubBlockComponent : MyConstraintAttachmentComponent , IMyPickupListener
    {
        private MyMechanicalSubBlockComponentDefinition m_definition;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyMechanicalSubBlockComponentDefinition) definition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            var subBlockComponent = Container.Get<MySubBlockComponent>();

            // Without a sub-block component, no constraints are created through this path.
            if (subBlockComponent != null)
                subBlockComponent.SubBlockCreated += OnSubBlockCreated;
            Container.HookEvent("Deconstruct", OnDeconstruct);
        }

        private void OnDeconstruct(string obj)
        {
            // A null group means nothing is attached, so there is nothing to deconstruct.
            var group = this.GetGroup();
            
            if (group == null)
                return;
            
            // Blocks are gathered into a pooled set first and deconstructed only after the
            // neighbor loop, so each block is deconstructed once even when several neighbors lead
            // to it.
            using (PoolManager.Get(out HashSet<MyBuildableBlockComponent> blockToDeconstruct))
            {
                foreach (var c in group.GetNeighbors(this))
                {
                    if (c is MyMechanicalAttachmentComponent attachment)
                    {
                        // Only neighbors attached at a dummy that exists in this block's model are
                        // deconstructed.
                        if (m_model.Model.TryGetDummy(attachment.Dummy, out var dummy))
                        {
                            if (c.Container.TryGet(out MyBuildableBlockComponent buildableBlockComponent))
                            {
                                blockToDeconstruct.Add(buildableBlockComponent);
                            }
                        }
                    }
                }

                foreach (var buildableBlock in blockToDeconstruct)
                {
                    buildableBlock.ParentGridBuildingComponent.DeconstructBlock(buildableBlock.BlockId);
                }
            }
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            m_serialized = (MyObjectBuilder_MechanicalSubBlockComponent) builder;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Migration runs only when a builder was deserialized.
            if (m_serialized != null)
                Migrate();
        }

        private void OnSubBlockCreated(string dummy, Matrix dummyMatrix, MyEntity grid, MyBlock block)
        {
            var gridHierarchyComponent = grid.Get<MyGridHierarchyComponent>();

            // The sub-block's entity is looked up by block id through the grid hierarchy.
            var blockEntity = gridHierarchyComponent.GetBlockEntity(block.Id);

            var attachmentComponent = blockEntity.Get<MyMechanicalAttachmentComponent>();

            if (attachmentComponent == null)
            {
                this.GetLogger().Error(
                    $"Cannot connect entities {Entity} and sub-block {blockEntity}. The sub-block does not contain a valid constraint attachment component.");
                return;
            }
            
            // The parent is set before the definition lookup, so a dummy missing from SubBlocks
            // still leaves the attachment parented, but with no constraint.
            attachmentComponent.SetParent(this,dummy);
            
            if (!m_definition.SubBlocks.TryGetValue(dummy, out var constraintDefinition))
            {
                this.GetLogger(m_definition)
                    .Error($"{nameof(MyMechanicalSubBlockComponent)} {m_definition.Id} cannot find dummy {dummy}");
                return;
            }
            
            // The constraint type comes from the definition entry for this dummy; a null result
            // links nothing.
            var constraint = MyConstraint.Factory.CreateInstance(constraintDefinition);

            if (constraint == null)
                return;

            MyConstraintAttachmentComponent left = this;
            // This component is always the left side of the link and the sub-block's attachment
            // the right.
            Scene.Groups<MyPhysicsConstraintGroup>().Link(left, attachmentComponent, constraint);
        }

        public override MyTransform GetAttachmentTransform(MyConstraintAttachmentComponent connection)
        {
            if (connection is MyMechanicalAttachmentComponent attachment)
            {
                if (m_model?.Model != null && m_model.Model.TryGetDummy(attachment.Dummy, out var dummy))
                {
                    // Normalizing the dummy matrix strips scale from its axes before it becomes a
                    // transform.
                    var matrix = Matrix.Normalize(dummy.Matrix);
                    return new MyTransform(ref matrix); // this component assume that all attached entities are always oriented at origin, so no transformation is required from our side
                }
            }
            
            // Other connection types, a missing model or an unknown dummy all fall back to the
            // identity transform.
            return MyTransform.Identity;
        }

        [Automatic] private readonly MyModelComponent m_model;
        private MyObjectBuilder_MechanicalSubBlockComponent m_serialized;

        private void Migrate()
        {
            // Migration needs both a model and a block definition; without either it does nothing.
            var model = Entity.Model;
            if(model == null)
                return;

            var myBlockDefinition = Container.Get<VRage.Components.Block.MyBlockComponent>()?.Block?.Definition;

            if (myBlockDefinition == null)
                return;
            
            var logger = this.GetLogger();
            foreach (var c in m_serialized.CompatList)
            {
                if (model.TryGetDummy(c.Dummy, out var dummy))
                {
                    // Each failed lookup logs an error and skips only that entry, so the remaining
                    // pairs still migrate.
                    if (!Scene.TryGetComponent<MyGridDataComponent>(c.SubBlock.SubGridId, out var myGridDataComponent))
                    {
                        logger.Error($"Error executing constraint migration, cannot find grid data or sub-grid {c.SubBlock.SubGridId}.");
                        continue;
                    }

                    var subBlock = myGridDataComponent.GetAnyBlock(c.SubBlock.SubBlockPosition);
                    if (subBlock == null)
                    {
                        logger.Error($"Error executing constraint migration, cannot find sub-block at position {c.SubBlock.SubBlockPosition}.");
                        continue;
                    }

                    // The dummy matrix is computed from the block definition and passed on with
                    // the dummy's name, in the same shape a live SubBlockCreated callback
                    // receives.
                    var gtpMatrix = MySubBlockComponent.GetDummyMatrix(dummy, myBlockDefinition);
                    OnSubBlockCreated(dummy.Name, gtpMatrix, myGridDataComponent.Entity, subBlock);
                }
            }
        }

        public void OnPickedUp(MyInventoryBase targetInventory)
        {
            // Pickup takes the deconstruction path; OnDeconstruct never reads its argument, so
            // null is passed.
            OnDeconstruct(null);
        }
    }
}
