/*
 * Turns gatherable environment items of one sector into temporary scene entities near a given
 * position, and turns successful Gather actions into inventory items. UpdateInteractableEntities
 * creates entities for gatherable items within 7 units of the position and closes the others, or
 * closes all of them when the sector's surface point is out of range. A Gather listener removes
 * the item's entity and, on the server, rolls a loot table or a random amount. It puts the result
 * into the gatherer's inventory or on the ground, then notifies IMyGatherListener components.
 * Registration with MyEnvironmentGatheringSystem follows LOD changes, and item add, change and
 * remove events keep the item list and entity map in step.
 */
using Medieval.Entities.Components;
using Medieval.GameSystems;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Scene;
using VRage.Utils;
using VRageMath;
using VRageRender;
using ObjectBuilder_EntityBase = VRage.ObjectBuilders.MyObjectBuilder_EntityBase;
using ObjectBuilder_LootTableDefinition = VRage.ObjectBuilders.Definitions.Inventory.MyObjectBuilder_LootTableDefinition;

namespace Medieval.WorldEnvironment.Modules
{
  public class MyGatherableEnvironmentModule : MyEnvironmentModuleBase
  {
    /// <summary>
    /// Shared action key used for listeners, SupportsAction checks and InvokeAction.
    /// </summary>
    public static readonly MyStringHash GatherAction = MyStringHash.GetOrCompute("Gather");

    /// <summary>
    /// Maps a sector item index to its live interactable entity; entries are closed before removal.
    /// </summary>
    protected Dictionary<int, MyEntity> m_interactableEntities = new Dictionary<int, MyEntity>();

    /// <summary>
    /// The 7 added here matches the per-entity interaction radius in IsEntityInRange.
    /// </summary>
    private float m_distanceFromSector;
    private float m_distanceFromSectorSquared;

    private static MyDefinitionId GatherableEntityId = new MyDefinitionId(typeof(ObjectBuilder_EntityBase), "Gatherable");

    protected List<int> m_items;

    protected override void InitInternal(MyEnvironmentSector sector, List<int> items)
    {
      m_distanceFromSector = (float)(Sector.EnvironmentDefinition.SectorSize + 7);
      // The squared range is doubled. For SectorSize 64 this gives 71, then 5041, then 10082, a
      // reach of about 100.4 units from the projected sector center.
      m_distanceFromSectorSquared = m_distanceFromSector * m_distanceFromSector * 2f;

      m_items = items;

      // The Gather listener is attached only when the module starts at LOD 0, and only to the
      // first logical sector.
      if (Sector.DataView.Lod == 0)
      {
        Sector.DataView.LogicalSectors[0].AddActionListener(GatherAction, OnItemGathered);
      }
    }

    /// <summary>
    /// The entity is removed on every machine, but items are granted only on the server and only
    /// when the action data and gatherer resolve.
    /// </summary>
    void OnItemGathered(long caller, int itemId, MyStringHash action, bool successful, MyEnvironmentActionData data)
    {
      if (!successful)
        return;

      RemoveInteractableEntity(itemId);

      if (Sync.IsServer)
      {
        // Get resources from gathered item, build them to entity inventory
        var gatherData = data as MyGrowableEnvironmentItemDefinition.GrowableActionData;
        if (gatherData == null)
          return;

        MyEntity gatherer;
        if (!MyEntities.TryGetEntityById((EntityId)caller, out gatherer))
          return;

        // With no Id, nothing is granted and the listeners are not called.
        if (gatherData.Id.HasValue)
        {
          var additions = new List<Tuple<MyDefinitionId, int>>();

          // if is a loot table 
          if (gatherData.Id.Value.TypeId == typeof(ObjectBuilder_LootTableDefinition))
          {
            if (gatherer.GetInventory() == null)
              return;

            var lootTable = MyDefinitionManager.Get<MyLootTableDefinition>(gatherData.Id.Value);
            if (lootTable == null)
              return;

            // Loot is generated into a temporary inventory, and each resulting stack is then
            // passed through AddItem.
            MyInventoryBase lootInventory = new MyInventory();

            lootInventory.GenerateContent(lootTable);

            foreach (var lootItem in lootInventory.Items)
            {
              AddItem(itemId, lootItem.DefinitionId, lootItem.Amount, gatherer);
              additions.Add(new Tuple<MyDefinitionId, int>(lootItem.DefinitionId, lootItem.Amount));
            }
          }
          else
          {
            // With Min 2 and Max 4, GetRandomInt receives 2 and 5.
            var amount = MyUtils.GetRandomInt(gatherData.Min, gatherData.Max + 1);
            var definition = gatherData.Id.Value;

            AddItem(itemId, definition, amount, gatherer);
            additions.Add(new Tuple<MyDefinitionId, int>(definition, amount));
          }

          // Listeners get every rolled stack, including amounts that AddItem dropped on the
          // ground.
          var mods = gatherer.Components.GetComponents<IMyGatherListener>();
          if (mods != null)
          {
            foreach (var listener in mods)
              listener?.HandleGather(additions);
          }
        }
      }
    }

    public override void Close()
    {
      // If we were removing on close, partitions would be sending remove notification
      // for every item they had! That's a lot of fun for a 10,000 partitions saved in save file.
      foreach (var storage in Sector.DataView.LogicalSectors)
      {
        storage.RemoveActionListener(GatherAction, OnItemGathered);
      }

      RemoveInteractableEntities();
      MyEnvironmentGatheringSystem.Static.UnregisterGatherableProxy(this);
    }

    /// <summary>
    /// At LOD 0 the module is registered with the gathering system; at other LODs it is
    /// unregistered.
    /// </summary>
    public override void CommitLodChange(int lodBefore, int lodAfter)
    {
      if (lodAfter == 0)
      {
        MyEnvironmentGatheringSystem.Static.RegisterGatherableProxy(this);
      }
      else
      {
        MyEnvironmentGatheringSystem.Static.UnregisterGatherableProxy(this);
      }
    }

    public override void CommitPhysicsChange(bool enabled)
    {
    }

    /// <summary>
    /// GetStorage turns the sector item index into a logical sector and its local index; an item
    /// that can no longer be gathered loses its entity.
    /// </summary>
    public override void OnItemChange(int item, short newModel)
    {
      // If item is no longer gatherable we need to remove it too
      Sector.DataView.GetStorage(item, out var index, out var logicalSector);
      if (!logicalSector.SupportsAction(index, GatherAction))
      {
        RemoveInteractableEntity(item);
      }
    }

    public override void OnItemChangeBatch(List<int> items, short newModel)
    {
      foreach (var item in items)
      {
        Sector.DataView.GetStorage(item, out var index, out var logicalSector);
        if (!logicalSector.SupportsAction(index, GatherAction))
        {
          RemoveInteractableEntity(item);
        }
      }
    }

    public override void OnItemAdd(int item)
    {
      // m_items is the list passed to InitInternal, so this adds to that same list.
      m_items.Add(item);
    }

    public override void OnItemRemove(int item)
    {
      m_items.Remove(item);
      RemoveInteractableEntity(item);
    }

    public override void HandleSyncEvent(int item, object data, bool fromClient)
    {
    }

    /// <summary>
    /// Draws each interactable entity's box, green when it has a use-object component and red
    /// otherwise.
    /// </summary>
    public override void DebugDraw()
    {
      if (Sector.LodLevel != 0)
        return;

      if (!MyDebugDrawSettings.DEBUG_DRAW_REGROWTH_INTERACTABLE_ENTITIES)
        return;

      foreach (var ent in m_interactableEntities.Values)
      {
        var obb = new OrientedBoundingBoxD((BoundingBoxD)ent.PositionComp.LocalAABB, ent.WorldMatrix);
        if (ent.Components.Get<MyUseObjectsComponentBase>() != null)
          MyRenderProxy.DebugDrawOBB(obb, Color.Green, 0.1f, true);
        else
          MyRenderProxy.DebugDrawOBB(obb, Color.Red, 0.1f, true);
      }
    }

    public void UpdateInteractableEntities(Vector3D position)
    {
      // A cheap check against the whole sector runs first, and per-item 7-unit checks follow only
      // when it passes.
      if (!IsSectorInRange(position))
      {
        RemoveInteractableEntities();
        return;
      }

      foreach (var item in m_items)
      {
        Vector3D worldPos = Sector.SectorCenter + Sector.DataView.Items[item].Position;
        if (!IsEntityInRange(worldPos, position))
          RemoveInteractableEntity(item);
        // If no entity in dictionary and position is in range
        else if (!m_interactableEntities.ContainsKey(item))
        {
          // Determine if item is still gatherable, if not skip it
          Sector.DataView.GetStorage(item, out var index, out var logicalSector);
          if (!logicalSector.SupportsAction(index, GatherAction))
            continue;

          // Add new entity
          var entity = CreateInteractableEntity(item, Sector.DataView.Items[item]);
          if (entity != null)
          {
            m_interactableEntities.Add(item, entity);
            Sector.Scene.ActivateEntity(entity);
          }
        }
      }
    }

    /// <summary>
    /// Returns null when the item has no model index or no physical model. Otherwise it builds an
    /// entity at the item's world pose, using the container named after the item's subtype or the
    /// Gatherable default.
    /// </summary>
    protected MyEntity CreateInteractableEntity(int item, ItemInfo envItem)
    {
      // Check if this environment item has a model!
      if (envItem.ModelIndex == -1)
      {
        return null;
      }

      // Get the model of this environment item
      var physicalModel = Sector.Owner.GetModelForId(envItem.ModelIndex);

      // Get the model if possible, so we can determine bounding box
      if (physicalModel == null)
      {
        return null;
      }

      var model = MyModels.GetModel(physicalModel.Model);

      MatrixD newWorldMatrix = MatrixD.CreateFromQuaternion(envItem.Rotation);
      newWorldMatrix.Translation = Sector.SectorCenter + envItem.Position;

      MyDefinitionId definitionId = GatherableEntityId; // Default
      if (Sector.TryGetItemDefinition(item, out var envItemDef))
      {
        var containerDef = MyDefinitionManager.Get<MyContainerDefinition>(
          new MyDefinitionId(typeof(ObjectBuilder_EntityBase), envItemDef.Subtype));
        if (containerDef != null)
          definitionId = containerDef.Id; // Set to the subtype instead
      }

      var entity = Sector.Scene.CreateEntity(definitionId);
      entity.PositionComp.LocalMatrix = MatrixD.Identity; // Reset local matrix so partition can set its own local matrix
      entity.PositionComp.SetWorldMatrix(newWorldMatrix);
      entity.PositionComp.LocalAABB = model.BoundingBox;
      entity.Flags = EntityFlags.None; // Needs to be not serialized

      var gatherableComponent = entity.Components.Get<MyGatherableEntityComponent>();
      if (gatherableComponent != null)
      {
        // Init to be sure. This will update the gatherable position for the
        // entity. The gather method on the entity is used to search for the
        // position id inside the world and access the gather method on the
        // parition so it can get resources.
        gatherableComponent.Init(null);
        // Module and PositionId let the gatherable component call back into TryGatherItem for this
        // item.
        gatherableComponent.Module = this;
        gatherableComponent.PositionId = item;
      }

      if (entity.ModelComp != null)
      {
        entity.ModelComp.SetModel(physicalModel.Model);
      }

      var useObjects = entity.Components.Get<MyUseObjectsComponent>();
      if (useObjects != null)
      {
        // Use-object IDs come from the sector's item info for this item.
        Sector.GetItemInfo(item, out var id, out var levels);
        useObjects.SetUseObjectIDs(id, levels);
      }

      return entity;
    }

    protected void RemoveInteractableEntities()
    {
      foreach (var pair in m_interactableEntities)
      {
        pair.Value.Close();
      }

      m_interactableEntities.Clear();
    }

    /// <summary>
    /// Converts the sector item index to logical storage and invokes Gather for the gatherer, or
    /// logs an error if the item does not support it.
    /// </summary>
    public void TryGatherItem(int item, MyEntity gatherer)
    {
      Sector.DataView.GetStorage(item, out var index, out var logicalSector);
      if (logicalSector.SupportsAction(index, GatherAction))
      {
        logicalSector.InvokeAction(gatherer.EntityId, index, GatherAction);
      }
      else
      {
        MyLog.Default.Error("Attempt to invoke Gather action on item {0}:{1} which is not gatherable!", logicalSector, index);
      }
    }

    /// <summary>
    /// Nothing is added when the gatherer is null, the subtype is empty, or there is no inventory.
    /// The whole amount goes into the inventory only if all of it fits; otherwise the whole amount
    /// is spawned as a floating object offset from the item's surface point by the zenith vector.
    /// </summary>
    protected void AddItem(int item, MyDefinitionId definition, int amount, MyEntity gatherer)
    {
      if (gatherer == null)
        return;

      if (definition.SubtypeName == "")
      {
        return;
      }

      var inventory = gatherer.GetInventory();
      if (inventory == null)
        return;

      if (inventory.ComputeAmountThatFits(definition) >= amount)
        inventory.AddItems(definition, amount);
      else
      {
        // Only the local player's character sees the inventory-full notification.
        if(MySession.Static.LocalCharacter == gatherer)
          MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);
        Vector3D spawnPosition;
        if (Sector == null || Sector.DataView == null || Sector.Owner == null)
        {
          var errorMessage = $"Null values in gathering! Sector: {(Sector != null ? Sector.ToString() : "null")}, Sector.DataView: {(Sector?.DataView != null ? Sector.DataView.ToString() : "null")}, Sector.Owner: {(Sector?.Owner != null ? Sector.Owner.ToString() : "null")}";
          MySandboxGame.Log.Error(errorMessage);
          System.Console.WriteLine(errorMessage);
          return;
        }
        var info = Sector.DataView.Items[item];
        spawnPosition = Sector.SectorCenter + info.Position;
        Sector.Owner.GetSurfaceZenithForPoint(ref spawnPosition, out var spawnZenith);
        SpawnGatheredObject(spawnPosition + spawnZenith, definition, amount);
      }
    }

    /// <summary>
    /// Uses a random up vector and a random perpendicular forward. Returns null when no
    /// floating-object manager exists.
    /// </summary>
    protected static MyEntity SpawnGatheredObject(Vector3D position, MyDefinitionId spawnedItem, int spawnAmount)
    {
      var rndZenith = Vector3D.Normalize(MyUtils.GetRandomVector3D());
      var tangent = Vector3D.Normalize(MyUtils.GetRandomPerpendicularVector(ref rndZenith));
      
      return MyFloatingObjects.Instance?.Spawn(
        MyInventoryItem.Create(spawnedItem, spawnAmount), position,
        rndZenith, tangent, null);
    }

    protected void RemoveInteractableEntity(int item)
    {
      MyEntity ent;
      if (m_interactableEntities.TryGetValue(item, out ent))
      {
        ent.Close();
        m_interactableEntities.Remove(item);
      }
    }

    /// <summary>
    /// Projects the sector center onto the planet surface and compares its squared distance with
    /// the doubled squared range set in InitInternal.
    /// </summary>
    bool IsSectorInRange(Vector3D position)
    {
      Vector3D projected = Sector.SectorCenter;
      Sector.Owner.ProjectPointToSurface(ref projected);
      return (projected - position).LengthSquared() <= m_distanceFromSectorSquared;
    }

    bool IsEntityInRange(MyEntity entity, Vector3D position)
    {
      return IsEntityInRange(entity.WorldMatrix.Translation, position);
    }

    bool IsEntityInRange(Vector3D entityPosition, Vector3D position)
    {
      // 7 units, compared as 49 against the squared distance.
      return (entityPosition - position).LengthSquared() <= (7f*7f);
    }
  }
}
