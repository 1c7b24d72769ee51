#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Medieval.GameSystems;
using ObjectBuilders.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions.Grid;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Collections;
using Medieval.Entities.Components.Planet;
using VRage.Components;
using VRage.Components.Session;
using VRage.Entity.Block;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

#endregion
namespace Medieval.Entities.Components.Planet
{
	/// <summary>
	/// Keeps a list of all large grids inside each area for each planet
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_PlanetAreaContentsComponent))]
	[MyDependency(typeof(MyPlanetAreasComponent))]
	[MyDependency(typeof(MyGridDataComponent))]
	[MyDependency(typeof(MyMultiplayerComponent))]
	[ReplicatedComponent]
	public class MyPlanetAreaContentsComponent : MyEntityComponent, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// Reference to area id to area entity object, if entities have been observed there
		/// Server only.
		/// </summary>
		private readonly Dictionary<ulong, long> m_playerAreas = new Dictionary<ulong, long>();
		private readonly Dictionary<long, AreaContents> m_areas = new Dictionary<long, AreaContents>();
		private HashSet<long> m_lastVisited = new HashSet<long>();
		private HashSet<long> m_visitedThisFrame = new HashSet<long>();

		/// <summary>
		/// Grids to invoke test for completeness state.
		/// </summary>
		private MyQueue<MyGridDataComponent> m_gridEntities = new MyQueue<MyGridDataComponent>();

		private List<long> m_entitiesToAdd = new List<long>( 16 );

		public MyPlanetAreasComponent AreasComponent { get; private set; }

		private static readonly MyDefinitionId InterestingContainerId = new MyDefinitionId( typeof( MyObjectBuilder_EntityBase ), "LargeGrid" );

		/// <summary>
		/// Multiplier of ApproximateSectorSize giving the half width of the box around a player in
		/// which areas count as visited.
		/// </summary>
		public static double VisitRange = 1.5; // Determined to be just enough to catch corners within sphere to cube areas

		private bool IsGridInteresting( MyGridDataComponent gridData )
		{
			// An area counts only static entities of the LargeGrid container definition.
			return gridData.Entity.Physics != null && gridData.Entity.Physics.IsStatic && gridData.Entity.Definition.Id == InterestingContainerId;
		}

		public override string DebugName => "Planet Area Contents Component";

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			AreasComponent = Entity.Components.Get<MyPlanetAreasComponent>();

			// Client garbage collects, host does areas setting up
			if ( !Sync.IsServer )
				return;

			// Gather already existing grids
			List<MyEntity> entities = new List<MyEntity>();
			// Only static topmost entities are scanned, since only static grids are interesting.
			MyGamePruningStructure.GetTopmostEntities( entities, MyEntityQueryType.Static );

			foreach ( MyEntity e in entities )
			{
				var gridData = e.Get<MyGridDataComponent>();

				if ( gridData == null )
					continue;

				if ( IsGridInteresting( gridData ) )
					WatchGrid( gridData );

				m_gridEntities.Enqueue( gridData );
			}

			MyEntities.OnEntityAdd += CheckEntityForAdd;
			MyEntities.OnEntityRemove += CheckEntityForRemove;
			MyGridDataComponent.BlockBuilt += MyCubeGridsOnBlockBuilt;
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();
			m_areas.Clear();

			if ( !Sync.IsServer )
				return;

			MyEntities.OnEntityAdd -= CheckEntityForAdd;
			MyEntities.OnEntityRemove -= CheckEntityForRemove;
			MyGridDataComponent.BlockBuilt -= MyCubeGridsOnBlockBuilt;
		}

		/// <summary>
		/// Serialization of planet areas, but only visit times are saved, contents are not.
		/// This is because area contents would take too much space.
		/// </summary>
		public override MyObjectBuilder_EntityComponent Serialize( bool copy = false )
		{
			var base_ob = base.Serialize( copy );
			var ob = (MyObjectBuilder_PlanetAreaContentsComponent)base_ob;

			// With no areas, the base builder is returned and Areas stays null. Deserialize treats
			// that as nothing to load.
			if ( m_areas.Count == 0 )
				return base_ob;

			ob.Areas = new List<MyObjectBuilder_PlanetAreaContentsComponent.AreaInfo>();
			foreach ( var entry in m_areas )
			{
				// Only the visit time in ticks is kept. Grid sets are rebuilt from the scene after
				// loading.
				var info = new MyObjectBuilder_PlanetAreaContentsComponent.AreaInfo(){ AreaId = entry.Key, LastVisit = entry.Value.LastVisit.Ticks };
				ob.Areas.Add( info );
			}

			return ob;
		}

		public override void Deserialize( MyObjectBuilder_EntityComponent builder )
		{
			base.Deserialize( builder );
			var ob = (MyObjectBuilder_PlanetAreaContentsComponent)builder;

			if ( ob.Areas == null )
				return;

			foreach ( var area in ob.Areas )
				m_areas[area.AreaId] = new AreaContents( area.AreaId ) { LastVisit = new TimeSpan( area.LastVisit ) };
		}

		public override bool IsSerialized => true;

		private void CheckEntityForAdd( MyEntity entity )
		{
			var gridData = entity.Get<MyGridDataComponent>();

			if ( gridData == null )
				return;

			if ( IsGridInteresting( gridData ) )
				WatchGrid( gridData );

			// Every grid entity is queued for unvisited checks, whether or not it is interesting.
			m_gridEntities.Enqueue( gridData );
		}

		private void CheckEntityForRemove( MyEntity entity )
		{
			var gridData = entity.Components.Get<MyGridDataComponent>();

			if ( gridData == null )
				return;

			if ( IsGridInteresting( gridData ) )
				DismissGrid( gridData );

			m_gridEntities.Remove( gridData );
			m_physicsWatchedGrids.Remove( gridData );
		}

		[Event, Reliable, Broadcast]
		private void AddOnClient( long entityId )
		{
			// The broadcast can arrive before the entity exists on this client. The id is buffered
			// and retried from Update.
			if ( !MyEntities.TryGetEntityById( entityId, out MyEntity entity ) )
			{
				// Middleware hasn't set this entity yet, push to buffer to deal later
				m_entitiesToAdd.Add( entityId );
				return;
			}

			// Retrieve/create area contents
			var areaId = AreasComponent.GetArea( entity.GetPosition() - Entity.GetPosition() );
			if ( !m_areas.TryGetValue( areaId, out var contents ) )
				m_areas[areaId] = contents = new AreaContents( areaId );

			// We can only have large grids in this setup
			var grid = entity.Get<MyGridDataComponent>();
			if ( grid == null )
				return;

			contents.LargeGridsInternal.Add( grid );

			if ( GridAddedToVisitedArea != null )
				GridAddedToVisitedArea.Invoke( contents, grid );
		}

		[Event, Reliable, Broadcast]
		private void RemoveOnClient( long entityId )
		{
			// A missing entity also cancels any pending retry for it.
			if ( !Scene.TryGetEntity( entityId, out var ent ) )
			{
				// Entity has been/going to be removed from middleware, remove entirely
				m_entitiesToAdd.Remove( entityId );
				return;
			}

			// Calculate entity's planet local position and retrieve area contents.
			var areaId = AreasComponent.GetArea( ent.GetPosition() - Entity.GetPosition() );
			if ( !m_areas.TryGetValue( areaId, out var contents ) )
				return;

			var grid = ent.Get<MyGridDataComponent>();

			if ( grid != null )
			{
				// Listeners are told before removal, so they still see the grid inside the
				// contents.
				GridRemovedFromVisitedArea?.Invoke( contents, grid );
				contents.LargeGridsInternal.Remove( grid );
			}
		}

		private readonly HashSet<MyGridDataComponent> m_changedGrids = new HashSet<MyGridDataComponent>();
		private readonly HashSet<MyGridDataComponent> m_physicsWatchedGrids = new HashSet<MyGridDataComponent>();
		private Dictionary<long, int> m_attempts = new Dictionary<long, int>();

		private void WatchGrid( MyGridDataComponent gridData )
		{
			if ( gridData.Entity == null || gridData.Entity.MarkedForClose || gridData.Entity.Closed )
				return;

			if ( gridData.Entity.Physics != null && m_physicsWatchedGrids.Add( gridData ) )
			{
				// Any physics change, including becoming dynamic, removes the grid from its areas.
				// Grids that become static again return only through BlockBuilt or re-adding.
				gridData.Entity.Physics.OnPhysicsChanged += x =>
				{
					DismissGrid( x.Entity.Components.Get<MyGridDataComponent>() );
				};
			}

			foreach ( long areaId in AreasComponent.GetIntersectingAreas( gridData.Entity ) )
			{
				if ( !m_areas.TryGetValue( areaId, out var contents ) )
					m_areas[areaId] = contents = new AreaContents( areaId );

				contents.LargeGridsInternal.Add( gridData );

				if ( Sync.IsServer )
					MyMultiplayer.RaiseEvent( this, e => e.AddOnClient, gridData.Entity.EntityId );

				// Listeners hear of new grids only in areas currently counted as visited.
				if ( GridAddedToVisitedArea != null && m_lastVisited.Contains( areaId ) )
					GridAddedToVisitedArea.Invoke( contents, gridData );
			}
		}

		private void DismissGrid( MyGridDataComponent gridData )
		{
			foreach ( long areaId in AreasComponent.GetIntersectingAreas( gridData.Entity ) )
			{
				
				if ( m_areas.TryGetValue( areaId, out var contents ) )
				{
					if ( GridRemovedFromVisitedArea != null && m_lastVisited.Contains( areaId ) )
						GridRemovedFromVisitedArea.Invoke( contents, gridData );
					contents.LargeGridsInternal.Remove( gridData );

					if ( Sync.IsServer )
						MyMultiplayer.RaiseEvent( this, e => e.RemoveOnClient, gridData.Entity.EntityId );

					// The area is dropped only when no grid entity at all lies in it.
					if ( !AreaContainsGrids( areaId ) )
						m_areas.Remove( areaId );
				}
			}
		}

		private bool AreaContainsGrids( long areaId )
		{
			foreach ( var ent in MyEntities.GetEntities() )
			{
				if ( ent.Get<MyGridDataComponent>() == null )
					continue;

				if ( AreasComponent.GetArea( ent.WorldMatrix.Translation - Entity.GetPosition() ) == areaId )
					return true;
			}

			return false;
		}

		private void MyCubeGridsOnBlockBuilt( MyGridDataComponent myLegacyCubeGrid, MyBlock mySlimBlock )
		{
			if ( mySlimBlock == null )
				return;
			if ( !IsGridInteresting( myLegacyCubeGrid ) )
				return;

			// Grids are collected here and re-watched on the next update rather than once per
			// built block. Since the set is a HashSet, a grid is added to areas it already holds
			// only once.
			m_changedGrids.Add( myLegacyCubeGrid );
		}

		/// <summary>
		/// Server
		///     Updates people's position to use for area contents.
		///     After tidying up, fires an event in the grid area itself to signal that people can see this grid.
		/// </summary>
		[Update( 200 )]
		public void Update( long deltaMillis )
		{
			if ( Sync.IsServer )
			{
				// Run garbage clean up
				if ( m_nextClearTime <= MySession.Static.ElapsedGameTime.Ticks )
				{
					m_nextClearTime = MySession.Static.ElapsedGameTime.Ticks + CLEAR_INTERVAL;
					ClearUninterestingAreas();
				}

				// Update changed grids
				foreach ( var grid in m_changedGrids )
				{
					WatchGrid( grid );
				}
				m_changedGrids.Clear();

				
				// Update visits to areas for all players
				foreach ( var player in MyPlayers.Static.GetAllPlayers() )
				{
					var identityEnt = player.Value.Identity.ControlledEntity;
					if ( identityEnt != null )
						UpdatePlayer( player.Key.SteamId, identityEnt );
				}

				if ( AreaVisitLeave != null )
				{
					foreach ( var areaId in m_lastVisited )
					{
						if ( !m_areas.TryGetValue( areaId, out var area ) )
							continue;
						AreaVisitLeave.Invoke( area );
					}
				}

				// After the leave events, the sets are swapped, so this update's visits become the
				// baseline for the next update, and the cleared set is reused for collecting.
				m_lastVisited.Clear();
                MyUtils.Swap( ref m_lastVisited, ref m_visitedThisFrame );
			}
			else
			{
				// The loop works on a copy because AddOnClient may re-add the same id to
				// m_entitiesToAdd during iteration.
				foreach ( var entityId in m_entitiesToAdd.ToArray() )
				{
					m_entitiesToAdd.Remove( entityId );

					if ( m_attempts == null )
						m_attempts = new Dictionary<long, int>();

					if ( m_attempts.TryGetValue( entityId, out var attempts ) )
					{
						// A buffered id is retried up to five times and then dropped, so the
						// buffer cannot grow forever with entities that never appear.
						if ( attempts >= 5 )
						{
							m_attempts.Remove( entityId );
							continue;
						}

						m_attempts[entityId] = attempts + 1;
					}
					else
						m_attempts[entityId] = 1;

					AddOnClient( entityId );
				}
			}
		}

		private void UpdatePlayer( ulong identity, MyEntity entity )
		{
			ProfilerShort.Begin( "AreaContents::Update Player" );
			var collectivePosition = entity.PositionComp.GetPosition() - Entity.PositionComp.GetPosition();

			var dist = collectivePosition.Length();
			var planet = (MyPlanet)Entity;
			// Players outside the planet's radius band are ignored. Their recorded area and visit
			// times are left unchanged.
			if ( dist > planet.MaximumRadius || dist < planet.MinimumRadius )
			{
				ProfilerShort.End();
				return;
			}
			
			var area = AreasComponent.GetArea( collectivePosition );

			// -1 marks a player with no recorded area, so the first update always counts as
			// entering.
			if ( !m_playerAreas.TryGetValue( identity, out long lastArea ) )
				lastArea = -1L;

			m_playerAreas[identity] = area;

			if ( area != lastArea )
			{
				// The guard uses greater than zero, so a previous area id of zero, like the -1
				// sentinel, gets no leave event.
				if ( PlayerLeave != null && lastArea > 0L )
					PlayerLeave.Invoke( lastArea, entity );
				if ( PlayerEnter != null )
					PlayerEnter.Invoke( area, entity );
			}

			// Update areas visit time for nearby player areas
			MyEnvironmentCubemapHelper.IterateSurfaceCells(
				new BoundingBoxD( collectivePosition - (VisitRange * AreasComponent.ApproximateSectorSize), collectivePosition + (VisitRange * AreasComponent.ApproximateSectorSize) ),
				AreasComponent.AreaCount,
				(int x, int y, int face) =>
				{
					long id = MyPlanetAreasComponent.PackAreaId( x, y, face );
					if ( this.m_areas.TryGetValue( id, out AreaContents contents ) )
					{
						// Enter fires only for areas in neither set. Areas already visited last
						// update were removed from m_lastVisited just below, and
						// m_visitedThisFrame catches a second player hitting the same cell in this
						// update.
						if ( !m_lastVisited.Contains( id ) && !m_visitedThisFrame.Contains( id ) && AreaVisitEnter != null )
							AreaVisitEnter.Invoke( contents );

						contents.LastVisit = MySession.Static.ElapsedGameTime;
					}

					// Removing the id here means that, after all players are processed,
					// m_lastVisited holds only areas nobody is near anymore. Those are the ones
					// that get AreaVisitLeave below.
					m_lastVisited.Remove( id );
					m_visitedThisFrame.Add( id );
				} );

			ProfilerShort.End();
		}

		/// <summary>
		/// Signals that an area which previously had content, or has content now.
		/// </summary>
		public event Action<AreaContents> AreaVisitEnter;

		public event Action<AreaContents> AreaVisitLeave;
		public event Action<AreaContents, MyGridDataComponent> GridAddedToVisitedArea;
		public event Action<AreaContents, MyGridDataComponent> GridRemovedFromVisitedArea;

		public event Action<long, MyEntity> PlayerEnter;
		public event Action<long, MyEntity> PlayerLeave;

		/// <summary>
		/// Removes areas without content from memory
		/// </summary>
		private void ClearUninterestingAreas()
		{
			ProfilerShort.Begin( "ClearUninterestingAreas" );
			List<long> toRemove = new List<long>();

			// Find all areas without content
			foreach ( var entry in m_areas )
			{
				if ( entry.Value.LargeGrids.Count > 0 )
					continue;

				toRemove.Add( entry.Key );
			}

			var scene = Scene.Entities;
			foreach ( var ent in scene )
			{
				var gridData = ent.Get<MyGridDataComponent>();

				if ( gridData == null )
					continue;

				// Large-family grids are skipped. Any other grid standing in a candidate area
				// keeps that area alive.
				if ( MyDefinitionManager.Get<MyGridFamilyDefinition>( gridData.GridFamilyId )?.SizeTag == MyGridFamilyDefinition.LargeGridTag )
					continue;

				long area = AreasComponent.GetArea( ent.WorldMatrix.Translation - Entity.GetPosition() );

				if ( toRemove.Contains( area ) )
					toRemove.Remove( area );
			}

			foreach ( var area in toRemove )
				m_areas.Remove( area );

			ProfilerShort.End();
		}

		/// <summary>
		/// 60 minutes expressed in ticks.
		/// </summary>
		private const long CLEAR_INTERVAL = TimeSpan.TicksPerMinute * 60;
		private long m_nextClearTime;

		/// <summary>
		/// Contains grids inside a given area and its last visit time
		/// </summary>
		public class AreaContents
		{
			public long AreaId { get; internal set; }

			public TimeSpan LastVisit { get; internal set; }
			public IReadOnlyCollection<MyGridDataComponent> LargeGrids => LargeGridsInternal;

			/// <summary>
			/// Gets the set of large grids that are inside the entire area.
			/// </summary>
			/// <remarks>
			/// If a grid happens to be splitting separate areas, it would be added into both areas.
			/// </remarks>
			internal HashSet<MyGridDataComponent> LargeGridsInternal = new HashSet<MyGridDataComponent>();

			

			public AreaContents( long areaId )
			{
				AreaId = areaId;
			}
		}

		/// <summary>
		/// Holds every tracked area, including ones that only keep a visit time.
		/// </summary>
		public Dictionary<long, AreaContents>.ValueCollection AreasWithContents => m_areas.Values;

		/// <summary>
		/// Gets the set of visited areas
		/// </summary>
		public CollectionReader<long> Visited => m_lastVisited;

		/// <summary>
		/// Retrieves contents of area, null if not stored
		/// </summary>
		public AreaContents GetAreaContents( long areaId )
		{
			m_areas.TryGetValue( areaId, out AreaContents ret );

			return ret;
		}

		/// <summary>
		/// Adds the grid to the list if its area has not been visited within the given time.
		/// Unknown areas are registered with the current time as their last visit.
		/// </summary>
		private void ProcessGrid( MyGridDataComponent gridData, MyPlanet owningPlanet, TimeSpan timespanSinceLastVisit, List<MyGridDataComponent> listToPopulate )
		{
			var areaId = AreasComponent.GetArea( gridData.Entity.WorldMatrix.Translation - Entity.GetPosition() );

			// Retrieve area information
			AreaContents area = null;
			if ( m_areas.TryGetValue( areaId, out area ) )
			{
				// If area has never been visited, ignore
				if ( area.LastVisit.Ticks == 0L )
					return;

				// Skip areas that are not free for claim
				MyAreaOwnershipSystem system = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
				if ( system != null )
				{
					if ( !system.IsAreaFreeForClaim( gridData.Entity.WorldMatrix.Translation, owningPlanet ) )
						return;
				}

				// A grid qualifies only once strictly more than the given span has passed since
				// the last visit. Last visit 10 min, span 30 min: it qualifies from just after 40
				// min of game time.
				if ( area.LastVisit + timespanSinceLastVisit < MySession.Static.ElapsedGameTime )
				{
					listToPopulate.Add( gridData );
					return;
				}
			}
			else
			{
				// An unknown area is registered as visited now, so its grids cannot qualify until
				// a full span has passed from this call.
				area = new AreaContents( areaId );
				area.LastVisit = MySession.Static.ElapsedGameTime;

				// Make sure static container is free before adding
				if ( IsGridInteresting( gridData ) )
				{
					area.LargeGridsInternal.Add( gridData );

					if ( Sync.IsServer )
						MyMultiplayer.RaiseEvent( this, e => e.AddOnClient, gridData.Entity.EntityId );
				}

				m_areas.Add( areaId, area );
			}
		}

		public bool TryGetUnvisitedGrids( long timeSinceLastVisit, List<MyGridDataComponent> listToPopulate )
		{
			if ( AreasComponent == null )
				return false;

			if ( listToPopulate == null )
				return false;

			if ( m_gridEntities.Count == 0 )
				return false;

			// The argument is read as TimeSpan ticks, at 10,000 per millisecond, so one hour is
			// 36,000,000,000.
			TimeSpan timespan = new TimeSpan( timeSinceLastVisit );

			var planet = Entity as MyPlanet;
			// Each call cycles up to 10 grids: dequeued, processed, then re-enqueued at the
			// back. With fewer than 10 queued, each grid is processed once in a call.
			for ( int i = 0, count = Math.Min( 10, m_gridEntities.Count ); i < count; i++ ) // Only process 10 entities at a time, to not dig up performance at once
			{
				MyGridDataComponent gridData = m_gridEntities.Dequeue();

				ProcessGrid( gridData, planet, timespan, listToPopulate );

				m_gridEntities.Enqueue( gridData );
			}

			return true;

		}
	}
}
