/*
 * Ties a block to a survival blueprint building group and shows a waypoint at that group's nearest
 * unfinished block. The group is stored only as an id and is looked up in the scene on every
 * access. Only the server sets the id; it then broadcasts the id to clients, and the id is also
 * saved and restored through serialization. Death and Deconstruct events on the event bus, and
 * being picked up, all cancel the group. On the server the local player's waypoint is computed
 * directly, while a client asks the server for the nearest block and shows the cached reply.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components.Blocks;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Definitions;
using Medieval.Definitions.GUI;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Scene;
using VRage.Serialization;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Blocks
{
	[MyComponent(typeof(MyObjectBuilder_BlueprintControlBlockComponent))]
	[MyDependency(typeof(MyComponentEventBus))]
	[ReplicatedComponent]
	public class MyBlueprintControlBlockComponent : MyEntityComponent, IMyPickupListener, IMyWaypointProvider
	{
		/// <summary>
		/// Injected bus; OnAddedToScene and OnRemovedFromScene attach and detach the Death and
		/// Deconstruct listeners on it.
		/// </summary>
		[Automatic]
		private readonly MyComponentEventBus m_eventBus = null!;

		public struct BlueprintProgress
		{
			public MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor Blueprint { get; internal set; }
			public float Progress { get; internal set; }
			public IReadOnlyDictionary<MyDefinitionId, int> MissingResources { get; internal set; }

			public BlueprintProgress(MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor blueprint, IReadOnlyDictionary<MyDefinitionId, int> missingResources, float progress)
			{
				Blueprint = blueprint;
				MissingResources = missingResources;
				Progress = progress;
			}
		}

		/// <summary>
		/// A default value means no group; because Group resolves this id each time, Group returns
		/// null once the group leaves the scene.
		/// </summary>
		private GroupId m_activeBlueprintGroupId;

		public MySurvivalBlueprintBuildingGroup? Group
		{
			get
			{
				if (Scene.TryGetGroup(m_activeBlueprintGroupId, out MySurvivalBlueprintBuildingGroup group))
					return group;
				return null;
			}
			set
			{
				// Passing null stores the default id; clients receive the new id through
				// SyncGroupId_Client.
				if (!Sync.IsServer)
					throw new InvalidOperationException($"This method cannot be called on client.");

				m_activeBlueprintGroupId = value?.Id ?? default;
				MyMultiplayer.RaiseEvent(this, x => x.SyncGroupId_Client, m_activeBlueprintGroupId);
			}
		}

		public BlueprintProgress Progress
		{
			get
			{
				// With no group this returns default: a null descriptor, null missing resources
				// and zero progress.
				if (Group == null)
					return default;

				return new BlueprintProgress(Group.Descriptor, Group.Resources.MissingResources, Group.Resources.Progress);
			}
		}

		public bool IsValid
		{
			get
			{
				// The group is invalid when it is missing, has no components, or has any member
				// entity marked for close; GetWaypoints yields nothing in those cases.
				if (Group == null || Group.Components == null || Group.Components.Count == 0)
					return false;

				foreach (var component in Group.Components)
				{
					if (component.Entity.MarkedForClose)
						return false;
				}

				return true;
			}
		}

		public override void OnAddedToScene()
		{
			var waypointDefinition = MyDefinitionManager.Get<MyWaypointDefinition>(MyStringHash.GetOrCompute("Blueprint"), false);
			m_waypoint = new MyWaypoint("", waypointDefinition);
			// The planet is chosen once, from the block's position when it is added to the scene,
			// and the same instance is used for removal.
			m_observedPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(Entity.PositionComp.GetPosition());
			m_observedPlanet?.Components?.Get<MyPlanetaryWaypointComponent>()?.AddWaypointProvider(this);
			m_eventBus?.AddListener("Death", OnBlockDestroyed);
			m_eventBus?.AddListener("Deconstruct", OnBlockDestroyed);
			base.OnAddedToScene();
		}

		public override void OnRemovedFromScene()
		{
			if (m_observedPlanet != null)
			{
				m_observedPlanet.Components?.Get<MyPlanetaryWaypointComponent>()?.RemoveWaypointProvider(this);
				m_observedPlanet = null;
			}

			m_eventBus?.RemoveListener("Death", OnBlockDestroyed);
			m_eventBus?.RemoveListener("Deconstruct", OnBlockDestroyed);

			base.OnRemovedFromScene();
		}

		public void Cancel()
		{
			Group?.RequestCancel();
		}

		public void AdvanceLayer()
		{
			Group?.RequestNextLayer(skip: true);
		}

		public override bool IsSerialized => true;

		/// <summary>
		/// The explicit cast throws if a builder of another type is passed.
		/// </summary>
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			var objBuilder = (MyObjectBuilder_BlueprintControlBlockComponent)builder;
			base.Deserialize(builder);
			m_activeBlueprintGroupId = (GroupId)objBuilder.BlueprintGroupId;
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var objBuilder = (MyObjectBuilder_BlueprintControlBlockComponent)base.Serialize(copy);
			objBuilder.BlueprintGroupId = m_activeBlueprintGroupId.Value;
			return objBuilder;
		}

		[Event, Reliable, Broadcast]
		private void SyncGroupId_Client(GroupId groupId)
		{
			m_activeBlueprintGroupId = groupId;
		}

		/// <summary>
		/// The event argument is ignored; both Death and Deconstruct simply cancel the group.
		/// </summary>
		private void OnBlockDestroyed(string obj)
		{
			Cancel();
		}

		/// <inheritdoc cref="IMyPickupListener.OnPickedUp(MyInventoryBase)"/>
		public void OnPickedUp(MyInventoryBase targetInventory)
		{
			Cancel();
		}

		/// <summary>
		/// Compares squared distances, so no square roots are needed: blocks 3 and 5 units away
		/// give 9 and 25, and the first is kept. Blocks that cannot be resolved are skipped, and
		/// Vector3D.Zero is returned when nothing resolves, which RequestNearestBlock treats as no
		/// block.
		/// </summary>
		private Vector3D GetNearestBlockPosition(Vector3D position)
		{
			if (Group == null) return Vector3D.Zero;

			var result = (Vector3D)Vector3.Zero;
			var minDist = double.MaxValue;

			foreach (var absoluteId in Group.CurrentUnfinishedBlocks)
			{
				if(absoluteId.TryGetGridBlock(Scene, out var gridDataComponent, out var block))
				{
					var transform = gridDataComponent.GetBlockWorldMatrix(block);
					var blockCenter = Vector3D.Transform(block.Model.BoundingBox.Center, ref transform);
					var dist = Vector3D.DistanceSquared(blockCenter, position);

					if (dist < minDist)
					{
						result = blockCenter;
						minDist = dist;
					}
				}
			}
			return result;
		}

		[Event, Server, Reliable]
		private void RequestNearestBlock()
		{
			// The position comes from the entity the requesting player controls, and the reply
			// goes only to that sender; it carries null when no block was found.
			var sender = MyPlayers.Static.GetPlayer(MyEventContext.Current.Sender);
			if (sender == null || sender.ControlledEntity == null)
				return;
			var position = sender.ControlledEntity.GetPosition();

			var nearest = GetNearestBlockPosition(position);
			if (!Vector3D.IsZero(nearest))
				MyMultiplayer.RaiseEvent(this, x => x.HandleNearestBlockResponse, (SerializableVector3D?)nearest, MyEventContext.Current.Sender);
			else
				MyMultiplayer.RaiseEvent(this, x => x.HandleNearestBlockResponse, (SerializableVector3D?)null, MyEventContext.Current.Sender);
		}

		[Event, Reliable, Client]
		private void HandleNearestBlockResponse([Nullable]SerializableVector3D? nearestBlock)
		{
			// GetWaypoints reads this cached value on its next call, so the shown position can lag
			// one request behind.
			m_waypointPosition = nearestBlock;
		}

		private Vector3D m_lastRequestPosition = Vector3D.Zero;
		private MyWaypoint m_waypoint = null!;
		private MyPlanet m_observedPlanet = null!;
		private Vector3D? m_waypointPosition = null;

		/// <summary>
		/// On the server a waypoint is produced only for the local player, placed at the block
		/// nearest the active camera. On a client a new request is sent once the character has
		/// moved more than 1 unit since the last one: moving 0.8 gives 0.64 and sends nothing,
		/// while moving 1.5 gives 2.25 and sends a request. The single m_waypoint instance is
		/// reused and overwritten on every yield.
		/// </summary>
		public IEnumerable<MyWaypoint> GetWaypoints(long playerIdentityId, Vector3D location, double range)
		{
			if (!IsValid)
				yield break;

			if (Sync.IsServer && MySession.Static.LocalIdentityId == playerIdentityId)
			{
				var cameraPosition = MyCameraComponent.ActiveCamera.GetPosition();

				var nearestBlock = GetNearestBlockPosition(cameraPosition);
				m_waypoint.Owner = playerIdentityId;
				m_waypoint.Position = nearestBlock;
				yield return m_waypoint;
			}

			if (!Sync.IsServer)
			{
				var localPlayerPos = MySession.Static.LocalCharacter.GetPosition();
				if (Vector3D.DistanceSquared(m_lastRequestPosition, localPlayerPos) > 1.0)
				{
					MyMultiplayer.RaiseEvent(this, x => x.RequestNearestBlock);
					m_lastRequestPosition = localPlayerPos;
				}

				if(m_waypointPosition != null)
				{
					m_waypoint.Owner = playerIdentityId;
					m_waypoint.Position = m_waypointPosition.Value;
					yield return m_waypoint;
				}
			}
		}
	}
}
