/*
 * Turns voxel terrain on the nearest planet into farmland. Plowing repaints nearby plowable voxels
 * with the plowed material and notifies a per-sector farmable module. Planting first checks the
 * voxel material, the slope and the clearance, then asks that module to place a seed; harvesting
 * forwards to the same module. Settings come from the definition in InitFromDefinition, while the
 * material lookup tables used by the voxel edit are only filled in BeforeStart. Voxel and module
 * changes happen on the server only, and Plow then broadcasts OnPlow so clients repeat the same
 * edit after their own checks.
 */
using Medieval.Definitions.GameSystems;
using Medieval.Definitions.Tools;
using ObjectBuilders.GameSystems;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.WorldEnvironment;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Components;
using VRage.Definitions;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Scene;
using VRage.Session;
using VRage.Voxels;
using VRageMath;

namespace Medieval.GameSystems {
	[StaticEventOwner]
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 0, typeof(MyObjectBuilder_FarmingSystem), null, false)]
	public class MyFarmingSystem : MySessionComponentBase {
		/// <summary>
		/// Result of IsPlantable and Plant; only PlantingOk lets planting go ahead, and Plant also
		/// reports ErrorTooCloseToOtherPlant when no sector module exists or the module refuses the
		/// item.
		/// </summary>
		public enum PlantingCheckResult {
			PlantingOk,
			ErrorNoPlanet,
			ErrorInvalidVoxelMaterial,
			ErrorInvalidSlope,
			ErrorTooCloseToOtherPlant,
		}

		public float VoxelChangeRadius { get; protected set; }
		/// <summary>
		/// Squared values are computed once in InitFromDefinition so distance checks can compare
		/// squared lengths without a square root, as ChangeMaterialsForFarm and OnPlow do.
		/// </summary>
		public float VoxelChangeRadiusSq { get; protected set; }
		public float MinFarmDistance { get; protected set; }
		public float MinFarmDistanceSq { get; protected set; }

		public float MaxPlantingDistance { get; protected set; }
		public float MaxPlantingDistanceSq { get; protected set; }
		/// <summary>
		/// Held in radians, converted from the definition's MaxFarmSlope, and compared against the
		/// approximate slope angle computed in IsPlantable.
		/// </summary>
		public float MaxSlope { get; protected set; }

		public MyVoxelMaterialDefinition PlowedMaterial { get; protected set; }
		public MyVoxelMaterialDefinition PlantedMaterial { get; protected set; }

		public MyVoxelMaterialDefinition ExhaustedMaterial { get; protected set; }

		protected MyFarmingSystemDefinition m_definition;

		/// <summary>
		/// Indexed by the voxel material byte index and true where the definition lists that
		/// material; 256 entries cover every byte value, so the lookup in ChangeMaterialsForFarm
		/// cannot go out of range.
		/// </summary>
		protected bool[] m_plowableMaterials;
		public bool[] PlowableMaterials { get { return m_plowableMaterials; } }

		protected bool[] m_plantableMaterials;
		public bool[] PlantableMaterials { get { return m_plantableMaterials; } }

		public string FarmableItemType { get; protected set; }

		#region Cache for voxel edits
		/// <summary>
		/// One buffer reused by every ChangeMaterialsForFarm call; each call resizes it and
		/// overwrites its contents.
		/// </summary>
		protected MyStorageData m_cache = new MyStorageData();
		#endregion

		public override void InitFromDefinition(MySessionComponentDefinition definition)
		{
			base.InitFromDefinition(definition);
			m_definition = definition as MyFarmingSystemDefinition;
			// When the definition is of another type, m_definition stays null and every setting
			// keeps its default value.
			if (m_definition == null)
				return;

			VoxelChangeRadius = m_definition.VoxelChangeRadius;
			VoxelChangeRadiusSq = VoxelChangeRadius * VoxelChangeRadius;
			MinFarmDistance = m_definition.MinFarmDistance;
			MinFarmDistanceSq = MinFarmDistance * MinFarmDistance;
			MaxPlantingDistance = m_definition.MaxPlantingDistance;
			MaxPlantingDistanceSq = MaxPlantingDistance * MaxPlantingDistance;
			MaxSlope = MathHelper.ToRadians(m_definition.MaxFarmSlope);

			PlowedMaterial = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(m_definition.PlowedMaterial);
			PlantedMaterial = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(m_definition.PlantedMaterial);
			ExhaustedMaterial = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(m_definition.ExhaustedMaterial);

			FarmableItemType = m_definition.FarmableItemType;
		}

		public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
		{
			base.Init(sessionComponent);
		}

		public override void BeforeStart()
		{
			base.BeforeStart();
			// Material names that do not resolve to a voxel material definition are skipped, so
			// their entries stay false.
			m_plowableMaterials = new bool[256];
			m_plantableMaterials = new bool[256];
			for (int i = 0; i < 256; ++i)
			{
				m_plowableMaterials[i] = false;
				m_plantableMaterials[i] = false;
			}

			foreach (var materialDef in m_definition.PlowableMaterials)
			{
				var material = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(materialDef);
				if (material != null)
				{
					m_plowableMaterials[material.Index] = true;
				}
			}
			foreach (var materialDef in m_definition.PlantableMaterials)
			{
				var material = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(materialDef);
				if (material != null)
				{
					m_plantableMaterials[material.Index] = true;
				}
			}
		}

		public override MyObjectBuilder_SessionComponent GetObjectBuilder()
		{
			return base.GetObjectBuilder();
		}

		public bool IsPlowable(MyPlanet planet, Vector3D position)
		{
			// Converts the world position to storage coordinates by moving the origin from the
			// planet centre to the storage corner; with the planet at (1000,0,0) and a half size
			// of 500, the world point (1200,0,0) becomes (700,500,500).
			position -= planet.PositionComp.GetPosition();
			position += planet.SizeInMetresHalf;
			var material = planet.Storage.GetMaterialAt(ref position);
			// Plowability is decided by the material's subtype name in the definition list, not by
			// the m_plowableMaterials table.
			return material != null && IsPlowable(material.Id.SubtypeName);
		}

		public bool IsPlowable(string material)
		{
			return m_definition != null && m_definition.PlowableMaterials != null && m_definition.PlowableMaterials.Contains(material);
		}

		public bool Plow(MyEntity planter, Vector3D position)
		{
			MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return false;

			if (!IsPlowable(planet, position))
				return false;

			// Only the server edits voxels and the farm module; the broadcast makes clients repeat
			// the edit in OnPlow. Clients return true once the checks pass, without changing
			// anything locally.
			if (Sync.IsServer)
			{
				ChangeMaterialsForFarm(planet, position, PlowedMaterial.Index);
				var farmData = GetFarmableProxyForPosition(planet, position);
				if (farmData != null)
					farmData.Plow(planter, position);

				MyMultiplayer.RaiseStaticEvent((s) => OnPlow,
				   planter.EntityId,
				   planet.EntityId,
				   position,
				   PlowedMaterial.Index);
			}

			return true;
		}

		public PlantingCheckResult IsPlantable(Vector3D position, Vector3 normal, MyPlanet planet = null, MyDefinitionId? itemId = null)
		{
			if (planet == null)
			{
				planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
				if (planet == null)
				{
					return PlantingCheckResult.ErrorNoPlanet;
				}
			}
			Vector3D localPos = position - planet.PositionComp.GetPosition() + planet.SizeInMetresHalf;
			MyVoxelMaterialDefinition material = planet.Storage.GetMaterialAt(ref localPos);
			if (material == null || !IsPlantable(material.Id, itemId))
			{
				return PlantingCheckResult.ErrorInvalidVoxelMaterial;
			}

			// Up is taken as the opposite of the total gravity at the point. (1 - dot) * pi/2 maps
			// a flat surface (dot 1) to 0 and a vertical one (dot 0) to pi/2; for example, dot 0.9
			// gives about 0.157 rad, roughly 9 degrees. The normal is expected to be unit length.
			Vector3 planetUp = -Vector3.Normalize(MyGravityProviderSystem.CalculateTotalGravityInPoint(position));
			float dot;
			Vector3.Dot(ref planetUp, ref normal, out dot);
			if ((1.0f - dot) * 0.5f * (float)Math.PI > MaxSlope)
			{
				return PlantingCheckResult.ErrorInvalidSlope;
			}

			// A missing sector module counts as too close, so planting fails where the sector is
			// not at lod 0.
			var farmData = GetFarmableProxyForPosition(planet, position);
			if (farmData == null || !farmData.HasClearance(position))
			{
				return PlantingCheckResult.ErrorTooCloseToOtherPlant;
			}

			return PlantingCheckResult.PlantingOk;
		}

		public bool IsPlantable(MyDefinitionId material, MyDefinitionId? itemId = null)
		{
			// With an item, the seed bag decides whether it has a seed for this material among the
			// plantable materials; without one, only the subtype name is checked against the list.
			if (itemId != null)
			{
				MyDefinitionId seed;
				return MyDefinitionManager.Get<MySeedBagHandItemDefinition>(itemId.Value).TryGetSeed(material, m_definition.PlantableMaterials, out seed);
			}

			return m_definition != null && m_definition.PlantableMaterials != null && m_definition.PlantableMaterials.Contains(material.SubtypeId);
		}

		public PlantingCheckResult Plant(MyEntity planter, Vector3D position, Vector3 normal, MySeedBagHandItemDefinition itemId, MyDefinitionId seedbagId)
		{
			MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
			{
				return PlantingCheckResult.ErrorNoPlanet;
			}

			// The seed bag id is passed on, so the material is validated through the bag's
			// TryGetSeed.
			PlantingCheckResult res = IsPlantable(position, normal, planet, seedbagId);
			if (res != PlantingCheckResult.PlantingOk)
			{
				return res;
			}

			// The server reads the material again to get the concrete seed id, and the module's
			// PlantItem makes the final decision; a refusal is reported as too close. Clients
			// return PlantingOk after the checks alone.
			if (Sync.IsServer)
			{
				var farmData = GetFarmableProxyForPosition(planet, position);
				if (farmData == null)
				{
					return PlantingCheckResult.ErrorTooCloseToOtherPlant;
				}

				Vector3D localPos = position - planet.PositionComp.GetPosition() + planet.SizeInMetresHalf;
				MyVoxelMaterialDefinition material = planet.Storage.GetMaterialAt(ref localPos);
				MyDefinitionId seedId;
				if (material == null || !itemId.TryGetSeed(material.Id, m_definition.PlantableMaterials, out seedId))
				{
					return PlantingCheckResult.ErrorInvalidVoxelMaterial;
				}

				if (farmData.PlantItem(planter, position, normal, seedId))
				{
					return PlantingCheckResult.PlantingOk;
				}
				else
				{
					return PlantingCheckResult.ErrorTooCloseToOtherPlant;
				}
			}

			return PlantingCheckResult.PlantingOk;
		}

		public void PlantBatch(IEnumerable<Vector3D> positions, MyDefinitionId itemId)
		{
		}

		/// <summary>
		/// A missing harvester, planet or lod-0 sector module makes the call return silently.
		/// </summary>
		public void Harvest(Vector3D position, MyEntity harvester)
		{
			if (harvester == null)
			{
				return;
			}

			MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
			{
				return;
			}

			var farmData = GetFarmableProxyForPosition(planet, position);
			if (farmData == null)
			{
				return;
			}

			farmData.Harvest(harvester, position, 1.0f);
		}

		/// <summary>
		/// Returns the farm module of the environment sector that contains the position, creating
		/// it if needed, but only when that sector's data view is at lod 0; otherwise it returns
		/// null.
		/// </summary>
		private MyFarmableEnvironmentModule GetFarmableProxyForPosition(MyPlanet planet, Vector3D position)
		{
			var envData = planet.Components.Get<MyPlanetEnvironmentComponent>();
			if (envData == null)
				return null;

			var sector = envData.GetSectorForPosition(position);
			if (sector != null && sector.DataView != null && sector.DataView.Lod == 0)
			{
				return sector.GetOrCreateModule<MyFarmableEnvironmentModule>();
			}
			return null;
		}

		/// <summary>
		/// Repaints voxels within VoxelChangeRadius of worldPosition whose current material is
		/// plowable (plow true) or plantable (plow false) with materialIdx. It reads a clamped box
		/// with a one-voxel margin into m_cache, edits only the inner box and writes back only if
		/// something changed.
		/// </summary>
		public void ChangeMaterialsForFarm(MyVoxelBase voxelMap, Vector3D worldPosition, byte materialIdx, bool plow = true)
		{
			if (voxelMap == null)
				return;

			Vector3I minCorner, maxCorner;

			// maxChangePosWorld is the low corner (position minus radius) and feeds minCorner;
			// minChangePosWorld is the high corner and feeds maxCorner.
			Vector3D maxChangePosWorld = worldPosition - new Vector3D(m_definition.VoxelChangeRadius);
			Vector3D minChangePosWorld = worldPosition + new Vector3D(m_definition.VoxelChangeRadius);

			Vector3 actualPositionLocal;
			// The centre is kept in fractional voxel coordinates for the per-voxel distance test.
			MyVoxelCoordSystems.WorldPositionToLocalPosition(voxelMap.PositionLeftBottomCorner, ref worldPosition, out actualPositionLocal);
			Vector3D actualPositionVoxel;
			MyVoxelCoordSystems.LocalPositionToVoxelCoord(ref actualPositionLocal, out actualPositionVoxel);

			MyVoxelCoordSystems.WorldPositionToVoxelCoord(voxelMap.PositionLeftBottomCorner, ref maxChangePosWorld, out minCorner);
			MyVoxelCoordSystems.WorldPositionToVoxelCoord(voxelMap.PositionLeftBottomCorner, ref minChangePosWorld, out maxCorner);

			minCorner += voxelMap.StorageMin;
			maxCorner += voxelMap.StorageMin;
			// Widens the box by one voxel on the high side so that voxels cut off by truncation at
			// the upper edge are still visited.
			maxCorner += 1;

			Vector3I storageSizeMax = voxelMap.Storage.Size - 1;
			// Clamping keeps reads and writes inside the storage, so near its edges the box simply
			// shrinks.
			Vector3I.Clamp(ref minCorner, ref Vector3I.Zero, ref storageSizeMax, out minCorner);
			Vector3I.Clamp(ref maxCorner, ref Vector3I.Zero, ref storageSizeMax, out maxCorner);

			// The cached range is one voxel larger on each side, clamped again; cache coordinates
			// are offsets from minMiddleVector, and the write-back covers this whole range.
			Vector3I minMiddleVector = minCorner - 1;
			Vector3I maxMiddleVector = maxCorner + 1;
			Vector3I.Clamp(ref minMiddleVector, ref Vector3I.Zero, ref storageSizeMax, out minMiddleVector);
			Vector3I.Clamp(ref maxMiddleVector, ref Vector3I.Zero, ref storageSizeMax, out maxMiddleVector);
			m_cache.Resize(minMiddleVector, maxMiddleVector);

			var flags = MyVoxelRequestFlags.ConsiderContent;
			// Only the material channel is read and written, so voxel content is never altered.
			voxelMap.Storage.ReadRange(m_cache, MyStorageDataTypeFlags.Material, 0, ref minMiddleVector, ref maxMiddleVector, ref flags);

			Vector3I p;
			bool changed = false;
			for (p.X = minCorner.X; p.X <= maxCorner.X; ++p.X)
			{
				double dist_x = p.X - actualPositionVoxel.X;
				dist_x *= dist_x;
				for (p.Y = minCorner.Y; p.Y <= maxCorner.Y; ++p.Y)
				{
					double dist_xy = p.Y - actualPositionVoxel.Y;
					dist_xy *= dist_xy;
					for (p.Z = minCorner.Z; p.Z <= maxCorner.Z; ++p.Z)
					{
						double dist_xyz = p.Z - actualPositionVoxel.Z;
						dist_xyz *= dist_xyz;

						var cacheCoord = p - minMiddleVector;
						int linear = m_cache.ComputeLinear(ref cacheCoord);
						byte mat = m_cache.Material(linear);
						// A voxel changes only if its current material is in the chosen table and
						// its squared distance is strictly below VoxelChangeRadiusSq; with radius
						// 2, the offset (1,1,1) gives 3 < 4 and changes, while (2,0,0) gives 4 and
						// does not.
						if ((plow ? m_plowableMaterials : m_plantableMaterials)[mat] && (dist_x + dist_xy + dist_xyz < VoxelChangeRadiusSq))
						{
							m_cache.Material(ref cacheCoord, materialIdx);
							changed = true;
						}
					}
				}
			}

			// Skips the storage write when no voxel matched.
			if (changed)
				voxelMap.Storage.WriteRange(m_cache, MyStorageDataTypeFlags.Material, ref minMiddleVector, ref maxMiddleVector);
		}

		/// <summary>
		/// Handles the broadcast from the server's Plow. It looks up the session component, the
		/// planet and the planter, checks again that the spot is plowable and within
		/// MaxPlantingDistance of the planter, then repeats the voxel edit and the module Plow. Any
		/// failed lookup or check drops the event silently.
		/// </summary>
		[Event, Reliable, Broadcast]
		private static void OnPlow(long planterId, long planetId, Vector3D position, byte materialIdx)
		{
			MyFarmingSystem farming = Sandbox.Game.World.MySession.Static.Components.Get<MyFarmingSystem>();
			if (farming == null)
				return;

			MyPlanet planet;
			if (!MyEntities.TryGetEntityById((EntityId)planetId, out planet))
				return;

			if (!farming.IsPlowable(planet, position))
				return;

			MyEntity planter;
			if (!MyEntities.TryGetEntityById((EntityId)planterId, out planter))
				return;

			if (planter != null)
			{
				if ((planter.PositionComp.GetPosition() - position).LengthSquared() > farming.MaxPlantingDistanceSq)
					return;
			}

			farming.ChangeMaterialsForFarm(planet, position, materialIdx);
			var farmData = farming.GetFarmableProxyForPosition(planet, position);
			if (farmData != null)
				farmData.Plow(planter, position);
		}
	}
}
