/*
 * Links a functional claim block to an area claim in MyAreaOwnershipSystem on the server, and
 * removes the block when it cannot hold one. Block events subscribed in OnAddedToContainer, plus
 * grid physics and clipboard-cut events subscribed in OnAddedToScene, drive ClaimArea and
 * ReleaseClaim. On scene add the block claims a free area, adopts a claimed area with no claimant,
 * keeps its own claim, or otherwise releases and destroys itself. m_claimingTriggered blocks
 * duplicate claim requests and is saved with the block. NotifyAreaUnclaimed plays a broadcast
 * effect and destroys the block unless a release is under way.
 */
#region Using Directives

using System;
using Medieval.Definitions;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu;
using ObjectBuilders.Components;
using Sandbox.Engine.Networking;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Localization;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Replication;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Entities.Gravity;
using VRage.Session;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.Entity.UseObject;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRage.Scene;
using MyPlanetOwnershipState = Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState;

#endregion

namespace Medieval.Entities.Components
{
	[VRage.Network.ReplicatedComponent]
	[VRage.Components.MyDependency(typeof(VRage.Game.Components.MyPositionComponentBase))]
	[VRage.Components.MyDependency(typeof(MyBuildableBlockComponent), Critical = true)]
	[VRage.Game.Components.MyComponent(typeof(ObjectBuilders.Components.MyObjectBuilder_ClaimBlockComponent))]
	public class MyClaimBlockComponent : VRage.Game.Components.MyEntityComponent, IMyEventProxy, IMyEventOwner, IMyAreaOwnershipClaimant
	{
		/// <summary>
		/// Filled in by the component system, and the Critical dependency above requires it; every
		/// handler uses it without a null check.
		/// </summary>
		[VRage.Components.Automatic]
		private readonly MyBuildableBlockComponent m_block;
		/// <summary>
		/// Optional: ClaimArea only claims when it is present, and OwnerId falls back to it.
		/// </summary>
		[VRage.Components.Automatic]
		private readonly VRage.Game.Entity.EntityComponents.MyEntityOwnershipComponent m_ownershipComponent;

		/// <summary>
		/// Taken from the session on the first scene add and kept after that.
		/// </summary>
		private MyAreaOwnershipSystem m_areaOwnershipSystem;

		/// <summary>
		/// Set when a claim is requested and cleared by a successful release, so repeated
		/// functional or scene events do not claim twice.
		/// </summary>
		private bool m_claimingTriggered;
		/// <summary>
		/// True only while ReleaseClaim runs, so NotifyAreaUnclaimed can tell a deliberate release
		/// from a lost claim.
		/// </summary>
		private bool m_releasingClaim;
		// Context menu id
		private MyDefinitionId m_contextMenuId;
		/// <summary>
		/// Name of the particle effect that CreateTaxRunoutFX plays.
		/// </summary>
		private MyStringId m_destructionParticleEffect;

		private MyClipboardComponent m_clipboardComponent;
		/// <summary>
		/// Parent grid's rigid body, watched for unanchoring. It is swapped in OnBlockMoved and
		/// dropped on removal.
		/// </summary>
		private MyGridRigidBodyComponent m_gridRigidBody;

		public override string DebugName
		{
			get
			{
				return GetType().Name;
			}
		}

		public override void Init(VRage.Game.MyEntityComponentDefinition definition)
		{
			base.Init(definition);

			// Both flags start cleared; Deserialize may later restore m_claimingTriggered.
			m_claimingTriggered = false;
			m_releasingClaim = false;

			MyClaimBlockComponentDefinition claimBlockDefinition = definition as MyClaimBlockComponentDefinition;
			m_contextMenuId = claimBlockDefinition.ContextMenuId;
			m_destructionParticleEffect = claimBlockDefinition.DestructionParticleEffect;
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			// Only the server reacts to block events, since claims are requested and released
			// there.
			if (!Sync.IsServer)
				return;

			m_block.FunctionalChanged += HandleBlockFunctionalChanged;
			m_block.BlockDestroyed += HandleBlockDestroyed;
			m_block.Deconstructed += HandleBlockDeconstructed;
			m_block.Move += OnBlockMoved;
		}

		public override void OnBeforeRemovedFromContainer()
		{
			// These handlers are removed on every machine, although only the server added them.
			m_block.FunctionalChanged -= HandleBlockFunctionalChanged;
			m_block.BlockDestroyed -= HandleBlockDestroyed;
			m_block.Deconstructed -= HandleBlockDeconstructed;
			m_block.Move -= OnBlockMoved;

			// The rigid-body handler may have been attached by OnAddedToScene or by OnBlockMoved.
			if (m_gridRigidBody != null)
			{
				m_gridRigidBody.OnPhysicsChanged -= HandlePhysicsChanged;
				m_gridRigidBody = null;
			}

			base.OnBeforeRemovedFromContainer();
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if (m_areaOwnershipSystem == null)
			{
				// somehow covers the serverside too
				m_areaOwnershipSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
			}

			if (m_areaOwnershipSystem == null)
				return;

			// OwnerId is 0 when neither the area, the ownership component nor the grid gives an
			// owner. The block then removes itself on every machine, breaking into fractured
			// pieces when the grid supports fracturing.
			if (OwnerId == 0L)
			{
				//server didnt bother removing this item, destroy ourselves
				MyGridBlockFracturingComponent parentFractureComp = Entity.Parent.Get<MyGridBlockFracturingComponent>();
				if (parentFractureComp != null)
				{
					parentFractureComp.ConvertToFracturedBlock(m_block.Block);
					parentFractureComp.ChipOffFracturedPieces(m_block.Block, null, false, out _);
				}
				else
				{
					m_block.GridData.RemoveBlock(m_block.Block);
				}

				return;
			}

			// Everything below (subscriptions and claim decisions) runs on the server only.
			if (!Sync.IsServer)
				return;

			m_clipboardComponent = MySession.Static.Components.Get<MyClipboardComponent>();
			if (m_clipboardComponent != null)
				m_clipboardComponent.OnGridCut += HandleGridCut;

			// this isn't autofilled as this component requires the physics component that
			// is added at a later point in container init, so we just handle that by hand again
			m_gridRigidBody = Entity?.Parent?.Get<MyGridRigidBodyComponent>();
			if (m_gridRigidBody != null)
				m_gridRigidBody.OnPhysicsChanged += HandlePhysicsChanged;

			// A non-functional block claims nothing here; HandleBlockFunctionalChanged claims
			// later once it becomes functional.
			if (m_block.IsFunctional == false)
				return;

			var claimPosition = Entity.PositionComp.WorldAABB.Center;
			var other = m_areaOwnershipSystem.GetAreaInfo(claimPosition);
			var marker = m_areaOwnershipSystem.GetPlanetAreaId(claimPosition);
			if (marker.HasValue == false)
				return;

			MyAreaOwnershipSystem.PlanetAreaId markerValue = marker.Value;
			var our = m_areaOwnershipSystem.GetAreaInfo(this);
			// Area free and nothing held: claim. Area claimed with no recorded claimant: adopt it.
			// Claimant is this entity: keep it. Another claimant, or we hold a claim while the
			// area here is unclaimed: release and destroy.
			bool otherClaimed = other != null && (other.State != MyPlanetOwnershipState.Unclaimed);
			bool ourClaimed = our != null && (our.State != MyPlanetOwnershipState.Unclaimed);
			if (!otherClaimed && !ourClaimed)
			{
				ClaimArea(claimPosition);
				return;
			}

			if (otherClaimed)
			{
				var claimant = m_areaOwnershipSystem.GetClaimantId(markerValue);
				// With no recorded claimant, this block registers itself without a new claim
				// request, for example after the area state was loaded.
				if (claimant == null || claimant.Value == EntityId.Null)
				{
					m_areaOwnershipSystem.TrySetClaimant(markerValue, this);
					return;
				}

				if (claimant.Value == Entity.Id)
					return;
			}

			// Reached when another entity holds this area, or when this block holds a claim
			// elsewhere while the area here is unclaimed.
			m_areaOwnershipSystem.ReleaseAreaOwnershipClaim(this);
			TriggerDestruction();
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();

			if (m_clipboardComponent != null)
			{
				m_clipboardComponent.OnGridCut -= HandleGridCut;

				m_clipboardComponent = null;
			}

			// The server-only guard matches the subscription in OnAddedToScene.
			if (Sync.IsServer && m_gridRigidBody != null)
			{
				m_gridRigidBody.OnPhysicsChanged -= HandlePhysicsChanged;
				m_gridRigidBody = null;
			}
		}

		/// <summary>
		/// called by the our destruction to release any claim before removing this from its parent
		/// </summary>
		private void ReleaseClaim()
		{
			// Does nothing when the system has no area for this claimant; m_claimingTriggered then
			// stays as it was.
			if (m_areaOwnershipSystem != null && m_areaOwnershipSystem.GetAreaInfo(this) != null)
			{
				// Held true across the release call, so NotifyAreaUnclaimed returns early if it
				// runs during it.
				m_releasingClaim = true;
				m_areaOwnershipSystem.ReleaseAreaOwnershipClaim(Entity.PositionComp.GetPosition(), this);
				// Clearing the flag lets a later functional change or scene add claim again.
				m_claimingTriggered = false;
				m_releasingClaim = false;
			}
		}

		public long OwnerId
		{
			get
			{
				{
					// Owner lookup order: the area owner at the entity position if non-zero, then
					// the ownership component's owner, then the grid's block owner if non-zero,
					// otherwise 0.
					MyPlanetAreaOwnershipComponent.AreaInfo ownerInfo = m_areaOwnershipSystem.GetAreaInfo(Entity.GetPosition());
					if (ownerInfo != null && ownerInfo.Owner != 0L)
						return ownerInfo.Owner;
				}

				// The ownership component's value is returned even when it is 0, so the grid is
				// consulted only when that component is absent.
				if (m_ownershipComponent != null)
					return m_ownershipComponent.OwnerId;

				if (Entity.Parent != null)
				{
					MyGridOwnershipComponentBase gridOwnershipComponent =
						Entity.Parent.Get<MyGridOwnershipComponentBase>();

					if (gridOwnershipComponent != null)
					{
						long blockOwnerId = gridOwnershipComponent.GetBlockOwnerId();
						if (blockOwnerId != 0L)
							return blockOwnerId;
					}
				}

				return 0L;
			}
		}

		public void NotifyAreaUnclaimed()
		{
			if (Entity == null)
				return;

			if (Entity.PositionComp == null)
				return; // We're probably shutting down the server

			if (m_releasingClaim)
				return; // we explicitly want to release the claim, do not destroy ourselves in this case

			CreateTaxRunoutFX();
			// Plays locally and is also raised as a broadcast event, so other machines show the
			// effect.
			this.RaiseEvent(x => x.CreateTaxRunoutFX);

			if (Entity.MarkedForClose || Entity.Parent == null || Entity.Parent.MarkedForClose)
				return; // Something's already destroying us, do not raise destruction event here

			TriggerDestruction();
		}

		private void TriggerDestruction()
		{
			// Same removal as the OwnerId == 0 path in OnAddedToScene: fracture when possible,
			// otherwise remove the block from the grid.
			MyGridBlockFracturingComponent parentFractureComp = Entity.Parent.Get<MyGridBlockFracturingComponent>();
			if (parentFractureComp != null)
			{
				parentFractureComp.ConvertToFracturedBlock(m_block.Block);
				parentFractureComp.ChipOffFracturedPieces(m_block.Block, null, false, out _);
			}
			else
			{
				m_block.GridData.RemoveBlock(m_block.Block);
			}
		}

		public EntityId EntityId
		{
			get
			{
				// Returns EntityId.Null once the component has no entity.
				return Entity?.Id ?? EntityId.Null;
			}
		}

		private void OnPhysicsChange(MyPhysicsComponentBase obj)
		{
			if (Entity.Parent.Physics.IsStatic)
				return;

			m_areaOwnershipSystem.ReleaseAreaOwnershipClaim(Entity.GetPosition(), this);

			obj.OnPhysicsChanged -= OnPhysicsChange;

			m_claimingTriggered = false;
		}

		[VRage.Network.Event, VRage.Network.Broadcast]
		private void CreateTaxRunoutFX()
		{
			if (Entity == null)
				return;

			if (Entity.PositionComp == null)
				return; // We may've already destroyed the entity

			Vector3D worldPosition = Entity.PositionComp.GetPosition();
			// The effect's forward axis is the negated, normalized gravity at the block. Without
			// gravity the normal falls back to Up, so forward points down. The up axis is any
			// vector perpendicular to the normal.
			Vector3 normal = MyGravityProviderSystem.CalculateNaturalGravityInPoint(worldPosition, true);
			if (Vector3.IsZero(normal))
				normal = Vector3.Up;
			else
				normal.Normalize();

			MyParticleEffect particleEffect;
			if (MyParticlesManager.TryCreateParticleEffect(m_destructionParticleEffect.ToString(), out particleEffect))
			{
				particleEffect.WorldMatrix = MatrixD.CreateWorld(worldPosition, -normal, Vector3.CalculatePerpendicularVector(normal));
			}
		}

		public override bool IsSerialized
		{
			get
			{
				return true;
			}
		}

		public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			ObjectBuilders.Components.MyObjectBuilder_ClaimBlockComponent builder = base.Serialize(copy) as
				ObjectBuilders.Components.MyObjectBuilder_ClaimBlockComponent;

			// The flag is written only for real saves, not for copies.
			if (!copy)
			{
				builder.ClaimingTriggered = m_claimingTriggered;
			}

			return builder;
		}

		public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			ObjectBuilders.Components.MyObjectBuilder_ClaimBlockComponent claimBlockBuilder = builder as
				ObjectBuilders.Components.MyObjectBuilder_ClaimBlockComponent;

			// A block loaded with the flag set skips ClaimArea requests until ReleaseClaim clears
			// it.
			m_claimingTriggered = claimBlockBuilder.ClaimingTriggered;
		}

		internal void ClaimArea(Vector3D claimPosition)
		{
			if (!Sync.IsServer)
				return;

			if (m_claimingTriggered)
				return;

			m_claimingTriggered = true;

			// The flag is already set, so a call that claims nothing here still blocks later
			// calls.
			if (m_ownershipComponent != null && m_areaOwnershipSystem != null)
			{
				m_areaOwnershipSystem.ClaimAreaOwnership(claimPosition, this);
			}

			return;
		}
		/// <summary>
		/// called when our block or parent grid is removed from our current grid (and may be added to a new one)
		/// this is called before itys added to the new grid, so if you want to do anything here then this
		/// might not be what you're looking for
		/// </summary>
		private void OnBlockMoved(MyBlockComponent block, MyGridDataComponent newGridData)
		{
			// Stop watching the old grid's physics before switching to the new grid.
			if (m_gridRigidBody != null)
			{
				m_gridRigidBody.OnPhysicsChanged -= HandlePhysicsChanged;
				m_gridRigidBody = null;
			}

			// this is called before the grid data is assigned
			// so we're getting our new parents grid this way instead
			m_gridRigidBody = newGridData.Entity.Get<MyGridRigidBodyComponent>();
			if (m_gridRigidBody != null)
			{
				// On a static grid the block watches for later unanchoring; on a dynamic grid it
				// gives up its claim right away.
				if (m_gridRigidBody.IsStatic)
				{
					m_gridRigidBody.OnPhysicsChanged += HandlePhysicsChanged;
				}
				else
				{
					ReleaseClaim();
				}
			}
		}

		private void HandleGridCut(MyEntity cutGrid)
		{
			if (Entity?.Parent != cutGrid)
				return; // not our grid

			// any claim is released as the parent grid may otherwise not longer be
			// found before it gets destroyed
			ReleaseClaim();
		}

		private void HandlePhysicsChanged(MyPhysicsComponentBase obj)
		{
			// our grid may now have been unanchored and needs to lose its claim
			if (!obj.IsStatic)
			{
				ReleaseClaim();
			}
		}

		private void HandleBlockDeconstructed()
		{
			ReleaseClaim();
		}

		private void HandleBlockDestroyed()
		{
			ReleaseClaim();
		}

		private void HandleBlockFunctionalChanged(bool functional)
		{
			if (functional)
			{
				Vector3D claimPosition = Entity.PositionComp.GetPosition();
				// Claims only if the area at the block is free; otherwise the block stays
				// unclaimed without destroying itself.
				if (m_areaOwnershipSystem.IsAreaFreeForClaim(claimPosition))
				{
					ClaimArea(claimPosition);
				}
			}
			else
			{
				// Losing functionality releases the claim but leaves the block in place.
				ReleaseClaim();
			}
		}

		public void OpenContextMenu(MyEntity character)
		{
			// The menu is chosen by the subtype of the context menu id from the definition.
			MyContextMenuScreen.OpenMenu(Entity, m_contextMenuId.SubtypeId.String);
		}
	}
}
