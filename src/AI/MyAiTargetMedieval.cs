/*
 * Picks and checks targets for a medieval bot: blocks of nearby grids or loose entities, surface
 * voxels of chosen materials on the "Ground" voxel map, and ground points for wandering. Voxel
 * search runs in two stages. GenerateVoxelLocations fills a caller-owned set with matching surface
 * voxel coordinates around a spawn point, then the FromCachedData methods filter that set against
 * the character and pick one. The public Find methods clear the set on failure, so the next call
 * scans again. Block search sorts entities by distance in a small sphere before widening to a
 * larger one, and action timing ties StartPerformingAction to IsPerformingAction through a
 * stopwatch timestamp.
 */
namespace Medieval.AI
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Sandbox;
	using Sandbox.Engine.Physics;
	using Sandbox.Engine.Voxels;
	using Sandbox.Game.AI;
	using Sandbox.Game.AI.Navigation;
	using Sandbox.Game.AI.Pathfinding;
	using Sandbox.Game.Entities;
	using Sandbox.Game.Entities.Character;
	using Sandbox.Game.Entities.Entity.Stats;
	using Sandbox.Game.Entities.Entity.Stats.Extensions;
	using Sandbox.Game.EntityComponents.Character;
	using Sandbox.Game.World;
	using VRage.Components;
	using VRage.Components.Block;
	using VRage.Components.Entity.CubeGrid;
	using VRage.Components.Session;
	using VRage.Definitions;
	using VRage.Entity.Block;
	using VRage.Game;
	using VRage.Game.Entity;
	using VRage.Game.Models;
	using VRage.Input;
	using VRage.Input.Input;
	using VRage.Library.Utils;
	using VRage.Profiler;
	using VRage.Scene;
	using VRage.Utils;
	using VRage.Voxels;
	using VRageMath;
	using VRageRender;
	using VRageRender.Messages;

	/// <summary>
	/// Registered under the target type name "MedievalTarget"; the target state it reads and writes
	/// (m_currentTarget, m_targetEntity, m_targetCube, m_targetInVoxelCoord, m_tmpEntities,
	/// m_unreachableEntities) comes from MyAiTargetBase.
	/// </summary>
	[TargetType("MedievalTarget")]
	public class MyAiTargetMedieval : MyAiTargetBase
	{
		/// <summary>
		/// Static scratch list shared by every instance; FindRandomTargetInVoxelFromCachedData
		/// fills it with candidates and empties it before it returns a result, so it is empty
		/// between calls.
		/// </summary>
		private static List<Vector3I> m_vec3IHelper = new List<Vector3I>();
		/// <summary>
		/// Static raycast hit buffer shared by every instance; FindExactVoxelPosition clears it on
		/// both of its return paths.
		/// </summary>
		private static List<MyPhysicsSandbox.HitInfo> m_hits = new List<MyPhysicsSandbox.HitInfo>();
		/// <summary>
		/// Upper bound, in voxels, on the half extent of the scan around a spawn point; it is also
		/// the smallest radius of the second block search pass.
		/// </summary>
		public const int MAX_HALFEXTENT = 30;
		/// <summary>
		/// Equals 2 × MAX_HALFEXTENT + 1, the voxel count per axis of the widest scan range.
		/// </summary>
		public const int CACHE_SIZE = 61;

		/// <summary>
		/// Surface point found by the last successful FindExactVoxelPosition and the ray start used
		/// for it; both are reset to null on a miss and are read only by DebugDraw.
		/// </summary>
		private Vector3D? m_debugVec1 = null;
		private Vector3D? m_debugVec2 = null;

		private string m_dbgText;

		public int TotalActionTime { get; set; }

		public bool StoppedAction { get; set; }

		/// <summary>
		/// Characters may be attacked only while the session is in survival mode.
		/// </summary>
		public bool CanAttackCharacter => MySession.Static.SurvivalMode;

		/// <summary>
		/// Drawn by DebugDraw and cleared at the start of each public TryFindClosestReachableBlock
		/// search.
		/// </summary>
		HashSet<MyEntity> d_reachablePoints = new HashSet<MyEntity>();
		/// <summary>
		/// Reference point for SortReachable; it must be assigned before the list is sorted because
		/// a Comparison delegate takes no extra arguments.
		/// </summary>
		Vector3D m_sortReachablePosition;

		/// <summary>
		/// Stopwatch tick count taken when the last action started.
		/// </summary>
		long m_startActionTime;

		/// <summary>
		/// Elapsed milliseconds are ticks × 1000 / Stopwatch.Frequency; the action counts as
		/// running while that is below TotalActionTime, or at any time while an action sequence is
		/// open. With TotalActionTime 500 it stays true for half a second after
		/// StartPerformingAction.
		/// </summary>
		public bool IsPerformingAction
		{
			get
			{
				return m_startActionSequence || ((Stopwatch.GetTimestamp() - m_startActionTime) * 1000 / Stopwatch.Frequency) < TotalActionTime;
			}
		}

		/// <summary>
		/// Set by StartActionSequence and cleared by StopActionSequence; while it is set,
		/// IsPerformingAction is true whatever the elapsed time.
		/// </summary>
		bool m_startActionSequence;

		/// <summary>
		/// Scratch list for the block search; each pass clears it in a finally block so an
		/// exception leaves no stale entities behind.
		/// </summary>
		List<MyEntity> m_tmpSortedEntities = new List<MyEntity>();

		public MyAiTargetMedieval(IMyEntityBot bot) : base(bot)
		{
		}

		/// <summary>
		/// Only voxel targets carry a voxel coordinate; for any other target type the out value is
		/// Vector3I.Zero and the result is false.
		/// </summary>
		public bool TryGetTargetGroundVoxel(out Vector3I outVoxelCoord)
		{
			if (m_currentTarget != MyAiTargetEnum.VOXEL && m_currentTarget != MyAiTargetEnum.VOXEL_ORE)
			{
				outVoxelCoord = Vector3I.Zero;
				return false;
			}
			outVoxelCoord = m_targetInVoxelCoord;
			return true;
		}

		/// <summary>
		/// Order matters: a grid component wins over a block component, and any voxel entity is
		/// typed VOXEL_ORE rather than VOXEL; anything else falls through to ENTITY.
		/// </summary>
		private MyAiTargetEnum GetTargetTypeByEntity(MyEntity entity)
		{
			if (entity.Components.Contains<MyGridDataComponent>())
				return MyAiTargetEnum.GRID;

			if (entity.Components.Contains<MyBlockComponent>())
				return MyAiTargetEnum.BLOCK;

			if (entity is MyVoxelBase)
				return MyAiTargetEnum.VOXEL_ORE;

			return MyAiTargetEnum.ENTITY;
		}

		public override void Update()
		{
			base.Update();
		}

		/// <summary>
		/// Does nothing without a current target; otherwise navigation heads for the given shape,
		/// with the target entity passed along.
		/// </summary>
		public void GotoTarget(MyBotNavigation navigation, IMyDestinationShape destination)
		{
			if (!HasTarget())
				return;
			navigation.Goto(destination, m_targetEntity);
		}

		/// <summary>
		/// Checks a remembered target against the current world. Entity targets must still exist
		/// and not be dead, and an entity without a stat component counts as alive. Grid, player
		/// and ore targets always pass, and any type not listed fails.
		/// </summary>
		public override bool IsMemoryTargetValid(MyBBMemoryTarget targetMemory)
		{
			switch (targetMemory.TargetType)
			{
				case MyAiTargetEnum.ENTITY:

					MyEntity potentialTarget = null;
					if (!MyEntities.TryGetEntityById((EntityId)targetMemory.EntityId.Value, out potentialTarget))
						return false;

					var statCompPlayer = potentialTarget.Components.Get<MyEntityStatComponent>();
					return statCompPlayer == null || !statCompPlayer.IsDead();
				// A block target needs its grid entity, a block at the stored position and, when a
				// compound id is stored, that exact block. A block without a definition passes;
				// otherwise the weapon hardness must be strictly greater than the material
				// hardness, so 5 against 3 passes and 5 against 5 fails.
				case MyAiTargetEnum.BLOCK:
					{
						MyEntity block = null;
						if (!MyEntities.TryGetEntityById((EntityId)targetMemory.EntityId.Value, out block))
							return false;
						MyGridDataComponent grid = block.Components.Get<MyGridDataComponent>();
						if (grid == null)
							return false;
						if (!grid.IsAnyBlockAt(targetMemory.BlockPosition))
							return false;
						MyBlock bBlock = null;
						if (targetMemory.CompoundId.HasValue)
						{
							bBlock = grid.GetBlock(targetMemory.CompoundId.Value);
						}
						else
						{
							bBlock = grid.GetAnyBlock(targetMemory.BlockPosition);
						}
						if (bBlock == null)
							return false;
						if (bBlock.Definition == null)
							return true;
						if (bBlock.Definition != null && targetMemory.WeaponHardness > bBlock.Definition.PhysicalMaterial.Hardness)
							return true;
						return false;
					}
				case MyAiTargetEnum.GRID:
				case MyAiTargetEnum.PLAYER:
				case MyAiTargetEnum.VOXEL_ORE:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Same rules as IsMemoryTargetValid, applied to the live target: entities must be alive,
		/// and blocks only need some block at m_targetCube on the target grid. Types outside the
		/// listed cases, VOXEL and NONE among them, report invalid.
		/// </summary>
		public override bool IsTargetValid()
		{
			switch (m_currentTarget)
			{
				case MyAiTargetEnum.ENTITY:
					var statComp = m_targetEntity.Components.Get<MyEntityStatComponent>();
					return statComp == null || !statComp.IsDead();
				case MyAiTargetEnum.BLOCK:
					var grid = GridData;
					if (grid == null)
						return false;
					return grid.IsAnyBlockAt(m_targetCube);
				case MyAiTargetEnum.GRID:
				case MyAiTargetEnum.PLAYER:
				case MyAiTargetEnum.VOXEL_ORE:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The pruning query returns entities whose bounds touch the sphere, so each one is checked
		/// again by its position against the exact radius.
		/// </summary>
		public bool IsNextToValuableEntity(Vector3D position, float radius, HashSet<MyDefinitionId> itemDefinitions)
		{
			BoundingSphereD sphere = new BoundingSphereD(position, radius);
			MyGamePruningStructure.GetAllEntitiesInSphere(ref sphere, m_tmpEntities, MyEntityQueryType.Both);
			bool quit = false;
			foreach (var entity in m_tmpEntities)
			{
				if (Vector3D.DistanceSquared(entity.PositionComp.GetPosition(), position) > radius * radius)
					continue;

				// Loose items count when their item definition is in the set; the loop stops at
				// the first match.
				if (entity is MyFloatingObject)
				{
					MyDefinitionId itemDef = (entity as MyFloatingObject).Item.DefinitionId;
					if (itemDefinitions.Contains(itemDef))
					{
						quit = true;
						break; // quit
					}
				}
				// A grid holding exactly one block counts when the block at grid coordinate zero
				// has a listed definition.
				MyGridDataComponent grid = entity.Components.Get<MyGridDataComponent>();
				if (grid != null && grid.BlockCount == 1)
				{
					MyBlock block = grid.GetAnyBlock(Vector3I.Zero);
					if (block != null && itemDefinitions.Contains(block.Definition.Id))
					{
						quit = true;
						break; // quit
					}
				}
			}
			// m_tmpEntities is shared scratch from the base class and must be empty again before
			// the next query fills it.
			m_tmpEntities.Clear();
			return quit;
		}

		public void StartActionSequence()
		{
			m_startActionSequence = true;
		}

		public void StopActionSequence()
		{
			m_startActionSequence = false;
		}

		/// <summary>
		/// Starts the performing action.
		/// </summary>
		public bool StartPerformingAction()
		{
			// Presses the primary hand item action once, as a new press, and starts the timer that
			// IsPerformingAction reads; the result is always true.
			var handItems = m_user.BotEntity.Components.Get<MyCharacterHandItemsComponent>();
			if (handItems != null)
				handItems.FireAction(MyHandItemActionEnum.PRIMARY, MyInputStateFlags.IsNewPressed);

			m_startActionTime = Stopwatch.GetTimestamp();
			StoppedAction = false;

			return true;
		}

		public void StopPerformingAction()
		{
			// Releases the primary action and marks the action as stopped; the timer is untouched,
			// so IsPerformingAction stays true until TotalActionTime has elapsed.
			var handItems = m_user.BotEntity.Components.Get<MyCharacterHandItemsComponent>();
			if (handItems != null)
				handItems.FireAction(MyHandItemActionEnum.PRIMARY, MyInputStateFlags.IsNewReleased);
			StoppedAction = true;
		}

		/// <summary>
		/// The location set belongs to the caller and persists between calls. An empty set starts a
		/// fresh scan, and a failed search clears it so the next call scans again instead of
		/// reusing old candidates. On success the target is stored as a voxel target on the
		/// "Ground" map.
		/// </summary>
		public bool FindTargetInVoxel(MyStorageData cache, string[] materialNames, Vector3D spawnPosition, Vector3D characterPosition, float radius, HashSet<Vector3I> allFoundLocations, HashSet<MyDefinitionId> items, ref MyBBMemoryTarget outTarget)
		{
			if (allFoundLocations.Count == 0)
				GenerateVoxelLocations(cache, materialNames, spawnPosition, characterPosition, radius, allFoundLocations);

			MyVoxelBase voxelMap = MySession.Static.VoxelMaps.TryGetVoxelMapByNameStart("Ground");
			if (voxelMap == null)
				return false;

			if (FindTargetInVoxelFromCachedData(voxelMap, characterPosition, spawnPosition, radius, allFoundLocations, items ,out Vector3I foundTargetGrid, out Vector3D foundTargetWorld))
			{
				MyBBMemoryTarget.SetTargetVoxel(ref outTarget, foundTargetGrid, voxelMap.EntityId);
				return true;
			}
			else
			{
				allFoundLocations.Clear();
				return false;
			}

		}
		/// <summary>
		/// Same flow as FindTargetInVoxel, but the voxel is drawn at random from every candidate
		/// that passes the filters instead of taking the first one.
		/// </summary>
		public bool FindRandomTargetInVoxel(MyStorageData cache, string[] materialNames, Vector3D spawnPosition, Vector3D characterPosition, float radius, HashSet<Vector3I> allFoundLocations, HashSet<MyDefinitionId> items, ref MyBBMemoryTarget outTarget)
		{

			if (allFoundLocations.Count == 0)
				GenerateVoxelLocations(cache, materialNames, spawnPosition, characterPosition, radius, allFoundLocations);

			MyVoxelBase voxelMap = MySession.Static.VoxelMaps.TryGetVoxelMapByNameStart("Ground");
			if (voxelMap == null)
				return false;

			if (FindRandomTargetInVoxelFromCachedData(voxelMap, characterPosition, spawnPosition, radius, allFoundLocations, items, out Vector3I foundTargetGrid, out Vector3D foundTargetWorld))
			{
				MyBBMemoryTarget.SetTargetVoxel(ref outTarget, foundTargetGrid, voxelMap.EntityId);
				return true;
			}
			else
			{
				allFoundLocations.Clear();
				return false;
			}

		}

		/// <summary>
		/// Reads content and material at level of detail 0 for a cube of voxels centred on the
		/// spawn point. It adds each voxel that is partly filled and whose material subtype is in
		/// materialNames. Content strictly between 0 and 255 picks out surface voxels rather than
		/// solid interior or empty air.
		/// </summary>
		void GenerateVoxelLocations(MyStorageData cache, string[] materialNames, Vector3D spawnPosition, Vector3D characterPosition, float radius, HashSet<Vector3I> allFoundLocations)
		{
			MyVoxelBase voxelMap = MySession.Static.VoxelMaps.TryGetVoxelMapByNameStart("Ground");
			if (voxelMap == null)
				return;
			// Cleared only after the map lookup succeeds, so with no "Ground" map the set keeps
			// its previous contents.
			allFoundLocations.Clear();

			Vector3I voxelPosition = new Vector3I();
			// Rounds the radius to the nearest whole voxel and caps it: radius 10.4 gives 10 and
			// radius 50 gives 30, so the cube spans at most 61 voxels per axis.
			int halfExtent = MathHelper.Clamp((int)(radius + 0.5f), 0, MAX_HALFEXTENT);

			VRage.Voxels.MyVoxelCoordSystems.WorldPositionToVoxelCoord(voxelMap.PositionLeftBottomCorner, ref spawnPosition, out voxelPosition);

			Vector3I minRange = (voxelPosition - halfExtent);
			Vector3I maxRange = (voxelPosition + halfExtent);

			voxelMap.Storage.ReadRange(cache, VRage.Voxels.MyStorageDataTypeFlags.ContentAndMaterial, 0, ref minRange, ref maxRange);

			// With nothing above the iso level in the range there is no surface to find, and the
			// set stays empty.
			if (!cache.ContainsVoxelsAboveIsoLevel())
				return;

			// Iterates only the inner cube, one voxel in from each face of the read range; with
			// half extent 10 around voxel (100, 50, 100) it covers 91..109 on x and 41..59 on y.
			Vector3I minCacheCoord = minRange + 1;
			Vector3I maxCacheCoord = maxRange - 1;

			Vector3I_RangeIterator it = new Vector3I_RangeIterator(ref minCacheCoord, ref maxCacheCoord);
			Vector3I cacheCoord = minCacheCoord;

			while (it.IsValid())
			{
				// The cache is indexed from the low corner of the read range, so the map
				// coordinate is shifted by minRange before lookup.
				var cacheOffsetCoord = cacheCoord - minRange;

				byte cacheMaterial = cache.Material(ref cacheOffsetCoord);

				byte cacheContent = cache.Content(ref cacheOffsetCoord);

				MyVoxelMaterialDefinition voxelMaterialDefinition = MyVoxelMaterialDefinition.Get(cacheMaterial);

				if (cacheContent > 0 && cacheContent < byte.MaxValue)
				{
					// Repeated names are harmless because the set ignores repeated coordinates.
					foreach (var name in materialNames)
					{
						if (voxelMaterialDefinition.Id.SubtypeName == name)
						{
							allFoundLocations.Add(cacheCoord);
						}
					}
				}
				it.GetNext(out cacheCoord);
			}

		}

		/// <summary>
		/// Returns the first coordinate, in set enumeration order, that passes every check. Its
		/// voxel centre lies above the character and strictly inside radius of the spawn point. A
		/// short downward ray finds ground there, that ground is at least about 0.2 m above the
		/// character, and no listed item lies within 0.5 m. foundTarget holds the surface point of
		/// the last ray, which on success belongs to the returned coordinate.
		/// </summary>
		private bool FindTargetInVoxelFromCachedData(MyVoxelBase voxelMap, Vector3D characterPosition, Vector3D spawnPosition, float radius, HashSet<Vector3I> voxelLocations, HashSet<MyDefinitionId> items, out Vector3I foundTargetGrid, out Vector3D foundTarget)
		{
			foundTargetGrid = new Vector3I();
			foundTarget = new Vector3D ();

			if (voxelLocations.Count == 0)
			{
				return false;
			}

			BoundingBoxD worldAABB;
			bool foundTargetInCache = false;

			int halfExtent = MathHelper.Clamp((int)(radius + 0.5f), 0, MAX_HALFEXTENT);

			foreach (Vector3I coord in voxelLocations)
			{
				Vector3I cacheCoord = coord;
				VRage.Voxels.MyVoxelCoordSystems.VoxelCoordToWorldAABB(voxelMap.PositionLeftBottomCorner, ref cacheCoord, out worldAABB);
				// The cheap checks run first, so the raycast and the entity query only run for
				// plausible voxels.
				if (worldAABB.Center.Y <= characterPosition.Y)
				{
					continue;
				}
				if (Vector3D.DistanceSquared(worldAABB.Center, spawnPosition) >= radius * radius)
				{
					continue;
				}
				if (!FindExactVoxelPosition(voxelMap, worldAABB.Center, out foundTarget))
				{
					continue;
				}
				// The ray hit can land below the voxel centre, so the height test is repeated on
				// the exact surface point.
				if (foundTarget.Y < characterPosition.Y + 0.20000000298023224 || IsNextToValuableEntity(foundTarget, 0.5f, items))
				{
					continue;
				}
				// This stores the voxel coordinate taken from the set.
				foundTargetGrid = coord;
				foundTargetInCache = true;
				break;
			}
			return foundTargetInCache;
		}

		/// <summary>
		/// Applies the same filters as FindTargetInVoxelFromCachedData and collects every passing
		/// coordinate into the shared helper list. It then picks one at random and raycasts it once
		/// more, so foundTarget matches the chosen voxel.
		/// </summary>
		private bool FindRandomTargetInVoxelFromCachedData(MyVoxelBase voxelMap, Vector3D characterPosition, Vector3D spawnPosition, float radius, HashSet<Vector3I> voxelLocations, HashSet<MyDefinitionId> items, out Vector3I foundTargetGrid, out Vector3D foundTarget)

		{
			foundTargetGrid = new Vector3I();
			foundTarget = new Vector3D();

		    if (voxelLocations.Count == 0)
			{
				return false;
			}

			BoundingBoxD worldAABB;

			int halfExtent = MathHelper.Clamp((int)(radius + 0.5f), 0, MAX_HALFEXTENT);

			foreach (Vector3I coord in voxelLocations)
			{
				Vector3I cacheCoord = coord;
				VRage.Voxels.MyVoxelCoordSystems.VoxelCoordToWorldAABB(voxelMap.PositionLeftBottomCorner, ref cacheCoord, out worldAABB);
				if (worldAABB.Center.Y <= characterPosition.Y)
				{
					continue;
				}
				if (Vector3D.DistanceSquared(worldAABB.Center, spawnPosition) >= radius * radius)
				{
					continue;
				}
				if (!FindExactVoxelPosition(voxelMap, worldAABB.Center, out foundTarget))
				{
					continue;
				}
				if (foundTarget.Y < characterPosition.Y + 0.20000000298023224 || IsNextToValuableEntity(foundTarget, 0.5f, items))
				{
					continue;
				}
				m_vec3IHelper.Add(coord);

			}
			if (m_vec3IHelper.Count == 0)
				return false;

			// Scales a random float by count − 1 and rounds it to an index; with four candidates,
			// a roll of 0.9 gives round(2.7) = 3.
			int random = (int)Math.Round(MyRandom.Instance.NextFloat() * (m_vec3IHelper.Count - 1));

			Vector3I finalPos = m_vec3IHelper[random];
			VRage.Voxels.MyVoxelCoordSystems.VoxelCoordToWorldAABB(voxelMap.PositionLeftBottomCorner, ref finalPos, out worldAABB);
			if (!FindExactVoxelPosition(voxelMap, worldAABB.Center, out foundTarget))
			{
				m_vec3IHelper.Clear();
				return false;
			}
			foundTargetGrid = m_vec3IHelper[random];
			m_vec3IHelper.Clear();
			return true;
		}



		/// <summary>
		/// Casts a ray from the given point straight down for one metre (0.5 × 2) and returns the
		/// first hit that belongs to a voxel map. On a miss the out value is the start point itself
		/// and the result is false.
		/// </summary>
		public bool FindExactVoxelPosition(MyVoxelBase voxelMap, Vector3D voxelWorldPosition, out Vector3D exactVoxelPosition)
		{
			Vector3D lineDirection = new Vector3D(0.0, 0.5, 0.0);
			MyPhysicsSandbox.CastRay(voxelWorldPosition, voxelWorldPosition - lineDirection * 2.0, m_hits);
			foreach (MyPhysicsSandbox.HitInfo hit in m_hits)
			{
				if (hit.HkHitInfo.GetHitEntity() is MyVoxelMap)
				{
					exactVoxelPosition = hit.Position;
					m_debugVec1 = exactVoxelPosition;
					m_debugVec2 = voxelWorldPosition;
					m_hits.Clear();
					return true;
				}
			}

			exactVoxelPosition = voxelWorldPosition;
			m_debugVec1 = m_debugVec2 = null;
			m_hits.Clear();

			return false;
		}


		/// <summary>
		/// Scans everything in the sphere except ignored entities, entities the base class has
		/// marked unreachable, voxel maps and anything tagged as a character. Grids compete through
		/// the world position of each of their blocks, and plain entities through their own
		/// position. Entities carrying a block component are not candidates on their own. The
		/// nearest, by squared distance, becomes either a block target with the given weapon
		/// hardness or an entity target typed by GetTargetTypeByEntity.
		/// </summary>
		public bool TargetClosestInRadius(Vector3D position, int radius, HashSet<MyEntity> ignoreEntities, int weaponHardness, ref MyBBMemoryTarget newTarget)
		{
			BoundingSphereD bs = new BoundingSphereD(position, radius);
			var entities = MyEntities.GetEntitiesInSphere(ref bs);

			double closestDist = double.MaxValue;
			MyEntity closestEntity = null;
			MyBlock closestBlock = null;
			MyGridDataComponent closestGrid = null;

			foreach (MyEntity entity in entities)
			{
				if (ignoreEntities.Contains(entity))
					continue;
				if (m_unreachableEntities.ContainsKey(entity))
					continue;

				// An entity without a definition is treated as a non-character.
				bool isCharacter = entity.Definition?.Tags.Contains(MyCharacterExtensions.CharacterTag) ?? false;
				if (entity is MyVoxelMap || isCharacter)
					continue;

				MyGridDataComponent grid = entity.Components.Get<MyGridDataComponent>();
				// its a grid
				if (grid != null)
				{
					foreach (MyBlock block in grid.Blocks)
					{
						Vector3D detailedBlockPosition = grid.GetBlockWorldMatrix(block, false).Translation;
						double dist = Vector3D.DistanceSquared(position, detailedBlockPosition);
						if (dist < closestDist)
						{
							closestDist = dist;
							closestEntity = entity;
							closestBlock = block;
							closestGrid = grid;
						}
					}
				}
				// its just a entity
				else if (!entity.Components.Contains<MyBlockComponent>())
				{
					double dist = Vector3D.DistanceSquared(position, entity.PositionComp.GetPosition());
					if (dist < closestDist)
					{
						closestDist = dist;
						closestEntity = entity;
						closestBlock = null;
					}
				}
			}
			// The returned list is cleared once the scan is done.
			entities.Clear();

			if (closestEntity == null)
				return false;

			if (closestBlock != null)
				MyBBMemoryTarget.SetTargetBlock(ref newTarget, closestBlock.Position, closestGrid.Entity.EntityId, closestBlock.Id, weaponHardness);
			else
				MyBBMemoryTarget.SetTargetEntity(ref newTarget, GetTargetTypeByEntity(closestEntity), closestEntity.EntityId);

			return true;
		}

		/// <summary>
		/// Casts a vertical segment through the point that lies amount along direction, from
		/// raycastHeight above it to the same distance below. With the default of 2 it tests from 2
		/// m above to 2 m below. Only the "Ground" map is tested, and the intersection it reports
		/// becomes the result.
		/// </summary>
		public bool GetDirectedPositionOnGround(Vector3D initPosition, Vector3D direction, float amount, out Vector3D outPosition, float raycastHeight = 2f)
		{
			outPosition = new Vector3D();
			MyVoxelBase voxelMap = MySession.Static.VoxelMaps.TryGetVoxelMapByNameStart("Ground");
			if (voxelMap == null)
				return false;
			var position = initPosition + direction * amount + new Vector3D(0.0, raycastHeight, 0.0);
			LineD raycastLine = new LineD(position, position - new Vector3D(0.0, raycastHeight * 2f, 0.0));
			Vector3D? hit = default(Vector3D?);
			voxelMap.GetIntersectionWithLine(ref raycastLine, ref hit, true);
			if (!hit.HasValue)
				return false;
			outPosition = hit.Value;
			return true;
		}

		/// <summary>
		/// Picks a ground point about 30 m from initPosition, along a horizontal direction turned
		/// from the given one toward a random horizontal direction. It keeps the point away from
		/// the map edges and finds the terrain height with a downward ray from 2048 m above, in
		/// map-local space.
		/// </summary>
		public override bool GetRandomDirectedPosition(Vector3D initPosition, Vector3D direction, out Vector3D outPosition)
		{
			outPosition = new Vector3D();
			MyVoxelBase voxelMap = MySession.Static.VoxelMaps.TryGetVoxelMapByNameStart("Ground");
			if (voxelMap == null)
				return false;
			MyVoxelGeometry geometry = voxelMap.Storage.GetGeometry();
			if (geometry == null)
				return false;
			float cellSizeX = voxelMap.SizeInMetres.X / (float)geometry.CellsCount.X;
			float cellSizeZ = voxelMap.SizeInMetres.Z / (float)geometry.CellsCount.Z;
			// The edge margin in cells is the smaller of a quarter of the map size and 200 m,
			// divided by the cell size; a 1024 m map with 64 cells has 16 m cells and a margin of
			// 200 / 16 = 12 cells after truncation.
			int marginX = (int)(Math.Min(voxelMap.SizeInMetres.X / 4f, 200) / cellSizeX);
			int marginZ = (int)(Math.Min(voxelMap.SizeInMetres.Z / 4f, 200) / cellSizeZ);
			MyUtils.GetRandomInt(marginX, geometry.CellsCount.X - marginX);
			MyUtils.GetRandomInt(marginZ, geometry.CellsCount.Z - marginZ);
			Vector3D flatDirection = Vector3D.Reject(direction, Vector3D.Up);
			flatDirection.Normalize();
			Vector3D normalizedDir = Vector3D.Reject((Vector3D)MyUtils.GetRandomVector3Normalized(), Vector3D.Up);
			normalizedDir.Normalize();
			double dot = Vector3D.Dot(flatDirection, normalizedDir);
			double crossY = Vector3D.Cross(flatDirection, normalizedDir).Y;
			double cosAngle = Math.Cos((Math.PI / 6.0));
			// dot lies in [−1, 1], so |(dot − 1) × 0.5 × cos 30°| lies in [0, 0.866] and the turn
			// angle in [0°, 60°]: a random direction equal to the given one gives no turn, and an
			// opposite one gives 60°.
			double angle = Math.Asin(Math.Abs((dot - 1.0) * 0.5 * cosAngle));
			// The sign of the cross product's Y component picks the turn direction, so the
			// rotation leans toward the side of the random direction.
			if (crossY < 0.0)
			{
				angle = 0.0 - angle;
			}
			MatrixD matrix = MatrixD.CreateRotationY(angle);
			flatDirection = Vector3D.TransformNormal(flatDirection, matrix);
			Vector3D targetPosition = initPosition + flatDirection * 30.0;
			Vector3 localPosition = Vector3.Zero;
			Vector3I coord = Vector3I.Zero;
			VRage.Voxels.MyVoxelCoordSystems.WorldPositionToGeometryCellCoord(voxelMap.PositionLeftBottomCorner, ref targetPosition, out coord);
			// Y is clamped to zero because only the horizontal cell matters here; the height comes
			// from the raycast below.
			coord = Vector3I.Clamp(coord, new Vector3I(marginX, 0, marginZ), new Vector3I(geometry.CellsCount.X - marginX, 0, geometry.CellsCount.Z - marginZ));
			localPosition.X = ((float)coord.X + 0.1f) * cellSizeX;
			localPosition.Z = ((float)coord.Z + 0.1f) * cellSizeZ;
			Line raycastLine = new Line(localPosition + new Vector3(0.0, 2048.0, 0.0), localPosition);
			if (geometry.Intersect(ref raycastLine, out MyIntersectionResultLineTriangle result))
			{
				// The ray starts 2048 m above the local position and runs down to it, so the hit
				// height is 2048 minus the hit distance.
				localPosition.Y = (float)(2048.0 - result.Distance + 0.0);
			}
			else
			{
				return false;
			}
			VRage.Voxels.MyVoxelCoordSystems.LocalPositionToWorldPosition(voxelMap.PositionLeftBottomCorner, ref localPosition, out outPosition);
			return true;
		}

		/// <summary>
		/// Sorts in ascending order of squared distance from each entity's bounding box centre to
		/// m_sortReachablePosition; equal distances compare as equal.
		/// </summary>
		private int SortReachable(MyEntity entity1, MyEntity entity2)
		{
			var a = (entity1.PositionComp.WorldAABB.Center - m_sortReachablePosition).LengthSquared();
			var b = (entity2.PositionComp.WorldAABB.Center - m_sortReachablePosition).LengthSquared();

			if (a < b)
				return -1;
			else if (a > b)
				return 1;
			else
				return 0;
		}

		/// <summary>
		/// Asks the bot's navigation whether the entity's origin can be reached within the given
		/// threshold.
		/// </summary>
		public bool IsReachable(MyEntity entity, float threshold)
		{
			return m_bot.Navigation.CheckReachability(entity.WorldMatrix.Translation, threshold, entity);
		}

		/// <summary>
		/// Fails only for a null block; parentGrid supplies the grid id stored with the block
		/// position and id.
		/// </summary>
		public bool CreateBlockTarget(ref MyBBMemoryTarget target, MyBlock block, MyEntity parentGrid, int weaponHardness = int.MaxValue)
		{
			if (block == null)
				return false;

			MyBBMemoryTarget.SetTargetBlock(ref target, block.Position, parentGrid.EntityId, block.Id, weaponHardness);
			return true;
		}

		/// <summary>
		/// Searches a fixed 6 m sphere first, sorted nearest first, so an entity with a block
		/// component close by is found before distant ones. If that finds nothing it searches again
		/// with a radius of at least MAX_HALFEXTENT. The radius argument also bounds the block
		/// query inside the chosen grid.
		/// </summary>
		public bool TryFindClosestReachableBlock(Vector3D position, float radius, out MyBlock block, out MyEntity parentGrid)
		{
			BoundingSphereD sphere = new BoundingSphereD(position, 6);
			MyGamePruningStructure.GetAllEntitiesInSphere(ref sphere, m_tmpSortedEntities, MyEntityQueryType.Both);

			m_sortReachablePosition = position;
			ProfilerShort.Begin("Sorting");
			m_tmpSortedEntities.Sort(SortReachable);
			ProfilerShort.End();

			d_reachablePoints.Clear();
			try
			{
				if (TryFindClosestReachableBlock(m_tmpSortedEntities, position, radius, out block, out parentGrid))
					return true;
			}
			finally
			{
				m_tmpSortedEntities.Clear();
			}

			try
			{
				sphere.Radius = Math.Max(radius, MAX_HALFEXTENT);
				MyGamePruningStructure.GetAllEntitiesInSphere(ref sphere, m_tmpSortedEntities, MyEntityQueryType.Both);
				return TryFindClosestReachableBlock(m_tmpSortedEntities, position, radius, out block, out parentGrid);
			}
			finally
			{
				m_tmpSortedEntities.Clear();
			}
		}

		/// <summary>
		/// Stops at the first entity in list order that carries a block component and returns that
		/// block and its grid. The result then depends only on IsEntityReachable, so an unreachable
		/// one ends the search with false while still filling the outs. With no such entity, it
		/// takes the grid whose origin is nearest and chooses, among its blocks within radius of
		/// position, the one whose world position is nearest.
		/// </summary>
		private bool TryFindClosestReachableBlock(List<MyEntity> entities, Vector3D position, double radius, out MyBlock outBlock, out MyEntity parentGrid)
		{
			outBlock = null;
			parentGrid = null;

			MyGridDataComponent closestGrid = null;

			double closestDist = double.MaxValue;

			foreach (var entity in entities)
			{
				MyBlockComponent blockComp = entity.Components.Get<MyBlockComponent>();
				if (blockComp != null)
				{
					outBlock = blockComp.Block;
					parentGrid = blockComp.GridData.Entity;

					return IsEntityReachable(entity);
				}

				MyGridDataComponent gridData = entity.Components.Get<MyGridDataComponent>();
				if (gridData != null)
				{
					var dist = (entity.GetPosition() - position).LengthSquared();
					if (dist < closestDist)
					{
						closestGrid = gridData;
						closestDist = dist;
					}
				}
			}

			if (closestGrid == null)
				return false;

			List<MyBlock> blocks = new List<MyBlock>();
			var grid = closestGrid.Entity;
			// The sphere is built in the grid's local frame, so the search point is first
			// transformed by the grid's inverse world matrix.
			var localPos = Vector3D.Transform(position, grid.PositionComp.WorldMatrixInvScaled);

			closestGrid.GetBlocksInSphere(new BoundingSphereD(localPos, radius), blocks);

			closestDist = double.MaxValue;
			foreach (var block in blocks)
			{
				var worldMatrix = closestGrid.GetBlockWorldMatrix(block, false);
				double dist = (worldMatrix.Translation - position).LengthSquared();
				if (dist < closestDist)
				{
					outBlock = block;
					parentGrid = closestGrid.Entity;
					closestDist = dist;
				}
			}

			return outBlock != null;
		}

		/// <summary>
		/// Wraps the block search and turns a hit into a block target with weapon hardness
		/// int.MaxValue, which passes the hardness rule in IsMemoryTargetValid for any block whose
		/// material hardness is below that.
		/// </summary>
		public bool TryFindClosestReachableBlock(Vector3D position, float radius, ref MyBBMemoryTarget target)
		{
			MyBlock block = null;
			MyEntity parentGrid = null;

			if (TryFindClosestReachableBlock(position, radius, out block, out parentGrid))
			{
				CreateBlockTarget(ref target, block, parentGrid, int.MaxValue);
				return true;
			}

			return false;
		}

		private bool AttackTargetInternal(MyEntity toAttack)
		{
			if (toAttack == null)
				return false;

			return true;
		}


		/// <summary>
		/// Draws debug markers for the voxel target and for the last raycast ground point with two
		/// spheres. When there is no ground point it draws the target position with its label
		/// instead. It also draws the last ray start as a vertical line and the entities in
		/// d_reachablePoints.
		/// </summary>
		public override void DebugDraw()
		{

			if (TargetType == MyAiTargetEnum.VOXEL)
			{
				BoundingBoxD worldAABB;
				VRage.Voxels.MyVoxelCoordSystems.VoxelCoordToWorldAABB(Vector3D.One * 0.5, ref m_targetInVoxelCoord, out worldAABB);
				MyRenderProxy.DebugDrawPoint(worldAABB.Center, Color.Green, false, false);
			}
			if (m_debugVec1.HasValue)
			{
				MyRenderProxy.DebugDrawPoint(m_debugVec1.Value, Color.DeepPink, false, false);
				MyRenderProxy.DebugDrawSphere(m_debugVec1.Value, 0.4f, Color.SkyBlue, 0.4f, false, false, true);
				MyRenderProxy.DebugDrawSphere(m_debugVec1.Value, 0.8f, Color.SlateBlue, 0.4f, false, false, true);
			}

			else if (TargetType != MyAiTargetEnum.NONE && m_targetPosition != Vector3D.Zero)
			{
				MyRenderProxy.DebugDrawPoint(m_targetPosition, Color.DeepSkyBlue, false, false);
				LineD line = new LineD(m_targetPosition + new Vector3D(0, 0.5, 0), m_targetPosition - new Vector3D(0, 0.5, 0));
				MyRenderProxy.DebugDrawLine3D(line.From, line.To, Color.Violet, Color.Violet, false, false);
				MyRenderProxy.DebugDrawSphere(m_targetPosition, 0.5f, Color.Violet, 0.4f, false, false, true);

				MyRenderProxy.DebugDrawText3D(m_targetPosition, "m_targetPosition", Color.Violet, 1, false, VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
			}


			if (m_debugVec2.HasValue)
			{
				MyRenderProxy.DebugDrawPoint(m_debugVec2.Value, Color.DeepSkyBlue, false, false);

				LineD line = new LineD(m_debugVec2.Value + new Vector3D(0, 1, 0), m_debugVec2.Value - new Vector3D(0, 1, 0));
				MyRenderProxy.DebugDrawLine3D(line.From, line.To, Color.Violet, Color.Violet, true, false);
			}
			foreach (MyEntity entity in d_reachablePoints)
				MyRenderProxy.DebugDrawPoint(entity.PositionComp.WorldAABB.Center, Color.DarkTurquoise, false, false);

		}

		/// <summary>
		/// Draws nothing without a target, or when the resolved target position is exactly zero.
		/// </summary>
		public override void DrawLineToTarget(Vector3D from)
		{
			if (!HasTarget())
				return;
			Vector3D to;
			float outRadius;
			GetTargetPosition(from, out to, out outRadius);

			if (to != Vector3D.Zero)
			{
				MyRenderProxy.DebugDrawLine3D(from, to, Color.Violet, Color.Violet, false, false);
			}
		}


	}
}
