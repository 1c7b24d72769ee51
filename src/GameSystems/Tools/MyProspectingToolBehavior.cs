/*
 * Gives a hand tool that points its holder toward nearby ore. On Activate it resolves the holder's
 * identity and the closest planet, then runs SearchOre on a parallel worker. SearchOre picks the
 * first deposit within MaxSearchDistance whose material is supported and which still holds at
 * least 5% of its initial amount. OnSearchCompleted returns the deposit helper to the planet's
 * pool and ignores searches that are no longer current. It then posts a found or not-found
 * notification. If the definition names a waypoint, it also registers the tool as a waypoint
 * provider and starts UpdateInfo, which keeps a flat direction to the deposit that the crosshair
 * turns into a compass-style icon relative to where the holder faces. The tool never starts an
 * action or hits.
 */
using System.Collections.Generic;
using Medieval.Definitions.GUI;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Mining;
using Medieval.ObjectBuilders.Definitions.Tools;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.GUI.Crosshair;
using VRage.ObjectBuilders;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using VRage.ParallelWorkers;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof (MyObjectBuilder_ProspectingToolBehaviorDefinition), true)]
	public class MyProspectingToolBehavior : MyToolBehaviorBase, IMyWaypointProvider
	{
		/// <summary>
		/// m_destination is the deposit's world center. m_directionToTarget stays zero until
		/// UpdateInfo runs, which keeps the crosshair icon hidden.
		/// </summary>
		private Vector3D m_destination = Vector3D.Zero;
		private Vector3D m_directionToTarget = Vector3D.Zero;
		private MyWaypoint m_waypoint;
		private MyPlanet m_observedPlanet;
		/// <summary>
		/// The holder's identity id. It is used as the waypoint owner and as the only player
		/// GetWaypoints answers.
		/// </summary>
		private long m_holderId;
		/// <summary>
		/// Marks the newest search. Deactivate clears it, so a search that finishes later is
		/// discarded.
		/// </summary>
		private SearchWork m_activeSearch;

		/// <summary>
		/// Is null if the behavior was built from a definition of another type.
		/// </summary>
		private new MyProspectingToolBehaviorDefinition Definition => base.Definition as MyProspectingToolBehaviorDefinition;

		public override void Activate()
		{
			base.Activate();

			MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(Holder);
			// Without an identity or a planet, no search is started.
			if (identity == null)
				return;
			m_holderId = identity.Id;

			m_observedPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(Holder.PositionComp.GetPosition());
			if (m_observedPlanet == null)
				return;

			// Reuses a pooled helper from the planet component when present; otherwise a fresh
			// helper is built for this search only.
			MyOreDepositHelper depositHelper = null;
			var planetDepositHelperComponent = m_observedPlanet.Components.Get<MyPlanetDepositHelperComponent>();
			if (planetDepositHelperComponent != null)
				depositHelper = planetDepositHelperComponent.GetDepositHelper();
			else
				depositHelper = new MyOreDepositHelper(m_observedPlanet);

			SearchWork searchWork = new SearchWork()
			{
				DepositHelper = depositHelper,
				Position = Holder.PositionComp.GetPosition(),
				Radius = Definition.MaxSearchDistance,
				ValidMaterials = new HashSet<MyDefinitionId>(Definition.SupportedVoxelMaterials)
			};

			m_activeSearch = searchWork;
			// SearchOre does the work on a worker, and OnSearchCompleted receives the same
			// SearchWork afterward.
			VRage.ParallelWorkers.Workers.Do(searchWork, SearchOre, OnSearchCompleted, null, 1);
		}

		/// <summary>
		/// Stops at the first qualifying deposit in the order GetDepositsInRange yields them.
		/// Deposit stays null if none qualifies.
		/// </summary>
		void SearchOre(SearchWork searchWork)
		{
			foreach (var deposit in searchWork.DepositHelper.GetDepositsInRange(searchWork.Position, searchWork.Radius))
			{
				if (searchWork.ValidMaterials.Contains(deposit.VoxelMaterial.Id))
				{
					// Example: 30 of an initial 200 gives 0.15, which passes; 8 of 200 gives 0.04,
					// which is skipped.
					float weight = deposit.GetCurrentMaterialCount() / (float)deposit.GetInitialMaterialCount();
					if (weight >= 0.05f)
					{
						searchWork.Deposit = deposit;
						break;
					}
				}
			}
		}
		
		void OnSearchCompleted(SearchWork searchWork)
		{
			// The helper goes back to the pool before the stale check, so stale searches also
			// return it.
			var planetDepositHelperComponent = m_observedPlanet.Components.Get<MyPlanetDepositHelperComponent>();
			if (planetDepositHelperComponent != null)
				planetDepositHelperComponent.EnqueueDepositHelper(searchWork.DepositHelper);

			if (searchWork != m_activeSearch)
				return;

			if (searchWork == null || searchWork.Deposit == null)
			{
				MyHud.Notifications.Add(new MyHudNotificationDebug(
					MyTexts.GetString(MyMedievalTexts.Notification_ProspectingTool_NoResources),
					depthLevel: MyNotificationLevel.Automated));
				return;
			}

			MyHud.Notifications.Add(new MyHudNotificationDebug(
					string.Format(
						MyTexts.GetString(MyMedievalTexts.Notification_ProspectingTool_ResourceFound),
						searchWork.Deposit.VoxelMaterial.DisplayNameText), 
					depthLevel: MyNotificationLevel.Automated));

			m_destination = searchWork.Deposit.GetWorldCenter();

			var definition = Definition;
			// Without a waypoint definition, UpdateInfo is never registered, so
			// m_directionToTarget stays zero and no direction icon appears.
			if (definition != null && definition.WaypointDefinition != null)
			{
				m_observedPlanet.Components.Get<MyPlanetaryWaypointComponent>()
					.AddWaypointProvider(this);

				MyUpdateComponent.Static.AddForUpdate(UpdateInfo, 200);

				var pwd = MyDefinitionManager.Get<MyWaypointDefinition>(definition.WaypointDefinition.Value);
				m_waypoint = new MyWaypoint("", pwd);
				m_waypoint.Owner = m_holderId;
				m_waypoint.Position = m_destination;
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();

			m_activeSearch = null;
			// Removal runs even if UpdateInfo was never added.
			MyUpdateComponent.Static.RemoveFromUpdate(UpdateInfo);
			if (m_observedPlanet != null)
				m_observedPlanet.Components.Get<MyPlanetaryWaypointComponent>()
					.RemoveWaypointProvider(this);
		}

		private void UpdateInfo(long deltaFrames)
		{
			Vector3D planetPosition = m_observedPlanet.PositionComp.GetPosition();
			Vector3D myPosition = Holder.PositionComp.GetPosition();

			Vector3D directionFromPlanetToPlayer = Vector3D.Normalize(myPosition - planetPosition);

			// The plane passes through the holder and is perpendicular to the line from the planet
			// center, so projecting the destination drops its height difference and leaves a
			// ground-level heading.
			PlaneD tangentPlaneOfPlayerFacingPlanet =
				new PlaneD(myPosition, directionFromPlanetToPlayer); //cast a tangent plane relative to player and the planet

			Vector3D destinationFlatDir = tangentPlaneOfPlayerFacingPlanet.ProjectPoint(ref m_destination) - myPosition;
			destinationFlatDir.Normalize();

			m_directionToTarget = destinationFlatDir;
		}

		/// <summary>
		/// Thresholds of ±0.334 on each axis. Example: north 0.7 and east 0.5 give North|East;
		/// north 0.2 and east -0.9 give West only; values inside ±0.334 on both give None.
		/// </summary>
		protected CardinalDirections GetDirection(double northDot, double eastDot)
		{
			CardinalDirections dir = CardinalDirections.None;

			if (northDot >= 0.334f)
				dir |= CardinalDirections.North;
			else if (northDot <= -0.334f)
				dir |= CardinalDirections.South;

			if (eastDot >= 0.334f)
				dir |= CardinalDirections.East;
			else if (eastDot <= -0.334f)
				dir |= CardinalDirections.West;

			return dir;
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			if (Vector3D.IsZero(m_directionToTarget))
				yield break;

			// Dots against the holder's forward and right axes, so North means ahead of the holder
			// rather than the planet's north.
			double deltaFront = Holder.WorldMatrix.Forward.Dot(m_directionToTarget);
			double deltaRight = Holder.WorldMatrix.Right.Dot(m_directionToTarget);

			CardinalDirections dir = GetDirection(deltaFront, deltaRight);
			if (dir == CardinalDirections.None)
			{
				yield break;
			}
			// The icon name is built from the enum's string form of the combined flags.
			string iconName = "TreasureMap_" + dir.ToString();
			var info = new MyCrosshairIconInfo(MyStringHash.GetOrCompute(iconName), MyCrosshairIconInfo.IconPosition.Center, 1.0f, 1.0f);
			info.CrosshairVisibilityFlags = 0;
			yield return info;
		}

		/// <summary>
		/// Only the holder's own id gets the waypoint; location and range are ignored.
		/// </summary>
		public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
		{
			if (player != m_holderId)
				yield break;

			yield return m_waypoint;
		}

		/// <summary>
		/// Never validates a target, so the tool takes no action and Hit stays empty.
		/// </summary>
		protected override bool ValidateTarget()
		{
			return false;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			return false;
		}

		protected override void Hit()
		{
		}

		/// <summary>
		/// Carries the search inputs to the worker and brings the found Deposit back to
		/// OnSearchCompleted.
		/// </summary>
		class SearchWork
		{
			public MyOreDepositHelper DepositHelper { get; set; }
			public Vector3D Position { get; set; }
			public float Radius { get; set; }
			public HashSet<MyDefinitionId> ValidMaterials { get; set; }
			public MyOreDeposit Deposit { get; set; }
		}
	}
}
