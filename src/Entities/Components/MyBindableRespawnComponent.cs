/*
 * Lets a respawn point be bound to one identity at a time and keeps that binding in sync between
 * server and clients. Bind and unbind requests travel as a server event; it clears any other point
 * bound to the same identity, swaps the bound id and raises the static bound and lost events.
 * While bound, the component publishes an owner-only waypoint on the nearest planet that follows
 * the entity. On non-dedicated machines it also draws the owner's name when the camera is close.
 * When the entity is destroyed, the server tells the bound player's client that the respawn was
 * lost.
 */
using Medieval.Definitions.GUI;
using Medieval.ObjectBuilders.Session;
using Medieval.Players;
using ObjectBuilders.Components;
using Sandbox.Engine.Platform;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using Sandbox.Engine.Multiplayer;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_BindableRespawnComponent))]
	[ReplicatedComponent]
	public class MyBindableRespawnComponent : MyOwnedRespawnComponent<MyBindableRespawnLocation>, IMyEventProxy, IMyWaypointProvider
    {
		public static event RespawnBoundDelegate OnRespawnBound;

		public static event RespawnBoundDelegate OnRespawnLost;

		/// <summary>
		/// Called with the new bound id after each change made through the BoundId setter.
		/// </summary>
		public Action<long> BoundIdChanged;

		private MyWaypoint m_waypoint;

		/// <summary>
		/// Last value applied through the setter; the getter falls back to it only when there is no
		/// location.
		/// </summary>
		private long m_boundId;

		public virtual long BoundId
		{
			get
			{
				if (this.Location != null)
				{
					MyBindableRespawnLocation location = this.Location;
					return location.BoundId;
				}
				return this.m_boundId;
			}
			protected set
			{
				// Compares with the cached field, not the location, so a location already holding
				// a value still goes through the setter once.
				if (this.m_boundId == value)
				{
					return;
				}
				this.Location.BoundId = value;
				// Must run before the field is overwritten, since it needs the old id to decide
				// between adding, replacing and removing the waypoint.
				this.UpdateWaypointTracking(this.m_boundId, value);
				this.m_boundId = value;
				this.RaiseBoundIdChanged();
			}
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			base.Entity.Components.Get<MyBlockComponent>();  
			// Loads the saved binding from the location through the setter, so the waypoint and
			// change callback follow it.
			this.BoundId = this.Location.BoundId;
			// Dedicated servers draw nothing, so the name label is only scheduled on other
			// machines.
			if (this.BoundId != 0 && !Game.IsDedicated)
			{
				base.RemoveFixedUpdate(new MyFixedUpdate(this.Draw));
				base.AddFixedUpdate(new MyFixedUpdate(this.Draw), new int?(1));
			}
			this.UpdateWaypointTracking(0, this.BoundId);
			base.Entity.PositionComp.OnPositionChanged += new Action<MyPositionComponentBase>(this.PositionComp_OnPositionChanged);
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();
			this.UpdateWaypointTracking(this.BoundId, 0);
			base.Entity.PositionComp.OnPositionChanged -= new Action<MyPositionComponentBase>(this.PositionComp_OnPositionChanged);
		}

		private void PositionComp_OnPositionChanged(MyPositionComponentBase obj)
		{
			// Nothing to move while unbound.
			if (this.m_waypoint == null)
			{
				return;
			}
			Vector3D position = obj.GetPosition();
			MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (closestPlanet == null)
			{
				this.m_waypoint.Position = position;
				return;
			}
			Vector3D up = Vector3D.Normalize(position - closestPlanet.PositionComp.GetPosition());
			// Uses the same 0.3 lift along the planet's up direction as when the waypoint is
			// created, so the marker sits just above the entity.
			this.m_waypoint.Position = position + 0.3f * up;
		}

		internal void RaiseBoundIdChanged()
		{
			if (this.BoundIdChanged != null)
			{
				this.BoundIdChanged(this.BoundId);
			}
		}

		public void RequestBindRespawn(long identityId)
		{
			if (this.Container.Get<MyEntityOwnershipComponent>() == null)
			{
				return;
			}
			// Nothing is sent when the identity is already bound here or the location does not
			// count it as friendly to its owner.
			if (this.Location.BoundId != identityId && this.Location.IsOwnedByFriendlyOwner(identityId))
			{
				this.RaiseEvent(x => new Action<long, bool>(x.BindRespawn_Implementation), identityId, true);
			}
		}

		public void UnbindRespawn(bool notify = true)
		{
			if (!Sync.IsServer)
			{
				return;
			}
			// Only the server unbinds; identity 0 means no binding.
			this.RaiseEvent(x => new Action<long, bool>(x.BindRespawn_Implementation), 0L, notify);
		}

		[Event(null, 161)]
		[Reliable]
		[Server]
		[Broadcast]
		private void BindRespawn_Implementation(long identityId = 0, bool notify = true)
		{
			// Keeps one bound point per identity. Every other location bound to the new identity
			// is cleared: through its component when that is loaded in the scene, without a lost
			// notification, or directly on the location otherwise.
			if (Sync.IsServer && identityId != 0)
			{
				MyMedievalRespawnComponent myMedievalRespawnComponent;
				if (MySession.Static.Components.TryGet<MyMedievalRespawnComponent>(out myMedievalRespawnComponent))
				{
					foreach (MyTuple<UniformRespawnProviderId, MyBindableRespawnLocation> respawn in myMedievalRespawnComponent.GetRespawns<MyBindableRespawnLocation>())
					{
						if (respawn.Item2.BoundId != identityId)
						{
							continue;
						}
						MyBindableRespawnComponent myBindableRespawnComponent = null;
						if (base.Scene.TryGetComponent<MyBindableRespawnComponent>(respawn.Item2.EntityId, out myBindableRespawnComponent))
						{
							myBindableRespawnComponent.UnbindRespawn(false);
						}
						else
						{
							respawn.Item2.BoundId = 0;
						}
					}
				}
			}
			// The old id is kept so the lost event can name the replaced identity; for example,
			// rebinding from 12 to 34 raises lost for 12, then bound for 34.
			long boundId = this.BoundId;
			this.BoundId = identityId;
			if (notify && boundId != 0)
			{
				RespawnBoundDelegate onRespawnLost = MyBindableRespawnComponent.OnRespawnLost;
				if (onRespawnLost != null)
				{
					onRespawnLost(boundId, this);
				}
			}
			if (this.BoundId != 0)
			{
				RespawnBoundDelegate respawnBoundDelegate = MyBindableRespawnComponent.OnRespawnBound;
				if (respawnBoundDelegate != null)
				{
					respawnBoundDelegate(this.BoundId, this);
				}
			}
			if (!Game.IsDedicated)
			{
				base.RemoveFixedUpdate(new MyFixedUpdate(this.Draw));
				base.AddFixedUpdate(new MyFixedUpdate(this.Draw), new int?(1));
			}
		}

		[Event(null, 199)]
		[Client]
		[Reliable]
		private void NotifyRespawnLost(long oldIdentityId)
		{
			RespawnBoundDelegate onRespawnLost = MyBindableRespawnComponent.OnRespawnLost;
			if (onRespawnLost != null)
			{
				onRespawnLost(oldIdentityId, this);
			}
		}

		protected override void OnDestroyed(string evt)
		{
			base.OnDestroyed(evt);
			// Only the server notifies, and only when something was bound.
			if (!Sync.IsServer || this.BoundId == 0)
			{
				return;
			}
			MyIdentity identity = MyIdentities.Static.GetIdentity(this.BoundId);
			MyPlayer player = (identity != null ? MyPlayers.Static.GetPlayer(identity) : null);
			MyNetworkClient myNetworkClient = null;
			// The notice goes only to that player's endpoint, and only if the player is connected.
			if (player != null && Sync.Clients.TryGetClient(player.Id.SteamId, out myNetworkClient))
			{
				this.RaiseEvent(x => new Action<long>(x.NotifyRespawnLost), player.Identity.Id, (EndpointId)player);
			}
		}

		[FixedUpdate(false, -1)]
		private void Draw()
		{
			MyIdentity identity;
			// Draw removes itself when there is nothing to show, so it keeps running only while
			// bound and with a camera.
			if (MySector.ActiveCamera == null || base.Entity == null || this.BoundId == 0)
			{
				base.RemoveFixedUpdate(new MyFixedUpdate(this.Draw));
				return;
			}
			identity = MyIdentities.Static.GetIdentity(this.BoundId);
			if (identity == null)
			{
				base.RemoveFixedUpdate(new MyFixedUpdate(this.Draw));
				return;
			}
			Vector3D position = base.Entity.GetPosition();
			float distanceSquared = (float)(MySector.ActiveCamera.GetPosition() - position).LengthSquared();
			// Scale falls with squared distance: at 2 units away the squared distance is 4 and the
			// scale 0.5. The text appears only within 3 units, where the squared distance is under
			// 9.
			float textScale = 2f / distanceSquared;
			if (distanceSquared < 9f)
			{
				MyRenderProxy.DebugDrawText3D(position, MyTexts.GetString(MyMedievalTexts.Bed_Ownership, identity.DisplayName), Color.Orange, textScale, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, -1, false, default(SpriteBatchMode));
			}
		}

		private void UpdateWaypointTracking(long oldIdentityId, long identityId)
		{
			if (oldIdentityId == identityId)
			{
				return;
			}
			Vector3D position = base.Entity.PositionComp.GetPosition();
			// Without a planet or its waypoint component, the current waypoint is left as it is.
			MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
			if (closestPlanet == null)
			{
				return;
			}
			MyPlanetaryWaypointComponent myPlanetaryWaypointComponent = closestPlanet.Components.Get<MyPlanetaryWaypointComponent>();
			if (myPlanetaryWaypointComponent == null)
			{
				return;
			}
			// A new waypoint object is made for each new identity, owned by it, from the
			// definition named Bed.
			if (identityId != 0)
			{
				MyWaypointDefinition myWaypointDefinition = MyDefinitionManager.Get<MyWaypointDefinition>(MyStringHash.GetOrCompute("Bed"), false);
				Vector3D up = Vector3D.Normalize(position - closestPlanet.PositionComp.GetPosition());
				this.m_waypoint = new MyWaypoint("", myWaypointDefinition)
				{
					Position = position + 0.3f * up,
					Owner = identityId
				};
			}
			else
			{
				this.m_waypoint = null;
			}
			if (this.m_waypoint == null)
			{
				myPlanetaryWaypointComponent.RemoveWaypointProvider(this);
				return;
			}
			// The provider is registered only on the change from unbound; later changes just swap
			// the waypoint it returns.
			if (oldIdentityId == 0)
			{
				myPlanetaryWaypointComponent.AddWaypointProvider(this);
			}
		}

		public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
		{
            // Yields the waypoint only to the owner, and only when a local character exists.
            if (this.OwnerComp == null || MySession.Static.LocalCharacter == null || this.OwnerComp.OwnerId != player)
                yield break;
			yield return this.m_waypoint;
		}

		public delegate void RespawnBoundDelegate(long identityId, MyBindableRespawnComponent bindableComponent);
    }
}
