/*
 * Shows items from the container's inventories as models attached to the entity: each definition
 * mapping names an inventory and a slot, and the item in that slot is drawn at the mapping's
 * attachment point. Facades, chosen by the definition's tags, can replace the model, material,
 * offset and visibility an item would otherwise use. Any inventory content change re-runs
 * UpdateMapping, which either reuses the attachment point's default entity or creates and tracks
 * one entity per inventory and slot. Events from the component event bus are forwarded as the
 * names that matching facades map them to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Components;
using VRage;
using VRage.Game;
using VRage.Game.Entity.EntityComponents;
using VRage.Entity.EntityComponents;
using VRage.Components.Entity;
using VRageMath;
using VRage.Utils;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using Medieval.Definitions.Components;
using Sandbox.Definitions;
using VRage.Definitions.Inventory;
using VRage.Library.Utils;
using Havok;
using Sandbox;
using Sandbox.Engine.Physics;
using Sandbox.Game.Components;
using Sandbox.Game.World;
using VRage.Components.Physics;
using VRage.Library.Collections;
using VRage.Game.Components;
using VRage.Scene;

namespace Medieval.Entities.Components
{
    /// <summary>
    /// Component that visually shows items it tracks from inventory on top of the entity which has this component.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_VisualInventoryComponent))]
    [MyDependency(typeof(MyModelAttachmentComponent), Critical = true)]
    [MyDependency(typeof(MyInventoryBase))]
    [MyDependency(typeof(MyComponentEventBus))]
    public class MyVisualInventoryComponent : MyMultiComponent, IMyComponentEventProvider
    {
        /// <summary>
        /// Result of ComputeModelAndOffset for one item, read by SetModelAndOffset.
        /// </summary>
        class ModelInformation
        {
            public string Model;
            public MyStringHash PhysicalMaterial;
            public MatrixD Offset;
            public bool Visible;
        }

        private MyVisualInventoryComponentDefinition m_definition;

        /// <summary>
        /// Inventories of the container keyed by InventoryId; two inventories with the same id
        /// leave only the later one here.
        /// </summary>
        private readonly Dictionary<MyStringHash, MyInventoryBase> m_trackedInventories = new Dictionary<MyStringHash, MyInventoryBase>();
        /// <summary>
        /// Entities created for mappings, keyed by the mapping's inventory id and slot, so each
        /// mapping reuses one entity across updates.
        /// </summary>
        private readonly Dictionary<Tuple<MyStringHash, int>, MyEntity> m_trackedEntities = new Dictionary<Tuple<MyStringHash, int>, MyEntity>();

        [Automatic]
        private readonly MyModelAttachmentComponent m_modelAttachment = null;
        [Automatic]
        private readonly MyComponentEventBus m_eventBus = null;

        /// <inheritdoc/>
        public override string DebugName => "Visual Inventory Component";

        /// <inheritdoc/>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyVisualInventoryComponentDefinition)definition;
        }

        /// <inheritdoc/>
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Cleared first so that entries from an earlier container do not survive into the new
            // one.
            m_trackedInventories.Clear();

            foreach(var inventory in Container.GetComponents<MyInventoryBase>())
            {
                inventory.SynchronizationState = MyInventoryBase.SyncState.None;
                // Any content change in a tracked inventory rebuilds the visuals through
                // inventory_ContentsChanged.
                inventory.ContentsChanged += inventory_ContentsChanged;

                m_trackedInventories[inventory.InventoryId] = inventory;
            }
        }

        /// <inheritdoc/>
        public override void OnBeforeRemovedFromContainer()
        {
            //clean up tracked entities
            foreach(var entity in m_trackedEntities.Values)
            {
                // Detached from its attachment point before being closed.
                m_modelAttachment.TryRemoveEntity(entity);
                entity.Close();
            }
            // Cleared so the next UpdateMapping creates fresh entities instead of finding closed
            // ones.
            m_trackedEntities.Clear();

            foreach(var inventory in m_trackedInventories.Values)
            {
                inventory.ContentsChanged -= inventory_ContentsChanged;
            }
            m_trackedInventories.Clear();

            base.OnBeforeRemovedFromContainer();
        }

        /// <inheritdoc/>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            //update visuals
            UpdateMapping();

            if(m_eventBus != null)
            {
                // A pooled set collects event names so that each one is registered on the bus only
                // once, even when several facades map it; the set goes back to the pool
                // afterwards.
                var events = PoolManager.Get<HashSet<string>>();
                foreach(var facadeTag in m_definition.SupportedFacades)
                {
                    foreach(var facade in MyFacadeManager.GetFacadesByTag(facadeTag))
                    {
                        //we will respond to any event that has a facade
                        //the way events are invoked takes this into consideration
                        foreach(var mappedEvent in facade.EventMapping.Keys)
                        {
                            events.Add(mappedEvent);
                        }
                    }
                }

                foreach(var mappedEvent in events)
                {
                    m_eventBus.AddListener(mappedEvent, HandleEvent);
                }

                PoolManager.Return(ref events);
            }
        }

        /// <summary>
        /// Walks every item in every tracked inventory and stops at the first facade that matches
        /// an item and maps this event, forwarding the mapped name to the bus. So at most one event
        /// is sent per incoming event, and a blank mapped name still stops the search without
        /// sending anything.
        /// </summary>
        private void HandleEvent(string eventName)
        {
            foreach(var inventory in m_trackedInventories)
            {
                foreach(var item in inventory.Value.Items)
                {
                    var itemDef = item.GetDefinition();
                    foreach(var facadeTag in m_definition.SupportedFacades)
                    {
                        foreach(var facade in MyFacadeManager.GetFacadesByTag(facadeTag))
                        {
                            if(facade.MatchesItemDefinition(itemDef) == false)
                                continue;

                            string facadeEvent;
                            if(facade.EventMapping.TryGetValue(eventName, out facadeEvent) == false)
                                continue;

                            if(string.IsNullOrWhiteSpace(facadeEvent) == false)
                                m_eventBus?.Invoke(facadeEvent);

                            return;
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override void OnRemovedFromScene()
        {
            //clean up tracked entities
            foreach(var entity in m_trackedEntities.Values)
            {
                m_modelAttachment.TryRemoveEntity(entity);
                entity.Close();
            }
            // Entities are closed when leaving the scene; UpdateMapping recreates them the next
            // time the component is added to a scene.
            m_trackedEntities.Clear();

            base.OnRemovedFromScene();
        }

        /// <summary>
        /// For each mapping, picks the inventory it reads from and passes the slot's item, or
        /// nothing when the slot is empty, to SetModelAndOffset.
        /// </summary>
        private void UpdateMapping()
        {
            if(m_definition == null)
            {
                return;
            }

            foreach(var mapping in m_definition.Mappings)
            {
                MyInventoryBase inventory; //what inventory should this be pulled from
                // A named inventory must be one of the tracked ones; with no name the entity's own
                // inventory is used. If neither is found the mapping is skipped and its current
                // visual is left as it is.
                if(mapping.TrackedInventory != MyStringHash.NullOrEmpty)
                {
                    if(m_trackedInventories.TryGetValue(mapping.TrackedInventory, out inventory) == false)
                    {
                        continue;
                    }
                }
                else
                {
                    inventory = Entity.Get<MyInventoryBase>();

                    if(inventory == null)
                        continue;
                }

                // A slot outside the item list is handled like an empty slot. For example, Slot 3
                // with two items passes no item, which hides the visual.
                if(mapping.Slot < 0 || mapping.Slot >= inventory.Items.Count)
                {
                    SetModelAndOffset(mapping);
                }
                else
                {
                    var item = inventory.Items[mapping.Slot];
                    SetModelAndOffset(mapping, item, inventory);
                }
            }
        }
        /// <summary>
        /// Starts from the item's own model, an identity offset, no material and visible, then
        /// applies every matching facade across all tags in order, so later matches win.
        /// </summary>
        private ModelInformation ComputeModelAndOffset(MyInventoryItemDefinition itemDef)
        {
            var model = itemDef.Model;
            var physicMaterial = MyStringHash.NullOrEmpty;
            var offset = MatrixD.Identity;
            bool visible = true;
            //find facade definition based on item
            foreach(var tag in m_definition.SupportedFacades)
            {
                foreach(var facade in MyFacadeManager.GetFacadesByTag(tag))
                {
                    if(facade.MatchesItemDefinition(itemDef) == false)
                        continue;

                    //found a facade for this item
                    if(string.IsNullOrWhiteSpace(facade.Model) == false)
                    {
                        model = facade.Model;
                        if(facade.PhysicalMaterial.HasValue)
                        {
                            physicMaterial = facade.PhysicalMaterial.Value;
                        }
                        else
                        {
                            physicMaterial = MyStringHash.NullOrEmpty;
                        }
                        offset = facade.Offset;
                    }
                    else
                    {
                        //only overwrite offset if we didn't find model override
                        if(model == itemDef.Model)
                        {
                            offset = facade.Offset;
                        }
                    }

                    // Visibility is taken from the last matching facade that sets it.
                    if(facade.Visible.HasValue)
                    {
                        visible = facade.Visible.Value;
                    }
                }
            }
            return new ModelInformation()
            {
                Model = model,
                PhysicalMaterial = physicMaterial,
                Offset = offset,
                Visible = visible
            };
        }
        /// <summary>
        /// With no item, modelInfo stays null, which every branch below treats as an empty slot.
        /// </summary>
        private void SetModelAndOffset(MyVisualInventoryComponentDefinition.Mapping mapping, MyInventoryItem item = null, MyInventoryBase itemContainer = null)
        {
            ModelInformation modelInfo = null;
            if(item != null)
            {
                var itemDef = item.GetDefinition();
                modelInfo = ComputeModelAndOffset(itemDef);
            }

            var parentPoint = mapping.AttachmentPointName;

            //see if we are to use existing model and/or entity
            if(mapping.OverrideDefaultEntity)
            {
                MyEntity entity = m_modelAttachment.GetDefaultEntity(parentPoint);
                if(entity != null && entity.Render != null && entity.ModelComp != null)
                {
                    if(modelInfo != null)
                    {
                        m_modelAttachment.SetAdditionalMatrix(entity, modelInfo.Offset);
                        entity.Render.Visible = modelInfo.Visible;
                    }

                    // With no model to show, the default entity is hidden and its item link is
                    // cleared.
                    if(modelInfo != null && string.IsNullOrWhiteSpace(modelInfo.Model) == false)
                    {
                        entity.ModelComp.SetModel(modelInfo.Model);
                        if(modelInfo.PhysicalMaterial != MyStringHash.NullOrEmpty)
                        {
                            if(entity.Physics is MyPhysicsBody)
                                (entity.Physics as MyPhysicsBody).MaterialType = modelInfo.PhysicalMaterial;
                        }

                        var comp = entity.Get<MyInventoryItemComponent>();
                        if(comp != null)
                        {
                            comp.SetItemAndContainer(item, itemContainer);
                        }
                    }
                    else
                    {
                        entity.Render.Visible = false;
                        var comp = entity.Get<MyInventoryItemComponent>();
                        if(comp != null)
                        {
                            comp.SetItemAndContainer(null, null);
                        }
                    }

                    return;
                }
            }

            //see if we have existing entity already
            var key = new Tuple<MyStringHash, int>(mapping.TrackedInventory, mapping.Slot);
            MyEntity visualEntity = null;
            // A new entity is made only when there is a model to show, so an empty slot with no
            // tracked entity creates nothing. A tracked entity already marked for close is
            // replaced.
            if(m_trackedEntities.TryGetValue(key, out visualEntity) == false || visualEntity.MarkedForClose == true)
            {
                if(modelInfo == null || string.IsNullOrWhiteSpace(modelInfo.Model) == true)
                    return;

                //create new entity
                visualEntity = Scene.CreateEntity(mapping.VisualEntityId);
                visualEntity.Components.Add(new MyModelComponent());
                visualEntity.Components.Add(new MyInventoryItemComponent());
                visualEntity.AddDebugRenderComponent(new MyDebugRenderComponent(visualEntity));
                visualEntity.Render = new VRage.Components.Entity.Render.MyRenderComponent();
                visualEntity.Save = false;

                // Recorded before attaching, so later updates for the same inventory and slot find
                // this entity.
                m_trackedEntities[key] = visualEntity;

                m_modelAttachment.TryAttachEntityToPoint(visualEntity, parentPoint);
            }

            var itemComp = visualEntity.Get<MyInventoryItemComponent>();
            if(itemComp != null)
            {
                if(item != null)
                {
                    itemComp.SetItemAndContainer(item, itemContainer);
                }
                else
                {
                    itemComp.SetItemAndContainer(null, null);
                }
            }

            if(modelInfo != null)
            {
                m_modelAttachment.SetAdditionalMatrix(visualEntity, modelInfo.Offset);
                visualEntity.Render.Visible = modelInfo.Visible;
            }

            // With no item or no model the entity stays attached but is hidden.
            if(modelInfo != null && string.IsNullOrWhiteSpace(modelInfo.Model) == false)
            {
                //update existing entity
                visualEntity.ModelComp.SetModel(modelInfo.Model);
                if(modelInfo.PhysicalMaterial != MyStringHash.NullOrEmpty)
                {
                    if(visualEntity.Physics is MyPhysicsBody)
                        (visualEntity.Physics as MyPhysicsBody).MaterialType = modelInfo.PhysicalMaterial;
                }
            }
            else
            {
                visualEntity.Render.Visible = false;
            }

            // Called with false on every update, and again with true only when the entity ends up
            // visible.
            visualEntity.Render.UpdateRenderObject(false);
            if(visualEntity.Render.Visible == true)
            {
                visualEntity.Render.UpdateRenderObject(true);
            }
        }
        private void inventory_ContentsChanged(MyInventoryBase obj)
        {
            // Changes arriving while the owner is closing are ignored, so no new entities are
            // attached to it.
            if(Entity.MarkedForClose == true)
                return;

            UpdateMapping();
        }

        /// <inheritdoc/>
        public bool HasEvent(string eventName)
        {
            foreach(var facadeTag in m_definition.SupportedFacades)
            {
                foreach(var facade in MyFacadeManager.GetFacadesByTag(facadeTag))
                {
                    foreach(var mappedEvent in facade.EventMapping.Values)
                    {
                        if(mappedEvent == eventName)
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
