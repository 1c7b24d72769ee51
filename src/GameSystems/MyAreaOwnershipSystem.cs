/*
 * Tracks which claimant entity is in charge of each planet area while the per-planet ownership
 * components hold the area state itself. Every public query and claim call turns a world position
 * into a key the same way: nearest planet, then an area id from the position relative to that
 * planet's centre. Claims go to the ownership component. This class keeps the in-charge claimant
 * per area in m_claimants and a queue of later claimants in m_waitingClaimants, and hands control
 * on when the current claimant releases. Changes away from Claimed, reported only by components
 * added through RegisterOwnershipComponent, notify those claimants and raise a static event. A
 * fixed update ticks every component and caches the local character's area for debug drawing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Definitions.GameSystems;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Planet;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Definitions.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using Color = VRageMath.Color;

namespace Medieval.GameSystems
{
	[MySessionComponent(typeof(MyObjectBuilder_AreaOwnershipSystem))]
	[UpdateBefore(typeof(MyPhysicsUpdateProxy))]
	public class MyAreaOwnershipSystem : MySessionComponent, IDraw
	{
		/// <summary>
		/// Colour for debug text lines; the area state line uses GetStateColor instead.
		/// </summary>
		public static  Color DefaultColor = Color.SkyBlue;

		/// <summary>
		/// Resolved on every access from the current session, so it is null whenever
		/// MySession.Static is null.
		/// </summary>
		public static MyAreaOwnershipSystem Instance
		{
			get { return MySession.Static?.Components.Get<MyAreaOwnershipSystem>(); }
		}

		/// <summary>
		/// Copied from the definition in LoadDefinition; stays 0 if the definition is of another
		/// type.
		/// </summary>
		public int ContestedTimeInMs { get; private set; }

		/// <summary>
		/// Keyed by planet entity id, filled by OnLoad and RegisterOwnershipComponent.
		/// </summary>
		private readonly Dictionary<long, MyPlanetAreaOwnershipComponent> m_ownershipComponents = new Dictionary<long, MyPlanetAreaOwnershipComponent>();

		/// <summary>
		/// Holds at most one in-charge claimant entity per planet area; this is the only claimant
		/// table that is saved.
		/// </summary>
		private readonly Dictionary<PlanetAreaId, EntityId> m_claimants = new Dictionary<PlanetAreaId, EntityId>(PlanetAreaId.Comparer);
		/// <summary>
		/// Claimants that arrived while an area was held; TryGetWaitingClaimant takes from the end
		/// of each list, so the newest entry is served first. Not serialized.
		/// </summary>
		private readonly MyListDictionary<PlanetAreaId, PendingClaimant> m_waitingClaimants = new MyListDictionary<PlanetAreaId, PendingClaimant>(PlanetAreaId.Comparer);

		/// <summary>
		/// Keeps the exact delegate instance subscribed per planet so that
		/// UnregisterOwnershipComponent can detach it again.
		/// </summary>
		private readonly Dictionary<long, MyPlanetAreaOwnershipComponent.AreaStateChangedDelegate> m_registeredStateChangeDelegates = new Dictionary<long, MyPlanetAreaOwnershipComponent.AreaStateChangedDelegate>();

		protected override void LoadDefinition(MySessionComponentDefinition definition)
		{
			base.LoadDefinition(definition);

			// Any other definition type leaves ContestedTimeInMs at its previous value.
			var aosDef = definition as MyAreaOwnershipSystemDefinition;
			if (aosDef == null)
				return;

			ContestedTimeInMs = aosDef.ContestedTimeInMs;
		}

		protected override bool IsSerialized
		{
			get { return true; }
		}

		protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
		{
			base.Deserialize(objectBuilder);
			var ob = objectBuilder as MyObjectBuilder_AreaOwnershipSystem;
			// Loaded claims replace the whole table; if an area appears twice, the last entry
			// wins.
			m_claimants.Clear();
			if (ob.Claimants != null)
			{
				foreach (var claimant in ob.Claimants)
				{
					m_claimants[new PlanetAreaId{PlanetId = claimant.PlanetId, AreaId = claimant.AreaId}] = claimant.ClaimantId;
				}
			}
		}

		protected override MyObjectBuilder_SessionComponent Serialize()
		{
			var ob = base.Serialize();
			var oba = ob as MyObjectBuilder_AreaOwnershipSystem;

			// Only claims go into the builder; waiting claimants are rebuilt at runtime when
			// claimants call ClaimAreaOwnership again.
			var claimants = new List<MyObjectBuilder_AreaOwnershipSystem.ClaimantInfo>();
			foreach (var pair in m_claimants)
			{
				claimants.Add(new MyObjectBuilder_AreaOwnershipSystem.ClaimantInfo { PlanetId = pair.Key.PlanetId, AreaId = pair.Key.AreaId, ClaimantId = pair.Value });
			}
			// With no claims, Claimants keeps whatever base.Serialize produced.
			if (claimants.Count > 0)
				oba.Claimants = claimants.ToArray();

			return ob;
		}

		protected override void OnLoad()
		{
			base.OnLoad();

			// Picks up ownership components on planets that exist at load; the state-change event
			// is not subscribed here, only in RegisterOwnershipComponent.
			foreach (var planet in MyPlanets.GetPlanets())
			{
				var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
				if (ownershipComp != null)
				{
					m_ownershipComponents[planet.EntityId] = ownershipComp;
				}
			}
		}

		protected override void OnUnload()
		{
			base.OnUnload();

			m_waitingClaimants.Clear();
			m_claimants.Clear();
		}

		/// <summary>
		/// Runs each fixed tick before physics. Every ownership component advances its timers
		/// first; the rest refreshes the debug cache for the local character.
		/// </summary>
		[FixedUpdate]
		public void UpdateBeforeSimulation()
		{
			foreach (var ownershipComponent in m_ownershipComponents)
			{
				ownershipComponent.Value.Update();
			}

			// With no local character the cached debug area stays as it was.
			if (MySession.Static.LocalCharacter == null)
				return;

			{
				var cameraPosition = MySession.Static.LocalCharacter.PositionComp.GetPosition();
				// Also read by GetAreaBounds, so it must be set before that call.
				m_lastPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(cameraPosition);
				if (m_lastPlanet == null)
					return;

				var areas = m_lastPlanet.Components.Get<MyPlanetAreasComponent>();
				if (areas == null)
					return;

				var ownershipComp = m_lastPlanet.Components.Get<MyPlanetAreaOwnershipComponent>();
				if (ownershipComp == null)
					return;

				// Area lookup takes a position relative to the planet centre, as in GetAreaInfo.
				// IsAreaFreeForClaim and the claim and release methods subtract the planet position
				// the same way.
				var localPosition = m_lastPlanet.WorldMatrix.Translation;
				var relativePosition = cameraPosition - localPosition;
				var areaId = areas.GetArea(relativePosition);
				// Label text and bounds polygon are rebuilt only when the character crosses into
				// another area, while state and remaining time below are refreshed every tick.
				if (areaId != m_lastAreaId)
				{
					m_lastAreaId = areaId;

					int dirIdx;
					int x;
					int y;
					// dirIdx selects the localized name from KingdomNames and is shown after "F:";
					// x and y are shown as the area's grid coordinates.
					MyPlanetAreasComponent.UnpackAreaId(areaId, out dirIdx, out x, out y);

					m_areaInfo.Clear();
					m_areaInfo.AppendFormat("X:{0} Y:{1} F:{2}", x, y, MyTexts.Get(MyPlanetAreasComponent.KingdomNames[dirIdx]));

					m_lastPolygon = GetAreaBounds(areas, m_lastAreaId);
				}

				m_lastAreaTime = ownershipComp.GetTimeUntilNextState(m_lastAreaId);
				m_lastAreaState = ownershipComp.GetAreaState(m_lastAreaId);
			}
		}

		/// <summary>
		/// Builds a band around the cached area for debug drawing. Each corner ray from
		/// CalculateBounds is normalized and gives two points: one at minHeight - 2 and one at
		/// maxHeight + 20, both moved by the planet position. Even indices are the inner points and
		/// odd indices the outer ones, so 4 rays give 8 points.
		/// </summary>
		private VRageMath.Vector3D[] GetAreaBounds(MyPlanetAreasComponent areas, long areaId)
		{
			var outOfAtmosphereOffset = 20;
			var underAtmosphereOffset = 2;

			var planetMatrix = m_lastPlanet.WorldMatrix;
			var localPosition = planetMatrix.Translation;

			var bounds = areas.CalculateBounds(m_lastAreaId);

			float minHeight, maxHeight;
			// The array is pinned so the shape provider can read the rays through a pointer;
			// minHeight and maxHeight span all the given rays.
			unsafe
			{
				fixed (Vector3D* rays = bounds)
					m_lastPlanet.Provider.Shape.GetBounds(rays, bounds.Length, out minHeight, out maxHeight);
			}

			var points = new Vector3D[2 * bounds.Length];
			for (int i = 0; i < bounds.Length; ++i)
			{
				var ray = bounds[i];
				ray.Normalize();

				points[i * 2] = ray * (minHeight - underAtmosphereOffset) + localPosition;
				points[i * 2 + 1] = ray * (maxHeight + outOfAtmosphereOffset) + localPosition;
			}

			return points;
		}

		/// <summary>
		/// Debug cache written by UpdateBeforeSimulation; m_lastPolygon stays null until the first
		/// area is found, and Draw skips the area panel until then.
		/// </summary>
		private float m_debugTextSize = 0.8f;
		private StringBuilder m_areaInfo = new StringBuilder();
		private MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState m_lastAreaState;
		private MyPlanet m_lastPlanet;
		private TimeSpan m_lastAreaTime;
		private long m_lastAreaId;
		private VRageMath.Vector3D[] m_lastPolygon;

		public void Draw()
		{
			// Everything here only runs when global debug draw is on; each panel has its own extra
			// switch.
			if (MyDebugDrawSettings.ENABLE_DEBUG_DRAW)
			{
				if (MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_CURRENT_SECTOR)
				{
					if (m_lastPolygon != null)
					{
						var areaColor = GetStateColor(m_lastAreaState);

						int line = 120;
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line), "Current Area:", DefaultColor, m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 20), m_areaInfo.ToString(), DefaultColor, m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 40), m_lastAreaState.ToString(), areaColor, m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						// An unclaimed area has no pending transition, so "N/A" is shown instead
						// of a time.
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 70), $"Time to next state: {(m_lastAreaState == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None ? "N/A" : m_lastAreaTime.ToString(@"mm\:ss"))}", DefaultColor, m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);

						var cnt = m_lastPolygon.Length;
						// Each step joins ray k (points i, i+1) to ray k+1 (points i+2, i+3) with
						// two triangles, forming a wall from minimum to maximum height. The modulo
						// closes the ring: with cnt 8 and i 6, the indices 1 and 0 refer back to
						// the first ray.
						for (var i = 0; i < m_lastPolygon.Length; i+=2)
						{
							MyRenderProxy.DebugDrawTriangle(m_lastPolygon[i]     , m_lastPolygon[i + 1], m_lastPolygon[(i + 3) % cnt], areaColor, true, true);
							MyRenderProxy.DebugDrawTriangle(m_lastPolygon[i]     , m_lastPolygon[(i + 3) % cnt], m_lastPolygon[(i + 2) % cnt], areaColor, true, true);
						}
					}
				}

				if (MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_SECTORS_STATUS)
				{
					{
						int line = 300;
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line), "Area Colors:", DefaultColor, m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 20), "Unclaimed", GetStateColor(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None), m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 40), "Contested", GetStateColor(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested), m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
						MyRenderProxy.DebugDrawText2D(new Vector2(10, line + 60), "Claimed", GetStateColor(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed), m_debugTextSize, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, SpriteBatchMode.AlphaBlend);
					}
				}

				// Each registered component then draws its own debug output, whatever the panel
				// switches are set to.
				foreach (var ownershipComponent in m_ownershipComponents)
				{
					ownershipComponent.Value.DebugDraw();
				}
			}
		}

		/// <summary>
		/// Counts as free whenever no planet, areas component or ownership component is found, so
		/// positions off any managed planet always allow claiming. A supplied planet skips the
		/// nearest-planet search, but the position is still made relative to that planet.
		/// </summary>
		public bool IsAreaFreeForClaim(Vector3D position, MyPlanet planet = null)
		{
			if (planet == null)
			{
				planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
				if (planet == null)
					return true;
			}

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return true;

			var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp == null)
				return true;

			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			return ownershipComp.GetAreaState(areaId) == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None;
		}

		/// <summary>
		/// Always uses the nearest planet and is the exact negation, so a Contested area also
		/// counts as claimed.
		/// </summary>
		public bool IsAreaClaimed(Vector3D position)
		{
			return !IsAreaFreeForClaim(position);
		}
#region Component - API	

		/// <summary>
		/// Does nothing off a managed planet. The claimant takes charge when the area has no info,
		/// is unclaimed, or already has a recorded claim with the same owner as this claimant; in
		/// that last case this entity replaces the previous one of the same owner. Otherwise the
		/// claimant is queued.
		/// </summary>
		public void ClaimAreaOwnership(Vector3D position, IMyAreaOwnershipClaimant claimant)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return;

			var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp == null)
				return;

			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			var planetAreaId = new PlanetAreaId{PlanetId = planet.EntityId, AreaId = areaId};

			var areaInfo = ownershipComp.GetAreaInfo(areaId);
			var claimExists = m_claimants.ContainsKey(planetAreaId);

			if (areaInfo == null || areaInfo.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None || (claimExists && areaInfo.Owner == claimant.OwnerId))
			{
				ownershipComp.TryClaimArea(areaId, claimant.OwnerId);
				m_claimants[planetAreaId] = claimant.EntityId;
			}
			else
			{
				// area is taken
				RegisterWaitingClaimant(planetAreaId, claimant);
			}
		}

		/// <summary>
		/// Three cases: no recorded claim, where the component releases whatever owner it holds;
		/// the caller is in charge, where control passes on; or the caller is only queued, where it
		/// is just dropped from the queue.
		/// </summary>
		public void ReleaseAreaOwnershipClaim(Vector3D position, IMyAreaOwnershipClaimant claimant)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return;

			var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp == null)
				return;
			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			var planetAreaId = new PlanetAreaId(planet.EntityId, areaId);

			EntityId claimantId;
			if (!m_claimants.TryGetValue(planetAreaId, out claimantId))
			{
				var areaInfo = ownershipComp.GetAreaInfo(areaId);
				if (areaInfo != null)
				{
					ownershipComp.ReleaseAreaOwnership(areaId, areaInfo.Owner);
				}

				return;
			}

			if (claimant.EntityId == claimantId)
			{
				// player leaves area
				var ownerId = ownershipComp.GetAreaOwner(areaId);
				PendingClaimant queuedClaimant;
				// Taking a waiting claimant also removes it from the queue, so it either takes
				// charge below or is dropped.
				var hasWaiting = TryGetWaitingClaimant(planetAreaId, out queuedClaimant);

				// An owner id of 0 marks a claimant that cannot take over; it is discarded and
				// handled as if none were waiting.
				if (hasWaiting && queuedClaimant.ClaimantOwnerId == 0)
				{
					// remove failed waiting claimant
					TryUnregisterWaitingClaimant(planetAreaId, queuedClaimant.ClaimantEntityId);
					hasWaiting = false;
				}

				// Same owner as the current holder: only the in-charge entity changes, and the
				// component's area state is not touched.
				if (hasWaiting && queuedClaimant.ClaimantOwnerId == ownerId)
				{
					// queued claimant is from the same faction -> that claimant will be in charge now
					m_claimants[planetAreaId] = queuedClaimant.ClaimantEntityId;
				}
				else
				{
					// there is no queued claimant or the claimant is not in the previous owner's faction
					// any new queued claimant must enqueue again and wait for area unclaimed notification

					ownershipComp.ReleaseAreaOwnership(areaId, ownerId);

					if (hasWaiting)
					{
						// new queued claimant has enough time to claim before fight back starts
						ownershipComp.TryClaimArea(areaId, queuedClaimant.ClaimantOwnerId);
						m_claimants[planetAreaId] = queuedClaimant.ClaimantEntityId;
					}
					else
					{
						// there is no queued claimant, remove any claimant for this area and wait for next claimant
						m_claimants.Remove(planetAreaId);
					}
				}
			}
			else
			{
				// player, which was not in charge leaves area
				TryUnregisterWaitingClaimant(planetAreaId, claimant.EntityId);
			}
		}

		/// <summary>
		/// Finds the area through the claimant's recorded claim, but takes the ownership component
		/// from the planet nearest the claimant's entity. It then drops the claim and the whole
		/// waiting list for that area without handing control on.
		/// </summary>
		public void ReleaseAreaOwnershipClaim(IMyAreaOwnershipClaimant claimant)
		{
			var areaInfo = GetAreaInfo(claimant);
			if (areaInfo == null)
				return;

			var claimantPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(claimant.Entity.GetPosition());
			var ownershipComp = claimantPlanet?.Components?.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp == null)
				return;

			var planetAreaId = new PlanetAreaId(areaInfo.PlanetId, areaInfo.Area);
			var ownershipInfo = ownershipComp.GetAreaInfo(planetAreaId.AreaId);
			if (ownershipInfo != null)
			{
				ownershipComp.ReleaseAreaOwnership(planetAreaId.AreaId, ownershipInfo.Owner);
			}

			m_claimants.Remove(planetAreaId);
			m_waitingClaimants.Remove(planetAreaId);
		}

		/// <summary>
		/// Refuses only when a non-null entity is already recorded; an entry holding EntityId.Null
		/// can be overwritten. The ownership component is not told.
		/// </summary>
		public bool TrySetClaimant(PlanetAreaId areaId, IMyAreaOwnershipClaimant claimant)
		{
			EntityId eid;
			if (m_claimants.TryGetValue(areaId, out eid) && eid != EntityId.Null)
				return false;

			m_claimants[areaId] = claimant.EntityId;
			return true;
		}

		public delegate void AreaStateChangedDelegate(PlanetAreaId areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState);
		/// <summary>
		/// Static, so subscribers stay attached across session instances; raised only for
		/// transitions out of Claimed.
		/// </summary>
		public static event AreaStateChangedDelegate OnAreaStateChanged;

		/// <summary>
		/// Reached only through delegates added in RegisterOwnershipComponent. Any other old state
		/// is ignored; otherwise the in-charge claimant and then each waiting claimant is notified,
		/// the tables stay unchanged, and the event is raised last.
		/// </summary>
		private void AreaStateChanged(PlanetAreaId areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState)
		{
			if (oldState != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed)
				return;

			EntityId claimantId;
			if (m_claimants.TryGetValue(areaId, out claimantId))
			{
				NotifyAreaUnclaimed(claimantId);
			}

			List<PendingClaimant> pendingClaimants = null;
			if (m_waitingClaimants.TryGet(areaId, out pendingClaimants))
			{
				foreach (var pendingClaimant in pendingClaimants)
				{
					NotifyAreaUnclaimed(pendingClaimant.ClaimantEntityId);
				}
			}

			OnAreaStateChanged?.Invoke(areaId, oldState, newState);
		}

		/// <summary>
		/// Sums the per-planet counts over every registered component.
		/// </summary>
		public int GetNumberOfOwnedAreas(long playerId)
		{
			var numAreas = 0;
			foreach (var component in m_ownershipComponents)
			{
				numAreas += component.Value.GetNumberOfOwnedAreas(playerId);
			}

			return numAreas;
		}

		/// <summary>
		/// Lazy iterator: components are read only while the caller enumerates, so registering or
		/// unregistering during enumeration invalidates the dictionary enumerator.
		/// </summary>
		public IEnumerable<MyPlanetAreaOwnershipComponent.AreaInfo> GetOwnedAreas(long? playerId)
		{
			foreach (var planet in m_ownershipComponents)
			{
				foreach (var area in planet.Value.GetOwnedAreas(playerId))
				{
					yield return area;
				}
			}
		}
#endregion

#region Helpers

		/// <summary>
		/// Claimants are looked up as scene components by entity id; an id with no such component
		/// is skipped silently.
		/// </summary>
		private void NotifyAreaUnclaimed(EntityId claimantId)
		{
			IMyAreaOwnershipClaimant claimant;
			if (Session.Scene.TryGetComponent(claimantId, out claimant))
			{
				claimant.NotifyAreaUnclaimed();
			}
		}

		private void RegisterWaitingClaimant(PlanetAreaId areaId, IMyAreaOwnershipClaimant claimant)
		{
			m_waitingClaimants.Add(areaId, new PendingClaimant(claimant.EntityId, claimant.OwnerId));
		}

		private bool TryUnregisterWaitingClaimant(PlanetAreaId areaId, EntityId claimantId)
		{
			List<PendingClaimant> pendingClaimants;
			if (!m_waitingClaimants.TryGet(areaId, out pendingClaimants))
				return false;

			// The owner id of 0 in this probe does not matter, because equality compares entity
			// ids only.
			var pendingClaimant = new PendingClaimant(claimantId, 0);
			return pendingClaimants.Remove(pendingClaimant);
		}

		/// <summary>
		/// Pops the most recently queued claimant; false with a default value when the list is
		/// missing or empty.
		/// </summary>
		private bool TryGetWaitingClaimant(PlanetAreaId areaId, out PendingClaimant claimant)
		{
			List<PendingClaimant> pendingClaimants;
			if (!m_waitingClaimants.TryGet(areaId, out pendingClaimants) || pendingClaimants.Count == 0)
			{
				claimant = default(PendingClaimant);
				return false;
			}

			claimant = pendingClaimants[pendingClaimants.Count - 1];
			pendingClaimants.RemoveAt(pendingClaimants.Count - 1);
			return true;
		}

		/// <summary>
		/// Key for an area on one planet: planet entity id plus the id given by
		/// MyPlanetAreasComponent.GetArea.
		/// </summary>
		public struct PlanetAreaId
		{
			public long PlanetId;
			public long AreaId;

			public PlanetAreaId(long planetId, long areaId)
			{
				PlanetId = planetId;
				AreaId = areaId;
			}

			[DefaultComparer]
			public static AreaIdComparer Comparer = new AreaIdComparer();

			public class AreaIdComparer : IEqualityComparer<PlanetAreaId>
			{
				public bool Equals(PlanetAreaId x, PlanetAreaId y)
				{
					return x.AreaId == y.AreaId && x.PlanetId == y.PlanetId;;
				}

				public int GetHashCode(PlanetAreaId obj)
				{
					unchecked
					{
						// The AreaId hash is scaled and added to the PlanetId hash; unchecked lets
						// the product wrap instead of throwing.
						return obj.AreaId.GetHashCode() * 1610612741 + obj.PlanetId.GetHashCode();
					}
				}
			}
		}

		/// <summary>
		/// Equality and hash use only the entity id, so the owner id is just data carried with a
		/// queued claimant.
		/// </summary>
		private struct PendingClaimant
		{
			public readonly EntityId ClaimantEntityId;
			public readonly long     ClaimantOwnerId;

			public PendingClaimant(EntityId claimantEntityId, long claimantOwnerId)
			{
				ClaimantEntityId = claimantEntityId;
				ClaimantOwnerId  = claimantOwnerId;
			}

			public bool Equals(PendingClaimant other)
			{
				return ClaimantEntityId == other.ClaimantEntityId;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				return obj is PendingClaimant && Equals((PendingClaimant) obj);
			}

			public override int GetHashCode()
			{
				return ClaimantEntityId.GetHashCode();
			}
		}

		/// <summary>
		/// True only when this exact entity is the recorded in-charge claimant for the area at the
		/// position; queued claimants give false.
		/// </summary>
		public bool ClaimantExists(Vector3D position, IMyAreaOwnershipClaimant claimant)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return false;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return false;

			var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp == null)
				return false;

			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			var planetAreaId = new PlanetAreaId(planet.EntityId, areaId);

			EntityId claimantId;
			if (!m_claimants.TryGetValue(planetAreaId, out claimantId))
				return false;

			return claimantId == claimant.EntityId;
		}

		/// <summary>
		/// Adds or replaces the component for its planet and subscribes a delegate that turns the
		/// component's area id into a PlanetAreaId. The entity id is read when the event fires.
		/// </summary>
		public void RegisterOwnershipComponent(MyPlanetAreaOwnershipComponent component)
		{
			if (component != null && component.Entity != null)
			{
				m_ownershipComponents[component.Entity.EntityId] = component;
				var areaStateChanged = new MyPlanetAreaOwnershipComponent.AreaStateChangedDelegate((areaId, state, newState) => { AreaStateChanged(new PlanetAreaId(component.Entity.EntityId, areaId), state, newState); });
				component.AreaStateChanged += areaStateChanged;
				m_registeredStateChangeDelegates[component.Entity.EntityId] = areaStateChanged;
			}
		}

		public void UnregisterOwnershipComponent(MyPlanetAreaOwnershipComponent component)
		{
			if (component != null && component.Entity != null)
			{
				m_ownershipComponents.Remove(component.Entity.EntityId);
				// The indexer throws KeyNotFoundException for a planet never registered here, as
				// with components found only by OnLoad.
				var ac = m_registeredStateChangeDelegates[component.Entity.EntityId];
				component.AreaStateChanged -= ac;
			}
		}

		/// <summary>
		/// Linear scan of all claims for this entity. A claim whose planet can't be resolved or
		/// lacks a component ends the search with null; a claim with no area info is skipped and
		/// the scan goes on.
		/// </summary>
		public MyPlanetAreaOwnershipComponent.AreaInfo GetAreaInfo(IMyAreaOwnershipClaimant claimant)
		{
			foreach (var pair in m_claimants)
			{
				if (pair.Value == claimant.EntityId)
				{
					MyPlanet planet;
					if (!MySession.Static.Scene.TryGetEntity((EntityId)pair.Key.PlanetId, out planet) || planet == null)
						return null;

					if (planet.Components.Get<MyPlanetAreasComponent>() == null)
						return null;

					var ownershipComponent = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
					if (ownershipComponent == null)
						return null;

					var ownerId = ownershipComponent.GetAreaInfo(pair.Key.AreaId);
					if (ownerId != null)
						return ownerId;
				}
			}
			return null;
		}

		public MyPlanetAreaOwnershipComponent.AreaInfo GetAreaInfo(Vector3D position)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return null;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return null;

			var ownershipComponent = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComponent == null)
				return null;

			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			return ownershipComponent.GetAreaInfo(areaId);
		}

		/// <summary>
		/// Null means no managed planet or component, as distinct from whatever permissions the
		/// component returns.
		/// </summary>
		public MyAccessPermissionHelper.Accessor? GetAreaPermissions(Vector3D position)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return null;
			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return null;
			var ownershipComponent = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComponent == null)
				return null;
			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			return ownershipComponent.GetAreaPermissions(areaId);
		}

		/// <summary>
		/// -1 signals no planet or no areas component; no ownership component is needed.
		/// </summary>
		public long GetAreaId(Vector3D position)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return -1;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return -1;

			return areas.GetArea(position - planet.PositionComp.GetPosition());
		}

		/// <summary>
		/// Needs only the areas component, so a key can come back for a planet without ownership
		/// tracking.
		/// </summary>
		public PlanetAreaId? GetPlanetAreaId(Vector3D position)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return null;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return null;

			var areaId = areas.GetArea(position - planet.PositionComp.GetPosition());
			return new PlanetAreaId(planet.EntityId, areaId);
		}

		/// <summary>
		/// Null when the area has no recorded claim; a stored EntityId.Null is returned as a value.
		/// </summary>
		public EntityId? GetClaimantId(PlanetAreaId areaId)
		{
			EntityId claintId;
			if (m_claimants.TryGetValue(areaId, out claintId))
			{
				return claintId;
			}
			return null;
		}
		/// <summary>
		/// TimeSpan.Zero whenever the planet or either component is missing.
		/// </summary>
		public TimeSpan GetTimeUntilNextState(Vector3D position)
		{
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (planet == null)
				return TimeSpan.Zero;

			var areas = planet.Components.Get<MyPlanetAreasComponent>();
			if (areas == null)
				return TimeSpan.Zero;

			var ownershipComp = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (ownershipComp != null)
				return ownershipComp.GetTimeUntilNextState(areas.GetArea(position - planet.PositionComp.GetPosition()));

			return TimeSpan.Zero;
		}

		/// <summary>
		/// Every colour uses alpha 0.1 so the debug triangles stay see-through; any state outside
		/// the three listed gets green.
		/// </summary>
		public static Color GetStateColor(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state)
		{
			switch (state)
			{
				case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.None:
					return new Color(Color.Lime,   0.1f);
				case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested:
					return new Color(Color.Orange, 0.1f);
				case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed:
					return new Color(Color.Red,    0.1f);
				default:
					return new Color(Color.Green,  0.1f);
			}
		}

		#endregion
	}
}
