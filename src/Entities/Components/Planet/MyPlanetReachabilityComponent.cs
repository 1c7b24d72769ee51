/*
 * Works out which areas of a planet an entity can travel to, with a breadth-first flood fill over
 * six cube-face grids of areas. Init builds the reachability providers from the definition, and
 * OnAddedToContainer fetches the planet's areas component. CalculateReachability resets every cell
 * to a default state, lets the providers mark cells, limits the range by the entity's food stat,
 * then floods outward from the origin, storing a state and a distance in each cell.
 * IsReachable(long) and GetDistance only read the stored result. A new calculation runs at most
 * once per second unless the traveler or the origin changes.
 */
using ObjectBuilders.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Game.Components;
using Sandbox.Game.Entities.Entity.Stats;
using VRage.Game.Entity;
using Sandbox.Game.World;
using Sandbox.Game.Players;
using Medieval.GameSystems;
using Medieval.GameSystems.FastTravelSystem;
using VRageMath;

namespace Medieval.Entities.Components.Planet
{
	// Flood fill the planet
	// Check player's reachability

	[MyComponent(typeof(MyObjectBuilder_PlanetReachabilityComponent))]
	public class MyPlanetReachabilityComponent : MyEntityComponent
	{
		/// <summary>
		/// One array per cube face, each indexed as y * AreasPerFaceSide + x. SetupGrid allocates
		/// the inner arrays on the first calculation, so they are null until then.
		/// </summary>
		MyReachabilityData[][] m_grids;
		MyPlanetAreasComponent m_sectors;
		/// <summary>
		/// Microseconds taken by the last flood fill, shown by DebugDraw.
		/// </summary>
		int m_dbgUSecsForFloodFill = 0;
		/// <summary>
		/// Providers are kept in definition order and run in that order before each flood fill.
		/// </summary>
		List<MyReachabilityProviderBase> m_reachabilityProviders;

		public MyPlanetAreasComponent Areas
		{
			get { return m_sectors; }
			private set { m_sectors = value; }
		}

		/// <summary>
		/// For example, an AreaCount of 8 gives 64 cells per face.
		/// </summary>
		public int AreasPerFace => m_sectors.AreaCount * m_sectors.AreaCount;
		public int AreasPerFaceSide => m_sectors.AreaCount;

		public MyReachabilityData[][] Grids => m_grids;

		public override string DebugName => GetType().Name;

		public override void Init(VRage.Game.MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			var def = (Medieval.Definitions.GameSystems.MyPlanetReachabilityComponentDefinition)definition;

			m_grids = new MyReachabilityData[6][];
			m_reachabilityProviders = new List<MyReachabilityProviderBase>();

			// Null provider entries are skipped. Types the factory cannot create are logged and
			// skipped, so the list may hold fewer providers than the definition.
			var objTypes = VRage.Factory.MyObjectFactory<MyReachabilityProviderAttribute, MyReachabilityProviderBase>.Get();
			foreach (var providerOb in def.Providers)
			{
				if (providerOb == null)
					continue;

				var provider = objTypes.CreateInstance(providerOb.TypeId);
				if (provider == null)
				{
					VRage.Logging.MyLog.Default.Error("Could not load reachability provider {0}.", providerOb);
					continue;
				}
				provider.Init(this, providerOb);
				m_reachabilityProviders.Add(provider);
			}
		}

		
		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			// Areas can still be null here, so SetupGrid tries again.
			Areas = Entity.Components.Get<MyPlanetAreasComponent>();
		}


		/// <summary>
		/// Doesn't recalculate reachability data.
		/// </summary>
		public bool IsReachable(MyEntity entity, long sectorId)
		{
			bool isServer = Sandbox.Game.Multiplayer.Sync.IsServer;

			return true;
		}

		/// <summary>
		/// Sizes every face array from the current area count. If there is no areas component, the
		/// arrays are left unallocated.
		/// </summary>
		void SetupGrid()
		{
			if (Areas == null)
				Areas = Entity.Components.Get<MyPlanetAreasComponent>();

			if (Areas == null)
				return;

			for(int i = 0; i < 6; ++i)
			{
				m_grids[i] = new MyReachabilityData[AreasPerFace];
			}
		}

		/// <summary>
		/// Throttle state: the next allowed update in DateTime ticks, plus the origin and traveler
		/// of the last run.
		/// </summary>
		long m_nextUpdate = 0;
		long m_lastOrigin = 0;
		MyEntity m_lastTraveler = null;
		/// <summary>
		/// Each item holds the step count from the origin, the face, and the cell coordinates. The
		/// queue is reused between fills and is empty after each fill.
		/// </summary>
		Queue<MyTuple<short, short, Vector2I>> m_tmpFillQueue = new Queue<MyTuple<short, short, Vector2I>>();

		public bool CalculateReachability(MyEntity entity, long originArea)
		{
			var now = DateTime.Now.Ticks;
			// Returns true when a new calculation ran. Returns false when the stored result is
			// kept.
			if (now > m_nextUpdate || entity != m_lastTraveler || originArea != m_lastOrigin)
			{
				// 10,000,000 ticks of 100 ns each is one second.
				m_nextUpdate = now + 10000000;
				m_lastOrigin = originArea;
				m_lastTraveler = entity;

				if (m_grids[0] == null)
				{
					SetupGrid();
				}

				// flood fill
				var identity = MyIdentities.Static.GetIdentityFromEntity(entity);

				bool creative = MySession.Static.CreativeMode;

				// Admin mode for the entity's identity counts the same as creative mode.
				if (!creative && identity != null)
				{
					creative = MySession.Static.IsAdminModeEnabled(identity.Id);
				}

				MyReachabilityState defaultReachabilityState = MyReachabilityState.OutOfRange;
				var medievalSettings = MySession.Static.Settings as Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings;
				// When travel reachability is off, or in creative mode, every cell becomes
				// AvailableForTravel. The method then returns before any provider or flood fill
				// runs.
				if ((medievalSettings != null && !medievalSettings.EnableTravelReachability) || creative)
				{
					defaultReachabilityState = MyReachabilityState.AvailableForTravel;
				}

				for (int i = 0; i < 6; ++i)
				{
					var grid = m_grids[i];
					for (int j = 0; j < AreasPerFace; ++j)
					{
						// Only the states are reset. Distances from the previous run stay until
						// the flood fill reaches those cells again.
						grid[j].m_state = defaultReachabilityState;
					}
				}

				// all reachable in creative
				if (defaultReachabilityState == MyReachabilityState.AvailableForTravel)
					return true;

				// Id 0 is passed when the entity has no identity.
				long id = 0;
				if (identity != null)
					id = identity.Id;

				// Let providers block some areas first
				foreach (var provider in m_reachabilityProviders)
				{
					// The flood fill only enters cells still in the OutOfRange state, so any cell
					// a provider sets to another state is never crossed.
					provider.FillReachability(id, m_grids);
				}

				// calculate from originArea
				m_maxRange = -1;

				// set max travel range
				if(medievalSettings.EnableTravelReachability)
				{
					var stats = entity.Components.Get<MyEntityStatComponent>();
					var fastTravelSystem = MySession.Static.Components.Get<Medieval.GameSystems.MyFastTravelSystem>();
					if(stats != null && fastTravelSystem != null && fastTravelSystem.FoodCostMultiplier > 0)
					{
						MyEntityStat food = null;
						if(stats.TryGetStat(fastTravelSystem.FoodStat, out food))
						{
							// Example: food 35 and a multiplier of 5 give (35 - 10) / 5 = 5, so
							// m_maxRange is 5. Any food amount below 10 gives 0.
							float stamina = Math.Max(food.Current - 10, 0); // don't use up all the food
							stamina /= fastTravelSystem.FoodCostMultiplier;
							// The cast truncates, so 4.8 becomes 4. If the stats, the system or a
							// positive multiplier is missing, m_maxRange stays -1, which means no
							// limit.
							m_maxRange = (int)stamina;
						}
					}
				}

				var sw = new System.Diagnostics.Stopwatch();
				sw.Start();
				FloodFillReachability(originArea);
				sw.Stop();
				m_dbgUSecsForFloodFill = (int)(sw.Elapsed.TotalMilliseconds * 1000);

				return true;
			}

			return false;
		}

		int m_maxRange;

		void FloodFillReachability(long originAreaId)
		{
			int faceIndex;
			int ux;
			int uy;
			// The packed area id holds the face and the x, y cell of the origin.
			MyPlanetAreasComponent.UnpackAreaId(originAreaId, out faceIndex, out ux, out uy);

			var originGridCoords = new Vector2I(ux, uy);

			m_tmpFillQueue.Enqueue(new MyTuple<short, short, Vector2I>(0, (short)faceIndex, originGridCoords));

			// The origin's state is read before the loop because the loop overwrites it with
			// AvailableForTravel.
			var startReachState = m_grids[faceIndex][originGridCoords.Y * AreasPerFaceSide + originGridCoords.X].m_state;
			// The origin counts as blocked if either the enemy flag or the environment flag is
			// set.
			bool originIsBlocked = (startReachState & MyReachabilityState.BlockedByEnemy) == MyReachabilityState.BlockedByEnemy || (startReachState & MyReachabilityState.BlockedByEnvironment) == MyReachabilityState.BlockedByEnvironment;

			int distance = 0;
			m_grids[faceIndex][originGridCoords.Y * AreasPerFaceSide + originGridCoords.X].m_distance = distance;

			int w = AreasPerFaceSide;
			int n;
			Vector2I tmpPixelPos;

			while (m_tmpFillQueue.Count > 0)
			{
				var next = m_tmpFillQueue.Dequeue();

				var index = next.Item3.Y * w + next.Item3.X;

				// Every dequeued cell, the origin included, becomes reachable.
				m_grids[next.Item2][index].m_state = MyReachabilityState.AvailableForTravel;
				distance = m_grids[next.Item2][index].m_distance;

				// A neighbour is recorded at the current area's distance plus one, so the
				// distances go 0 at the origin, then 1, 2, 3 outward.
				int queueingDist = distance + 1;

				if (originIsBlocked)
				{
					// For a blocked origin, only its blocking flags are put back, and the fill
					// stops. No other cell is marked reachable.
					m_grids[next.Item2][index].m_state = ((startReachState & MyReachabilityState.BlockedByEnemy) | (startReachState & MyReachabilityState.BlockedByEnvironment));
					return;
				}

				// -x
				tmpPixelPos = next.Item3;
				faceIndex = next.Item2;
				--tmpPixelPos.X;
				// Stepping off the edge of a face maps the cell onto the neighbouring face.
				// Directions 0 to 3 stand for -x, +x, -y and +y.
				if (tmpPixelPos.X == -1)
				{
					Sandbox.Game.Entities.Planet.MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(tmpPixelPos, next.Item2, 0, w, out faceIndex, out tmpPixelPos);
				}

				n = tmpPixelPos.Y * w + tmpPixelPos.X;

				// A cell is marked QueuedForCalculation at once, so no cell is queued twice.
				if (m_grids[faceIndex][n].m_state == MyReachabilityState.OutOfRange)
				{
					// The range test is strict. With m_maxRange 5, areas at distance 1 to 4 are
					// queued but not 5. A negative m_maxRange means no food limit.
					if (m_maxRange < 0 || queueingDist < m_maxRange)
					{
						m_grids[faceIndex][n].m_state = MyReachabilityState.QueuedForCalculation;
						m_grids[faceIndex][n].m_distance = queueingDist;
						// The step count in Item1 stays equal to the stored distance.
						m_tmpFillQueue.Enqueue(new MyTuple<short, short, Vector2I>((short)(next.Item1 + 1), (short)faceIndex, tmpPixelPos));
					}
				}


				// +x
				tmpPixelPos = next.Item3;
				faceIndex = next.Item2;
				++tmpPixelPos.X;
				if (tmpPixelPos.X == w)
				{
					Sandbox.Game.Entities.Planet.MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(tmpPixelPos, next.Item2, 1, w, out faceIndex, out tmpPixelPos);
				}

				n = tmpPixelPos.Y * w + tmpPixelPos.X;

				if (m_grids[faceIndex][n].m_state == MyReachabilityState.OutOfRange)
				{
					if (m_maxRange < 0 || queueingDist < m_maxRange)
					{
						m_grids[faceIndex][n].m_state = MyReachabilityState.QueuedForCalculation;
						m_grids[faceIndex][n].m_distance = queueingDist;
						m_tmpFillQueue.Enqueue(new MyTuple<short, short, Vector2I>((short)(next.Item1 + 1), (short)faceIndex, tmpPixelPos));
					}
				}

				// -y
				tmpPixelPos = next.Item3;
				faceIndex = next.Item2;
				--tmpPixelPos.Y;
				if (tmpPixelPos.Y == -1)
				{
					Sandbox.Game.Entities.Planet.MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(tmpPixelPos, next.Item2, 2, w, out faceIndex, out tmpPixelPos);
				}

				n = tmpPixelPos.Y * w + tmpPixelPos.X;

				if (m_grids[faceIndex][n].m_state == MyReachabilityState.OutOfRange)
				{
					if (m_maxRange < 0 || queueingDist < m_maxRange)
					{
						m_grids[faceIndex][n].m_state = MyReachabilityState.QueuedForCalculation;
						m_grids[faceIndex][n].m_distance = queueingDist;
						m_tmpFillQueue.Enqueue(new MyTuple<short, short, Vector2I>((short)(next.Item1 + 1), (short)faceIndex, tmpPixelPos));
					}
				}

				// +y
				tmpPixelPos = next.Item3;
				faceIndex = next.Item2;
				++tmpPixelPos.Y;
				if (tmpPixelPos.Y == w)
				{
					Sandbox.Game.Entities.Planet.MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(tmpPixelPos, next.Item2, 3, w, out faceIndex, out tmpPixelPos);
				}

				n = tmpPixelPos.Y * w + tmpPixelPos.X;

				if (m_grids[faceIndex][n].m_state == MyReachabilityState.OutOfRange)
				{
					if (m_maxRange < 0 || queueingDist < m_maxRange)
					{
						m_grids[faceIndex][n].m_state = MyReachabilityState.QueuedForCalculation;
						m_grids[faceIndex][n].m_distance = queueingDist;
						m_tmpFillQueue.Enqueue(new MyTuple<short, short, Vector2I>((short)(next.Item1 + 1), (short)faceIndex, tmpPixelPos));
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the state from the last calculation and does no bounds or null checks.
		/// </summary>
		public MyReachabilityState IsReachable(long sectorId) 
		{
			int faceIndex;
			int ux;
			int uy;
			MyPlanetAreasComponent.UnpackAreaId(sectorId, out faceIndex, out ux, out uy);

			int w = AreasPerFaceSide;
			return m_grids[faceIndex][uy * w + ux].m_state;
		}

		public int GetDistance(long sectorId)
		{
			int faceIndex;
			int ux;
			int uy;
			MyPlanetAreasComponent.UnpackAreaId(sectorId, out faceIndex, out ux, out uy);

			int w = AreasPerFaceSide;
			int idx = uy * w + ux;

			// Returns 0 when the grids are unallocated or the index is out of range, the same
			// value the origin gets.
			if (m_grids == null || m_grids[faceIndex] == null || m_grids[faceIndex].Length <= idx)
				return 0;

			return m_grids[faceIndex][idx].m_distance;
		}

		public T GetProvider<T>()
			where T : MyReachabilityProviderBase
		{
			// Returns the first provider of type T, or null if there is none.
			return m_reachabilityProviders.FirstOrDefault((x) => x is T) as T;
		}

		public void DebugDraw()
		{
			// The shown value is the microseconds divided by 100.
			VRageRender.MyRenderProxy.DebugDrawText2D(new VRageMath.Vector2(600, 0), "FloodFill Time: " + m_dbgUSecsForFloodFill / 100, VRageMath.Color.White, 1, VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false);
		}
	}
}
