/*
 * Tracks the farmable items of one planet sector so that planting, plowing and harvesting can act
 * on them. During init, each item whose definition resolves to a farmable definition gets a box
 * proxy in a dynamic AABB tree sized from the farming system's minimum farm distance. HasClearance
 * and Harvest query that tree, and OnItemAdd and OnItemRemove keep it in step. Planting, plowing
 * and gathering go through the sector's first logical storage, which InitStorageModule binds
 * together with its growable module and a Gather listener. UpdateVoxel reads an item's growth
 * step, removes dead items on the server, and repaints the voxel material under the item.
 */
using Medieval.GameSystems;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using System.Collections.Generic;
using System.Linq;
using VRage.Definitions;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Library.Utils;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.WorldEnvironment.Modules
{
  public class MyFarmableEnvironmentModule : MyEnvironmentModuleBase
  {
    /// <summary>
    /// Action key that OnGather listens for on the storage and that Harvest checks and invokes.
    /// </summary>
    private static MyStringHash GatherAction = MyStringHash.GetOrCompute("Gather");

    protected MyFarmingSystem m_system;
    protected MyItemTypeDefinition m_farmableItemType;

    protected MyEnvironmentStorage m_storage;
    protected MyGrowableEnvironmentStorageModule m_growableModule;

    protected MyPlanet m_planet;
    protected MyPlanetEnvironmentComponent m_environment;

    protected MyDynamicAABBTree m_tree;
    /// <summary>
    /// Maps a sector item index to its proxy id in m_tree so OnItemRemove can drop the proxy. Only
    /// items with a farmable definition get an entry.
    /// </summary>
    protected Dictionary<int, int> m_itemToProxyId = new Dictionary<int, int>();
    /// <summary>
    /// Scratch list shared by HasClearance, Harvest and Plow. Plow clears it before and after use.
    /// </summary>
    protected List<int> m_tmpProxyList = new List<int>();

    private int m_dummyFarmDefinitionIndex = -1;

    protected List<int> m_items;

    public long SectorId => Sector.SectorId;

    /// <summary>
    /// Builds the clearance tree for the items passed in and resolves the planet, environment and
    /// farmable item type from the sector owner.
    /// </summary>
    protected override void InitInternal(MyEnvironmentSector sector, List<int> items)
    {
      m_items = items;
      m_system = MySession.Static.Components.Get<MyFarmingSystem>();

      var planetDefinition = sector.Owner as MyPlanetEnvironmentComponent;
      if (planetDefinition != null)
      {
        m_planet = planetDefinition.Entity as MyPlanet;
      }

      m_environment = m_planet.Components.Get<MyPlanetEnvironmentComponent>();
      // Proxies use the item's Position, which is relative to SectorCenter; HasClearance and
      // Harvest subtract SectorCenter before querying for that reason.
      m_tree = new VRageMath.MyDynamicAABBTree(Vector3.Zero);

      // Add all farmables into the dynamic bvh for clearance check
      // And update voxel material in case we are at physics lod
      foreach (var itemIdx in m_items)
      {
        // On first init m_growableModule is not yet bound, so UpdateVoxel returns early here.
        UpdateVoxel(itemIdx);

        var info = Sector.DataView.Items[itemIdx];
        var definition = Sector.Owner.GetItemDefinitionFromIndex(info.DefinitionIndex);
        if (definition == null)
          continue;

        var seedId = MyDefinitionManager.Get<MyFarmableEnvironmentItemDefinition>(definition.Value.Subtype);
        if (seedId == null)
          continue;

        var position = info.Position;

        BoundingBox bounds = new BoundingBox(position, position);

        // With MinFarmDistance 2, the box spans 1 unit on each side of the item. A query box
        // inflated the same way overlaps it when the centers are within 2 units on every axis;
        // HasClearance then applies the exact distance test.
        bounds.Inflate(m_system.MinFarmDistance / 2f);

        m_itemToProxyId[itemIdx] = m_tree.AddProxy(ref bounds, itemIdx, 0u);
      }

      // Only if we are physics we init the storage module and do voxel updates
      if (Sector.LodLevel == 0 || Sector.HasPhysics)
      {
        InitStorageModule();
      }

      // Store the farmable item type for planting
      m_farmableItemType = planetDefinition.EnvironmentDefinition.Types.TryGetTypeDefinition(m_system.FarmableItemType);
    }

    /// <summary>
    /// The listener is removed while m_storage is still set, before the references are cleared.
    /// </summary>
    public override void Close()
    {
      if (m_storage != null)
      {
        m_storage.RemoveActionListener(GatherAction, OnGather);
      }

      m_system = null;
      m_planet = null;
      m_environment = null;

      m_farmableItemType = null;
      m_storage = null;
      m_growableModule = null;

      m_itemToProxyId.Clear();
      m_tmpProxyList.Clear();
    }

    /// <summary>
    /// Back at LOD 0 the storage is rebound. At any other LOD only the growable module is dropped,
    /// so UpdateVoxel becomes a no-op and EnvironmentExists rebinds on the next plant or plow.
    /// </summary>
    public override void CommitLodChange(int lodBefore, int lodAfter)
    {
      if (lodAfter == 0)
      {
        InitStorageModule();
      }
      else
      {
        m_growableModule = null;
      }
    }

    /// <summary>
    /// Always binds logical sector index 0. Removing the old listener first prevents a second
    /// OnGather registration when this runs again.
    /// </summary>
    private void InitStorageModule()
    {
      var logicalSectors = Sector.DataView.LogicalSectors;

      if (m_storage != null)
        m_storage.RemoveActionListener(GatherAction, OnGather);
      m_storage = logicalSectors[0];
      m_growableModule = m_storage.GetOrCreateModule<MyGrowableEnvironmentStorageModule>();
      // Any earlier listener is removed above, so a later call from CommitLodChange or
      // EnvironmentExists keeps OnGather registered only once.
      m_storage.AddActionListener(GatherAction, OnGather);
    }

    /// <summary>
    /// Refreshes the voxel and dead-state handling only for successful gathers, and only while
    /// storage is bound.
    /// </summary>
    private void OnGather(long caller, int itemId, MyStringHash action, bool successful, MyEnvironmentActionData data)
    {
      if (!successful || m_storage == null)
        return;

      UpdateVoxel(itemId);
    }

    public override void CommitPhysicsChange(bool enabled)
    {
    }

    public override void OnItemAdd(int item)
    {
      UpdateVoxel(item);

      var info = Sector.DataView.Items[item];
      var definition = Sector.Owner.GetItemDefinitionFromIndex(info.DefinitionIndex);
      if (definition == null)
        return;

      var seedId = MyDefinitionManager.Get<MyFarmableEnvironmentItemDefinition>(definition.Value.Subtype);
      if (seedId == null)
        return;

      var position = info.Position;

      BoundingBox bounds = new BoundingBox(position, position);

      bounds.Inflate(m_system.MinFarmDistance / 2f);

      m_itemToProxyId[item] = m_tree.AddProxy(ref bounds, item, 0u);
    }

    public override void OnItemChange(int item, short newModel)
    {
      UpdateVoxel(item);
    }

    public override void OnItemChangeBatch(List<int> items, short newModel)
    {
      foreach (var item in items)
      {
        UpdateVoxel(item);
      }
    }

    public override void OnItemRemove(int item)
    {
      int proxyId;

      if (m_itemToProxyId.TryGetValue(item, out proxyId))
      {
        m_tree.RemoveProxy(proxyId);
        m_itemToProxyId.Remove(item);
      }
    }

    public override void HandleSyncEvent(int item, object data, bool fromClient)
    {
    }

    public override void DebugDraw()
    {
    }

    public void DebugDraw(Vector3 position)
    {
      if (Sector.LodLevel != 0)
        return;
    }

    /// <summary>
    /// Returns false when no farming system is bound. Otherwise the tree gives candidates near the
    /// position, and any candidate whose squared distance is below MinFarmDistanceSq blocks
    /// planting. For example, with MinFarmDistanceSq 4, an item 1.5 units away gives 2.25 and the
    /// result is false.
    /// </summary>
    public bool HasClearance(Vector3D position)
    {
      if (m_system == null)
        return false;

      Vector3 localPosition = (Vector3)(position - Sector.SectorCenter);
      var searchBox = new BoundingBox(localPosition, localPosition);

      searchBox.Inflate(m_system.MinFarmDistance / 2f);

      m_tree.OverlapAllBoundingBox<int>(ref searchBox, m_tmpProxyList);

      foreach (var userId in m_tmpProxyList)
      {
        // Proxy user data is the item index; indices outside the current item list are ignored.
        if (userId < 0 || userId >= Sector.DataView.Items.Count)
          continue;

        var info = Sector.DataView.Items[userId];
        var distance = (info.Position - localPosition).LengthSquared();

        if (distance < m_system.MinFarmDistanceSq)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Checks are ordered: bound environment, planter within MaxPlantingDistanceSq (skipped when
    /// planter is null), clearance, then definition lookup. Any failure returns false before
    /// storage is touched.
    /// </summary>
    public bool PlantItem(MyEntity planter, Vector3D position, Vector3D normal, MyDefinitionId seedId)
    {
      if (!EnvironmentExists())
        return false;

      if (planter != null && (planter.PositionComp.GetPosition() - position).LengthSquared() > m_system.MaxPlantingDistanceSq)
        return false;

      if (!HasClearance(position))
        return false;

      // Up direction is taken from the planet center, not from the surface normal.
      Vector3 zenith = Vector3.Normalize((Vector3)(position - m_planet.PositionComp.GetPosition()));

      Quaternion orientation;
      // The spin is seeded from the position's hash, so the same position always gets the same
      // yaw.
      GenerateRotation(ref zenith, position.GetHashCode(), out orientation);

      var definition = MyDefinitionManager.Get<MyGrowableEnvironmentItemDefinition>(seedId);

      if (definition == null)
        return false;

      short definitionIndex = -1;

      if (definition is MyFarmableEnvironmentItemDefinition farmable)
      {
        // Tilts farmable plants from the zenith toward the given surface normal, with the tilt
        // angle capped at MaxSlope.
        if (farmable.MaxSlope > 0f)
        {
          Quaternion slopeRotation = Quaternion.CreateRotation(zenith, (Vector3)normal);
          Vector3 axis;
          float angle;
          slopeRotation.GetAxisAngle(out axis, out angle);

          if (angle > farmable.MaxSlope)
            slopeRotation = Quaternion.CreateFromAxisAngle(axis, farmable.MaxSlope);

          orientation = slopeRotation * orientation;
        }

        var environmentDefinition = new MyEnvironmentItemDefinition(m_farmableItemType, seedId.SubtypeId);

        definitionIndex = m_environment.GetItemDefinitionIndex(ref environmentDefinition);
      }
      else if (m_environment.EnvironmentDefinition.Types.ItemTypes.TryGetValue(definition.EnvironmentItemType, out var type))
      {
        var environmentDefinition = new MyEnvironmentItemDefinition(type, seedId.SubtypeId);

        definitionIndex = m_environment.GetItemDefinitionIndex(ref environmentDefinition);
      }

      // A definition index of -1 means no matching environment definition exists, and nothing is
      // planted.
      if (definitionIndex != -1)
      {
        m_storage.AddItem(position, orientation, definitionIndex);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Removes every placed item near the position from storage, after the same environment and
    /// reach checks as PlantItem.
    /// </summary>
    public void Plow(MyEntity planter, Vector3D position)
    {
      if (!EnvironmentExists())
        return;

      if (planter != null && (planter.PositionComp.GetPosition() - position).LengthSquared() > m_system.MaxPlantingDistanceSq)
        return;

      position -= Sector.SectorCenter;

      m_tmpProxyList.Clear();

      for (var i = 0; i < Sector.DataView.Items.Count; i++)
      {
        var info = Sector.DataView.Items[i];
        var distance = (info.Position - position).LengthSquared();

        // The squared distance is compared with VoxelChangeRadius as is. A value of 4 therefore
        // removes items within 2 units.
        if (distance > m_system.VoxelChangeRadius)
          continue;

        // Negative and short.MaxValue definition indices are skipped and never passed to
        // RemoveItem.
        if (info.DefinitionIndex < 0 || info.DefinitionIndex == short.MaxValue)
          continue;

        m_tmpProxyList.Add(i);
      }

      // Indices are collected first and removed afterwards, so the scan over Items does not run
      // while storage is being changed.
      foreach (var item in m_tmpProxyList)
      {
        m_storage.RemoveItem(item);
      }

      m_tmpProxyList.Clear();
    }

    /// <summary>
    /// The search area is an axis-aligned box of half-size radius, not a sphere. Every overlapped
    /// item that supports Gather is asked to gather for the harvester, and successful gathers come
    /// back through OnGather.
    /// </summary>
    public void Harvest(MyEntity harvester, Vector3D position, float radius)
    {
      if (!EnvironmentExists())
        return;

      if (harvester == null)
        return;

      Vector3 localCenter = (Vector3)(position - Sector.SectorCenter);
      var searchBox = new BoundingBox(localCenter, localCenter);

      searchBox.Inflate(radius);

      m_tree.OverlapAllBoundingBox<int>(ref searchBox, m_tmpProxyList);

      foreach (var userId in m_tmpProxyList)
      {
        if (userId < 0 || userId >= Sector.DataView.Items.Count)
          continue;

        if (m_storage.SupportsAction(userId, GatherAction))
        {
          m_storage.InvokeAction(harvester.EntityId, userId, GatherAction);
        }
      }
    }

    /// <summary>
    /// Returns false for a missing or closing sector or an unset environment. Otherwise it binds
    /// the storage on demand and reports whether both storage and growable module are now
    /// available.
    /// </summary>
    private bool EnvironmentExists()
    {
      if (Sector == null || Sector.MarkedForClose)
        return false;

      if (m_environment == null)
        return false;

      if (m_storage == null || m_growableModule == null)
      {
        InitStorageModule();
      }

      return m_storage != null && m_growableModule != null;
    }

    /// <summary>
    /// Treats unresolved definitions and growth steps outside the defined range as dead; otherwise
    /// compares the step's name with DeadState. Requires m_growableModule to be bound.
    /// </summary>
    private bool IsDead(int item)
    {
      var info = Sector.DataView.Items[item];
      var definition = Sector.Owner.GetItemDefinitionFromIndex(info.DefinitionIndex);
      if (definition == null)
        return true;

      var seedId = MyDefinitionManager.Get<MyFarmableEnvironmentItemDefinition>(definition.Value.Subtype);
      if (seedId == null)
        return true;

      int step = m_growableModule.GetItemGrowthStep(item);

      if (step >= seedId.GrowthSteps.Length || step == -1)
        return true;

      return seedId.GrowthSteps[step].Name == seedId.DeadState;
    }

    /// <summary>
    /// Combines a seeded spin about the zenith with a rotation that carries +Y onto the zenith.
    /// </summary>
    private void GenerateRotation(ref Vector3 zenith, int seed, out Quaternion orientation)
    {
      float phi = (float)System.Math.PI * 2 * MyHashUtils.UniformFloatFromSeed(seed);

      orientation = Quaternion.CreateFromAxisAngle(zenith, phi);
      // (z, 0, -x, 1 + y) is the cross product of +Y with the zenith plus one plus their dot
      // product, which, once normalized, is the half-angle rotation from +Y to the zenith. For
      // zenith (0,1,0) it becomes (0,0,0,2) and normalizes to identity.
      orientation *= Quaternion.Normalize(
        new Quaternion(zenith.Z, 0, -zenith.X, 1 + zenith.Y));
    }

    /// <summary>
    /// Returns early unless system, planet and growable module are bound and the sector is open,
    /// and also for non-farmable items or out-of-range steps.
    /// </summary>
    private void UpdateVoxel(int item)
    {
      if (m_system == null || m_planet == null || m_growableModule == null || Sector.Closed)
        return;

      var info = Sector.DataView.Items[item];
      var definition = Sector.Owner.GetItemDefinitionFromIndex(info.DefinitionIndex);
      if (definition == null)
        return;

      var seedId = MyDefinitionManager.Get<MyFarmableEnvironmentItemDefinition>(definition.Value.Subtype);
      if (seedId == null)
        return;

      int step = m_growableModule.GetItemGrowthStep(item);

      if (step >= seedId.GrowthSteps.Length || step == -1)
        return;

      bool isDead = seedId.GrowthSteps[step].Name == seedId.DeadState;

      // Only the server removes dead items; clients still repaint the ground below.
      if (isDead && Sync.IsServer)
      {
        Sector.RemoveItem(item);
      }

      // Change voxels back to normal or exhausted material
      var material = isDead ? m_system.ExhaustedMaterial : m_system.PlantedMaterial;
      if (material == null)
        return;

      // The material is applied at the item's world position, SectorCenter plus its local
      // Position.
      m_system.ChangeMaterialsForFarm(m_planet, Sector.SectorCenter + info.Position, material.Index);
    }
  }
}
