/*
 * Implements a hand-held digging tool that removes voxel terrain with the primary action and adds
 * it back with the secondary action. Hit runs on each peer that simulates the swing and routes to
 * PrimaryAction or SecondaryAction. Only the holder's own machine converts the hit point to
 * voxel-storage coordinates and sends DoOperationServer. The server checks the sender, mining
 * permission and reach, edits the voxel storage, credits mined items or charges fill items, then
 * broadcasts DoOperationClient so every peer repeats the same edit. A periodic ValidateVoxel
 * update keeps m_shovelFailReason current; that field drives the crosshair icons and hint texts
 * and can block filling. All voxel reads and writes share one static StorageData buffer.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Definitions;
using Sandbox.Definitions.Equipment;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Definitions;
using VRage.Definitions.Engine;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Voxels;
using VRage.GUI.Crosshair;
using VRage.Profiler;
using Medieval.Constants;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components.Combat;
using Medieval.Entities.Components.Shovel;
using VRage.Engine;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Scene;
using VRage.Systems;
using VRage.Utils;
using VRage.Voxels;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.Tools
{
	/// <summary>
	/// Behavior attached to a held digger item. The static RPC handlers have no instance of their
	/// own, so they find it through the acting character's MyCharacterHandItemsComponent.
	/// </summary>
	[StaticEventOwner]
	[MyHandItemBehavior(typeof(MyObjectBuilder_DiggerToolBehaviorDefinition), true)]
	public class MyDiggerToolBehavior : MyToolBehaviorBase
	{
		/// <summary>
		/// Request sent from the holder to the server. Position is in storage-corner-local metres
		/// as produced by CalculateCoords, and the server converts it back to world space.
		/// IgnorePlanes comes from the caller's Modified state and makes the server skip the
		/// landscaping plane.
		/// </summary>
		[RpcSerializable]
		private struct OperationServer
		{
			public bool Fill;

			public bool IgnorePlanes;

			public long AgentId;

			public long TargetId;

			public Vector3 Position;

			/// <summary>
			/// CreateFill and CreateCut differ only in the Fill flag, which selects DoFillInServer
			/// or DoCutOutServer on the server.
			/// </summary>
			public static OperationServer CreateFill(long agentId, long targetId, Vector3 position, bool ignorePlanes)
			{
				OperationServer result = default(OperationServer);
				result.IgnorePlanes = ignorePlanes;
				result.Fill = true;
				result.AgentId = agentId;
				result.TargetId = targetId;
				result.Position = position;
				return result;
			}

			public static OperationServer CreateCut(long agentId, long targetId, Vector3 position, bool ignorePlanes)
			{
				OperationServer result = default(OperationServer);
				result.IgnorePlanes = ignorePlanes;
				result.Fill = false;
				result.AgentId = agentId;
				result.TargetId = targetId;
				result.Position = position;
				return result;
			}
		}

		/// <summary>
		/// Broadcast after a successful server fill. It carries the radius, material and plane the
		/// server used, so clients repeat exactly that edit without consulting their own definition
		/// or landscaping system.
		/// </summary>
		[RpcSerializable]
		private struct OperationFillClient
		{
			public long TargetId;

			public Vector3 Position;

			public float Radius;

			public Plane? Plane;

			public byte Material;

			public static OperationFillClient Create(ref OperationServer srv, float radius, byte material, Plane? plane)
			{
				OperationFillClient result = default(OperationFillClient);
				result.TargetId = srv.TargetId;
				result.Position = srv.Position;
				result.Radius = radius;
				result.Material = material;
				result.Plane = plane;
				return result;
			}
		}

		/// <summary>
		/// Cut counterpart of OperationFillClient. It has no material because cutting only lowers
		/// content and leaves materials unchanged.
		/// </summary>
		[RpcSerializable]
		private struct OperationCutClient
		{
			public long TargetId;

			public Vector3 Position;

			public float Radius;

			public Plane? Plane;

			public static OperationCutClient Create(ref OperationServer srv, float radius, Plane? plane)
			{
				OperationCutClient result = default(OperationCutClient);
				result.TargetId = srv.TargetId;
				result.Position = srv.Position;
				result.Radius = radius;
				result.Plane = plane;
				return result;
			}
		}

		/// <summary>
		/// Maps a voxel material index to a mining entry. A material with no entry cannot be dug
		/// (PrimaryAction refuses it) and yields no items.
		/// </summary>
		protected MyVoxelMiningDefinition m_oreMiningDefinition;

		/// <summary>
		/// Removed content accumulated per voxel material index on the server. It is sized 256
		/// because materials are read as bytes. CollectAmount leaves only the remainder below one
		/// entry's Volume, so partial amounts carry over to later cuts.
		/// </summary>
		private readonly int[] m_cutAmmounts = new int[256];

		private readonly MyStringHash DigIcon = MyStringHash.GetOrCompute("Dig");

		private readonly MyStringHash FillIcon = MyStringHash.GetOrCompute("Fill");

		private readonly MyStringHash DigDeniedIcon = MyStringHash.GetOrCompute("Dig_Denied");

		private readonly MyStringHash FillDeniedIcon = MyStringHash.GetOrCompute("Fill_Denied");

		private readonly MyStringHash DigNoPermissionIcon = MyStringHash.GetOrCompute("Dig_NoPermission");

		private readonly MyStringHash DigInvalidSurfaceIcon = MyStringHash.GetOrCompute("Dig_Bad_Surface");

		/// <summary>
		/// One static buffer used by CutOutVoxels, FillVoxels and GetVoxelMaterial. Each caller
		/// resizes it before reading, so these calls must never overlap.
		/// </summary>
		private static readonly MyStorageData StorageData = new MyStorageData();

		/// <summary>
		/// Bit flags set by ValidateVoxel, and several can be set at once. The three Fill flags
		/// block SecondaryAction. NoPermission suppresses every other icon and hint.
		/// </summary>
		[Flags]
		private enum ShovelFailReason
		{
			None = 0,
			NoPermission = 1,
			NoTarget = 2,
			InvalidDigMaterial = 4,
			FillAreaObstructed = 8,
			FillAngleIncorrect = 0x10,
			FillPositionTooHigh = 0x20
		}

		/// <summary>
		/// Set in Activate and cleared in Deactivate. Mined items go into it, and fill items are
		/// taken from it in survival mode.
		/// </summary>
		protected MyInventoryBase m_holdersInventory;

		private MyCombatComponent m_combatComponent;

		/// <summary>
		/// Closest planet found at Activate. While it is null, neither action edits the voxel.
		/// </summary>
		private MyPlanet m_targetPlanet;

		public static MyHudNotification DiggingDeniedNotification;

		public static MyHudNotification DiggingOverlapNotification;

		public static MyHudNotification DiggingOverlapPlayerNotification;

		public static MyHudNotification DiggingOverlapOtherCharacterNotification;

		public static MyHudNotification DiggingWrongToolNotification;

		public static MyHudNotification DiggingPositionToHighNotification;

		public static MyHudNotification DiggingMissingMaterialsNotification;

		public static MyHudNotification DiggingAngleIncorrectNotification;

		private bool m_targetValidIcon;

		/// <summary>
		/// Rebuilt from None on every ValidateVoxel tick, so it reflects the most recent check
		/// only.
		/// </summary>
		private ShovelFailReason m_shovelFailReason;

		/// <summary>
		/// First entity IsAreaFree found in the test sphere. ShowFailReason reads it to choose the
		/// obstruction message.
		/// </summary>
		private MyEntity m_lastObstacle;

		private MyLandscapingSystem m_landscaping;

		/// <summary>
		/// Voxel material index written into every voxel whose content a fill raises.
		/// </summary>
		private byte m_fillMaterial;

		protected MyDiggerToolBehaviorDefinition Definition => base.Definition as MyDiggerToolBehaviorDefinition;

		/// <summary>
		/// The notification fields are static, so each new instance replaces the shared objects.
		/// Static code such as NotifyMissingMaterials always shows the objects from the most
		/// recently built instance.
		/// </summary>
		public MyDiggerToolBehavior()
		{
			DiggingDeniedNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingWrongToolNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingWrongTool, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingOverlapNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingToolBlocked, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingMissingMaterialsNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingToolNotEnoughMaterials, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingOverlapPlayerNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingPlayerNotification, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingOverlapOtherCharacterNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingOtherCharacterNotification, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingPositionToHighNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingPositionToHighNotification, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
			DiggingAngleIncorrectNotification = new MyHudNotification(MyMedievalTexts.NotificationDiggingAngleIncorrectNotification, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
		}

		/// <summary>
		/// Gathers dynamic top-most entities near the sphere, then tests each one in its own local
		/// space. The sphere centre is moved by the entity's inverse world matrix and checked
		/// against the entity's local box, so a rotated entity is tested against its real box.
		/// Returns false at the first hit and reports that entity as obstacle.
		/// </summary>
		private bool IsAreaFree(Vector3D worldpos, float radius, out MyEntity obstacle)
		{
			obstacle = null;
			BoundingSphereD querySphere = new BoundingSphereD(worldpos, radius);
			BoundingSphere localSphere = new BoundingSphere(Vector3.Zero, radius);
			// The pooled list goes back to the pool when the using block ends, including on the
			// early return.
			using (PoolManager.Get(out List<MyEntity> result))
			{
				VRage.Components.Session.MyGamePruningStructure.GetTopMostEntitiesInSphere(ref querySphere, result, VRage.Components.Session.MyEntityQueryType.Dynamic);
				foreach (MyEntity item in result)
				{
					MatrixD worldMatrixInvScaled = item.PositionComp.WorldMatrixInvScaled;
					localSphere.Center = (Vector3)Vector3D.Transform(worldpos, worldMatrixInvScaled);
					if (item.PositionComp.LocalAABB.Intersects(localSphere))
					{
						obstacle = item;
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Resolves the mining definition and the fill material index from the behavior definition.
		/// The fill material lookup throws when the material is missing, so the 0 fallback only
		/// covers a null result. The combat component stays null for holders that have none.
		/// </summary>
		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			MyDiggerToolBehaviorDefinition diggerDefinition = (MyDiggerToolBehaviorDefinition)definition;
			m_oreMiningDefinition = MyDefinitionManager.Get<MyVoxelMiningDefinition>(diggerDefinition.Mining);
			MyVoxelMaterialDefinition fillMaterialDefinition = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(diggerDefinition.FillMaterial, throwOnNotFound: true);
			m_fillMaterial = fillMaterialDefinition?.Index ?? 0;
			m_combatComponent = base.Holder.Get<MyCombatComponent>();
		}

		/// <summary>
		/// The target is valid only if it is a voxel. If the holder is mid-swing, the target is
		/// rejected. If the holder only wants combat mode and aims at a voxel, the pending swing is
		/// interrupted and digging wins.
		/// </summary>
		protected override bool ValidateTarget()
		{
			bool isVoxel = Target.Entity is MyVoxelBase;
			if (m_combatComponent != null && (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode))
			{
				if (!m_combatComponent.IsSwinging && isVoxel)
				{
					m_combatComponent.InterruptSwing();
				}
				else
				{
					isVoxel = false;
				}
			}
			return isVoxel;
		}

		/// <summary>
		/// Same combat arbitration as ValidateTarget, then the base checks. GetIconsInternal and
		/// GetHintTexts call this method, so enumerating icons or hints has the same effect on the
		/// combat component.
		/// </summary>
		protected override bool CanUseTool()
		{
			bool isVoxel = Target.Entity is MyVoxelBase;
			if (m_combatComponent != null && (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode))
			{
				if (!m_combatComponent.IsSwinging && isVoxel)
				{
					m_combatComponent.InterruptSwing();
				}
				else
				{
					return false;
				}
			}
			return base.CanUseTool();
		}

		/// <summary>
		/// Refreshes Target from the current detection, then refuses to start in these cases: no
		/// target, holder closed, holder crouching, no controlling player, or no Mining permission
		/// at the hit point. Only the holder's own machine shows the denial message.
		/// </summary>
		protected override bool Start(MyHandItemActionEnum action)
		{
			Target = TargetingComponent.Detected;
			if (Target.Entity == null || base.Holder == null || base.Holder.Closed)
			{
				return false;
			}
			MyCharacterMovementComponent movement = base.Holder.Components.Get<MyCharacterMovementComponent>();
			if (movement != null && movement.IsCrouching)
			{
				return false;
			}
			MyPlayer player = MyPlayers.Static.GetControllingPlayer(base.Holder);
			if (player == null)
			{
				return false;
			}
			if (!DetermineDigPermission(player))
			{
				if (base.Holder == MySession.Static.LocalCharacter)
				{
					MyHud.Notifications.Add(DiggingDeniedNotification);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Dispatches on ActiveAction. A target that is not a voxel does nothing.
		/// </summary>
		protected override void Hit()
		{
			if (Target.Entity == null || !(Target.Entity is MyVoxelBase))
			{
				return;
			}
			switch (ActiveAction)
			{
			case MyHandItemActionEnum.Primary:
				PrimaryAction();
				break;
			case MyHandItemActionEnum.Secondary:
				SecondaryAction();
				break;
			}
		}

		/// <summary>
		/// Primary hits use the base sound. Fill hits use ToolheadMaterialFill, then
		/// ToolheadMaterial, then the item's physical material, whichever is found first.
		/// </summary>
		protected override void PlayHitSound(in Vector3 normal)
		{
			if (ActiveAction == MyHandItemActionEnum.Primary)
			{
				base.PlayHitSound(in normal);
			}
			else
			{
				MyDestructionEffectsComponent.PlayEffect(Definition.ToolheadMaterialFill ?? Definition.ToolheadMaterial ?? base.Item.GetDefinition().PhysicalMaterial, Target.HitMaterial, Target.Position, normal);
			}
		}

		/// <summary>
		/// Runs wherever the hit is simulated, so durability drops on every peer that reaches this
		/// point. Only the local holder sends the cut request, and the terrain changes only when
		/// the server's broadcast arrives. The material under the hit point must have a mining
		/// entry, otherwise the wrong-tool message appears.
		/// </summary>
		private void PrimaryAction()
		{
			ProfilerShort.Begin("MyDiggerTool::HitSecondary");
			try
			{
				MyVoxelBase voxel = (MyVoxelBase)Target.Entity;
				// Works on the root voxel so that the entity id sent and the storage coordinates
				// both refer to the whole voxel map.
				voxel = voxel.RootVoxel;
				if (voxel.MarkedForClose)
				{
					return;
				}
				MyVoxelMaterialDefinition voxelMaterial = GetVoxelMaterial(voxel, Target.Position);
				MyVoxelMiningDefinition.MiningEntry miningEntry;
				if (m_targetPlanet != null && voxelMaterial != null && m_oreMiningDefinition.MiningEntries.TryGetValue(voxelMaterial.Index, out miningEntry))
				{
					MyPhysicalMaterialDefinition toolMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(base.Item.GetDefinition().PhysicalMaterial, throwOnNotFound: true);
					UpdateDurability(-MyDurabilityHelper.GetDurabilityLoss(toolMaterial, voxelMaterial));
					if (base.Holder == MySession.Static.LocalCharacter)
					{
						CalculateCoords(voxel, Target.Position, out var localPos);
						// Modified is passed as ignorePlanes. When it is set, the server cuts a
						// plain sphere instead of one capped by the landscaping plane.
						MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => DoOperationServer, OperationServer.CreateCut(base.Holder.EntityId, voxel.EntityId, localPos, Modified));
					}
				}
				else if (base.Holder == MySession.Static.LocalCharacter)
				{
					MyHandItemDefinition definition = base.Item.GetDefinition();
					DiggingWrongToolNotification.SetTextFormatArguments(definition?.DisplayNameText ?? "UNKNOWN");
					MyHud.Notifications.Add(DiggingWrongToolNotification);
				}
			}
			finally
			{
				ProfilerShort.End();
			}
		}

		private void SecondaryAction()
		{
			// Any fill-blocking flag from the last ValidateVoxel tick stops the fill here.
			// NoPermission and NoTarget do not block at this point, and the server checks
			// permission again anyway.
			if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAreaObstructed) || m_shovelFailReason.HasFlag(ShovelFailReason.FillAngleIncorrect) || m_shovelFailReason.HasFlag(ShovelFailReason.FillPositionTooHigh))
			{
				if (MySession.Static.LocalCharacter == base.Holder)
				{
					ShowFailReason();
				}
			}
			else
			{
				// Non-local peers return before the durability update, so fill durability is only
				// reduced on the holder's machine. Cut durability, by contrast, is reduced
				// wherever PrimaryAction runs.
				if (MySession.Static.LocalCharacter != base.Holder)
				{
					return;
				}
				ProfilerShort.Begin("MyDiggerTool::HitPrimary");
				try
				{
					// A FillRadius at or near zero turns filling off for this tool.
					if (!(Definition.FillRadius <= 1E-06f))
					{
						MyVoxelBase voxel = (MyVoxelBase)Target.Entity;
						voxel = voxel.RootVoxel;
						if (!(m_targetPlanet == null) && !voxel.MarkedForClose)
						{
							MyVoxelMaterialDefinition voxelMaterial = GetVoxelMaterial(voxel, Target.Position);
							MyPhysicalMaterialDefinition toolMaterial = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(base.Item.GetDefinition().PhysicalMaterial, throwOnNotFound: true);
							UpdateDurability(-MyDurabilityHelper.GetDurabilityLoss(toolMaterial, voxelMaterial));
							if (base.Holder == MySession.Static.LocalCharacter)
							{
								CalculateCoords(voxel, Target.Position, out var localPos);
								MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => DoOperationServer, OperationServer.CreateFill(base.Holder.EntityId, voxel.EntityId, localPos, Modified));
							}
						}
					}
				}
				finally
				{
					ProfilerShort.End();
				}
			}
		}

		/// <summary>
		/// Shows only the first matching reason, in this order: obstruction, then angle, then
		/// height. For an obstruction, the message names the local player, another character with
		/// an identity, or a generic blocker, in that order.
		/// </summary>
		private void ShowFailReason()
		{
			if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAreaObstructed))
			{
				MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(m_lastObstacle);
				if (m_lastObstacle == MySession.Static.LocalCharacter)
				{
					MyHud.Notifications.Add(DiggingOverlapPlayerNotification);
				}
				else if (identityFromEntity != null)
				{
					DiggingOverlapOtherCharacterNotification.SetTextFormatArguments(identityFromEntity.DisplayName);
					MyHud.Notifications.Add(DiggingOverlapOtherCharacterNotification);
				}
				else
				{
					MyHud.Notifications.Add(DiggingOverlapNotification);
				}
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAngleIncorrect))
			{
				MyHud.Notifications.Add(DiggingAngleIncorrectNotification);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.FillPositionTooHigh))
			{
				MyHud.Notifications.Add(DiggingPositionToHighNotification);
			}
		}

		/// <summary>
		/// Converts a world position into the voxel's centred local frame, then adds
		/// SizeInMetresHalf so the origin sits at the storage corner. For example, a half size of
		/// 512 and a local x of -3 give 509. DoOperationServer and the Do*InServer methods reverse
		/// this.
		/// </summary>
		private static void CalculateCoords(MyVoxelBase target, Vector3D targetPosition, out Vector3 localPos)
		{
			MatrixD worldMatrixInvScaled = target.PositionComp.WorldMatrixInvScaled;
			Vector3D.TransformNoProjection(ref targetPosition, ref worldMatrixInvScaled, out Vector3D voxelPos);
			localPos = (Vector3)(voxelPos + target.SizeInMetresHalf);
		}

		/// <summary>
		/// With no area permission system, digging is always allowed. A player without an identity
		/// is refused. Otherwise the Mining permission at Target.Position decides.
		/// </summary>
		private bool DetermineDigPermission(MyPlayer player)
		{
			if (MyAreaPermissionSystem.Static == null)
			{
				return true;
			}
			MyIdentity identity = player != null ? player.Identity : null;
			if (identity == null)
			{
				return false;
			}
			if (!MyAreaPermissionSystem.Static.HasPermission(identity.Id, Target.Position, MyPermissionsConstants.Mining))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Server handler for both cut and fill. The checks run in this order: both entities
		/// resolve, the agent has a hand-items component with a digger behavior, the sender
		/// controls the agent, the agent has permission at the target, and the target is within
		/// reach. Any failed check drops the request silently.
		/// </summary>
		[Event(null, 159)]
		[Reliable]
		[Server]
		private static void DoOperationServer(OperationServer data)
		{
			if (!MyEntities.TryGetEntityById((EntityId)data.AgentId, out MyEntity agent) || !MyEntities.TryGetEntityById((EntityId)data.TargetId, out MyVoxelBase target) || !agent.Components.TryGet<MyCharacterHandItemsComponent>(out var _))
			{
				return;
			}
			MyDiggerToolBehavior behavior = agent.Components.Get<MyCharacterHandItemsComponent>().GetBehavior<MyDiggerToolBehavior>();
			if (behavior == null)
			{
				return;
			}
			MyPlayer agentPlayer = MyPlayers.Static.GetControllingPlayer(agent);
			// A remote request must come from the endpoint of the player controlling the agent.
			// This drops requests that name another player's character. Locally invoked calls skip
			// the check.
			if (!MyEventContext.Current.IsLocallyInvoked && (agentPlayer == null || !((EndpointId)agentPlayer).Equals(MyEventContext.Current.Sender)))
			{
				return;
			}
			float detectionDistance = behavior.TargetingComponent.GetDetectionDistance();
			// Inverse of CalculateCoords: removes the half-size offset, then applies the voxel's
			// world matrix.
			Vector3D targetWorldPos = Vector3D.Transform(data.Position - target.SizeInMetresHalf, target.WorldMatrix);
			if (!HasDigPermissionAt(agent, targetWorldPos))
			{
				return;
			}
			// Reach is the holder's own targeting detection distance, measured on the server from
			// the agent's current position.
			if (Vector3D.Distance(targetWorldPos, agent.PositionComp.GetPosition()) <= (double)detectionDistance)
			{
				if (data.Fill)
				{
					if (!behavior.DoFillInServer(ref data, target, out var fillOp))
					{
						return;
					}
					// The broadcast goes out only after the server's storage write and, for fills,
					// after the inventory charge have both succeeded.
					MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => DoOperationClient, fillOp);
				}
				else if (behavior.DoCutOutServer(ref data, target, out var cutOp))
				{
					MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => DoOperationClient, cutOp);
				}
			}
		}

		/// <summary>
		/// Same rule as DetermineDigPermission, but it takes the agent and position explicitly so
		/// the static server handler can use it.
		/// </summary>
		private static bool HasDigPermissionAt(MyEntity agent, Vector3D worldPosition)
		{
			if (MyAreaPermissionSystem.Static == null)
			{
				return true;
			}
			MyPlayer player = MyPlayers.Static.GetControllingPlayer(agent);
			MyIdentity identity = player != null ? player.Identity : null;
			if (identity == null)
			{
				return false;
			}
			return MyAreaPermissionSystem.Static.HasPermission(identity.Id, worldPosition, MyPermissionsConstants.Mining);
		}

		/// <summary>
		/// Client replay of a server cut. Passing null amounts means clients never collect items.
		/// An unknown voxel id is ignored.
		/// </summary>
		[Event(null, 200)]
		[Reliable]
		[Broadcast]
		private static void DoOperationClient(OperationCutClient data)
		{
			if (MyEntities.TryGetEntityById((EntityId)data.TargetId, out MyVoxelBase entity))
			{
				CutOutVoxels(entity, data.Position, data.Radius, data.Plane, null);
			}
		}

		/// <summary>
		/// Client replay of a server fill. With a null validator, no inventory check is made and
		/// the write always happens.
		/// </summary>
		[Event(null, 210)]
		[Reliable]
		[Broadcast]
		private static void DoOperationClient(OperationFillClient data)
		{
			if (MyEntities.TryGetEntityById((EntityId)data.TargetId, out MyVoxelBase entity))
			{
				FillVoxels(null, entity, data.Position, data.Radius, data.Plane, data.Material);
			}
		}

		/// <summary>
		/// Picks the landscaping plane unless IgnorePlanes is set, then cuts and fills
		/// m_cutAmmounts. It tells the voxel system which sphere changed and turns the accumulated
		/// amounts into items. Returns false with a default operation when no voxel content was
		/// lowered.
		/// </summary>
		private bool DoCutOutServer(ref OperationServer data, MyVoxelBase target, out OperationCutClient clientOp)
		{
			Vector3D worldPosition = Vector3D.Transform(data.Position - target.SizeInMetresHalf, target.WorldMatrix);
			Plane? plane = (data.IgnorePlanes ? ((Plane?)null) : FindPlane(target, worldPosition));
			if (!CutOutVoxels(target, data.Position, Definition.CutRadius, plane, m_cutAmmounts))
			{
				clientOp = default(OperationCutClient);
				return false;
			}
			MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.Content, target, new MyShapeSphere(worldPosition, Definition.CutRadius));
			// Only indices below MaterialCount are paid out. Anything accumulated in higher slots
			// stays where it is.
			int materialCount = MyVoxelMaterialDefinition.MaterialCount;
			for (int i = 0; i < materialCount; i++)
			{
				if (m_cutAmmounts[i] > 0)
				{
					CollectAmount(i, ref m_cutAmmounts[i]);
				}
			}
			clientOp = OperationCutClient.Create(ref data, Definition.CutRadius, plane);
			return true;
		}

		/// <summary>
		/// Converts accumulated content into whole units and keeps the remainder. For example,
		/// Volume 100 and amount 250 give 2 units with 50 left, and an item listed with 3 per unit
		/// gives 6. A material without an entry returns early and keeps accumulating.
		/// </summary>
		private void CollectAmount(int voxelMaterial, ref int amount)
		{
			if (!m_oreMiningDefinition.MiningEntries.TryGetValue(voxelMaterial, out var value))
			{
				return;
			}
			int units = amount / value.Volume;
			amount %= value.Volume;
			foreach (KeyValuePair<MyDefinitionId, int> minedItem in value.MinedItems)
			{
				int itemAmount = minedItem.Value * units;
				m_holdersInventory.AddOrSpawnItem(minedItem.Key, itemAmount);
			}
		}

		/// <summary>
		/// Caches the inventory, the nearest planet and its landscaping system. Landscaping drawing
		/// and detector tracking are turned on only when the holder is the session's player entity.
		/// </summary>
		public override void Activate()
		{
			base.Activate();
			m_holdersInventory = base.Holder.GetInventory(MyCharacterConstants.MainInventory);
			m_targetPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(base.Holder.PositionComp.GetPosition());
			if (m_targetPlanet != null)
			{
				m_landscaping = m_targetPlanet.Components.Get<MyLandscapingSystem>();
				if (m_landscaping != null && MySession.Static.PlayerEntity == base.Holder)
				{
					m_landscaping.EnableDraw = true;
					m_landscaping.TrackDetector(TargetingComponent);
				}
			}
		}

		/// <summary>
		/// Stops the periodic ValidateVoxel check that OnTargetEntityChanged may have registered.
		/// m_targetPlanet is kept until the next Activate.
		/// </summary>
		public override void Deactivate()
		{
			base.Deactivate();
			m_holdersInventory = null;
			if (m_landscaping != null && MySession.Static.PlayerEntity == base.Holder)
			{
				m_landscaping.EnableDraw = false;
			}
			m_landscaping = null;
			MyUpdateComponent.Static.RemoveFromUpdate(ValidateVoxel);
		}

		/// <summary>
		/// Builds a storage box that reaches one voxel past the radius so the soft edge is
		/// included, and clamps it to the storage bounds. It reads content and materials into
		/// StorageData, cuts, and writes content back only when something was lowered.
		/// </summary>
		private static bool CutOutVoxels(MyVoxelBase target, Vector3 localPos, float radius, Plane? plane, int[] amounts)
		{
			ProfilerShort.Begin("Digger::Cut");
			Vector3I rangeMin = new Vector3I(localPos - radius - 1f);
			Vector3I rangeMax = new Vector3I(localPos + radius + 1f);
			Vector3I size = target.Storage.Size - 1;
			Vector3I.Clamp(ref rangeMin, ref Vector3I.Zero, ref size, out rangeMin);
			Vector3I.Clamp(ref rangeMax, ref Vector3I.Zero, ref size, out rangeMax);
			StorageData.Resize(rangeMin, rangeMax);
			MyVoxelRequestFlags flags = MyVoxelRequestFlags.AdviseCache;
			target.Storage.ReadRange(StorageData, MyStorageDataTypeFlags.Content | MyStorageDataTypeFlags.Material, 0, ref rangeMin, ref rangeMax, ref flags);
			// Moves a point on the plane (Normal times -D) by the same shift applied to positions:
			// add SizeInMetresHalf, subtract rangeMin. It also moves the point half a voxel, then
			// rebuilds the plane in buffer coordinates so it can be compared with integer voxel
			// coordinates.
			bool changed = (plane.HasValue ? CutSphereCapped(StorageData, localPos - rangeMin, new Plane(plane.Value.Normal * (0f - plane.Value.D) + target.SizeInMetresHalf - rangeMin - 0.5f, plane.Value.Normal), radius, amounts) : CutSphere(StorageData, localPos - rangeMin, radius, amounts));
			if (changed)
			{
				target.Storage.WriteRange(StorageData, MyStorageDataTypeFlags.Content, ref rangeMin, ref rangeMax);
			}
			ProfilerShort.End();
			return changed;
		}

		/// <summary>
		/// Walks the buffer with X varying fastest, matching the linear index. offset is always the
		/// current voxel minus the sphere centre. Only voxels within radius+1 and with plane
		/// distance above -1 are touched. The cut region is the sphere intersected with the
		/// half-space on the plane's positive side.
		/// </summary>
		private static bool CutSphereCapped(MyStorageData data, Vector3 localCenter, Plane plane, float radius, int[] amounts)
		{
			Vector3 offset = -localCenter;
			Vector3 startOffset = offset;
			float outerRadiusSq = (radius + 1f) * (radius + 1f);
			float innerRadiusSq = (radius - 1f) * (radius - 1f);
			int index = 0;
			bool result = false;
			Vector3I coord = default(Vector3I);
			Vector3I size3D = data.Size3D;
			coord.Z = 0;
			while (coord.Z < size3D.Z)
			{
				coord.Y = 0;
				while (coord.Y < size3D.Y)
				{
					coord.X = 0;
					while (coord.X < size3D.X)
					{
						float distanceSq = offset.LengthSquared();
						float planeDistance = plane.D + plane.Normal.Dot(coord);
						// Voxels within radius-1 and more than one unit above the plane are
						// cleared completely. Voxels in the one-voxel shell get a graded value.
						if (distanceSq < outerRadiusSq && planeDistance > -1f)
						{
							byte newContent;
							byte oldContent = data.Content(index);
							if (distanceSq < innerRadiusSq && planeDistance > 1f)
							{
								newContent = 0;
							}
							else
							{
								float distance = (float)Math.Sqrt(distanceSq) - radius;
								// Taking the larger of the sphere distance and the negated plane
								// distance makes the plane and the sphere edge each limit the cut,
								// whichever is closer.
								distance = Math.Max(distance, 0f - planeDistance);
								// Maps signed distance to content. A distance of -1 gives 0, a
								// distance of 0 gives 127, and a distance of 0.5 gives 191.
								newContent = (byte)((distance + 1f) * 127.5f);
								if (newContent >= oldContent && planeDistance > 1f)
								{
									newContent = (byte)((float)(int)oldContent * distance);
								}
							}
							// Content is only ever lowered, never raised. The drop is credited to
							// the voxel's current material when amounts is supplied.
							if (newContent < oldContent)
							{
								result = true;
								if (amounts != null)
								{
									amounts[data.Material(index)] += oldContent - newContent;
								}
								data.Content(index, newContent);
							}
						}
						index++;
						offset.X += 1f;
						coord.X++;
					}
					offset.X = startOffset.X;
					offset.Y += 1f;
					coord.Y++;
				}
				offset.Y = startOffset.Y;
				offset.Z += 1f;
				coord.Z++;
			}
			return result;
		}

		/// <summary>
		/// Same as CutSphereCapped but with no plane: a plain sphere whose soft shell is one voxel
		/// thick on each side of the radius.
		/// </summary>
		private static bool CutSphere(MyStorageData data, Vector3 localCenter, float radius, int[] amounts)
		{
			Vector3 offset = -localCenter;
			Vector3 startOffset = offset;
			float outerRadiusSq = (radius + 1f) * (radius + 1f);
			float innerRadiusSq = (radius - 1f) * (radius - 1f);
			int index = 0;
			bool result = false;
			Vector3I coord = default(Vector3I);
			Vector3I size3D = data.Size3D;
			coord.Z = 0;
			while (coord.Z < size3D.Z)
			{
				coord.Y = 0;
				while (coord.Y < size3D.Y)
				{
					coord.X = 0;
					while (coord.X < size3D.X)
					{
						float distanceSq = offset.LengthSquared();
						if (distanceSq < outerRadiusSq)
						{
							byte newContent;
							byte oldContent = data.Content(index);
							if (distanceSq < innerRadiusSq)
							{
								newContent = 0;
							}
							else
							{
								float distance = (float)Math.Sqrt(distanceSq) - radius;
								newContent = (byte)((distance + 1f) * 127.5f);
								if (newContent >= oldContent)
								{
									newContent = (byte)((float)(int)oldContent * distance);
								}
							}
							if (newContent < oldContent)
							{
								result = true;
								if (amounts != null)
								{
									amounts[data.Material(index)] += oldContent - newContent;
								}
								data.Content(index, newContent);
							}
						}
						index++;
						offset.X += 1f;
						coord.X++;
					}
					offset.X = startOffset.X;
					offset.Y += 1f;
					coord.Y++;
				}
				offset.Y = startOffset.Y;
				offset.Z += 1f;
				coord.Z++;
			}
			return result;
		}

		/// <summary>
		/// Passes CheckAndRemoveAmount as the validator, so storage is written only after the
		/// holder has paid for the added volume. The client operation repeats the same radius,
		/// material and plane.
		/// </summary>
		private bool DoFillInServer(ref OperationServer data, MyVoxelBase target, out OperationFillClient clientOp)
		{
			Vector3D worldPosition = Vector3D.Transform(data.Position - target.SizeInMetresHalf, target.WorldMatrix);
			Plane? plane = (data.IgnorePlanes ? ((Plane?)null) : FindPlane(target, worldPosition));
			if (FillVoxels(CheckAndRemoveAmount, target, data.Position, Definition.FillRadius, plane, m_fillMaterial))
			{
				MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.Content, target, new MyShapeSphere(worldPosition, Definition.FillRadius));
				clientOp = OperationFillClient.Create(ref data, Definition.FillRadius, m_fillMaterial, plane);
				return true;
			}
			clientOp = default(OperationFillClient);
			return false;
		}

		/// <summary>
		/// Returns null, meaning an uncapped sphere, when the root voxel has no landscaping system.
		/// </summary>
		private Plane? FindPlane(MyVoxelBase target, Vector3D position)
		{
			if (!(target.RootVoxel.Components.Get<MyLandscapingSystem>() is MyLandscapingSystem landscaping))
			{
				return null;
			}
			return landscaping.FindBestPlane(position);
		}

		/// <summary>
		/// Integer-divides the added content by FillVolume. For example, 900 added with a
		/// FillVolume of 255 costs 3 items. Less than one unit is free, and so is any fill outside
		/// survival mode. If the inventory holds too few items, the holder's client is told and the
		/// fill is rejected.
		/// </summary>
		private bool CheckAndRemoveAmount(uint mined)
		{
			mined /= Definition.FillVolume;
			if (mined == 0)
			{
				return true;
			}
			if (!MySession.Static.SurvivalMode)
			{
				return true;
			}
			if ((ulong)m_holdersInventory.GetItemAmount(Definition.SourceItem) < (ulong)mined)
			{
				EndpointId? endPoint = GetEndpoint(base.Holder);
				if (endPoint.HasValue)
				{
					MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => NotifyMissingMaterials, endPoint.Value);
				}
				return false;
			}
			m_holdersInventory.RemoveItems(Definition.SourceItem, (int)mined);
			return true;
		}

		/// <summary>
		/// Returns null when there is no holder or no controlling player, in which case no
		/// notification is sent.
		/// </summary>
		private EndpointId? GetEndpoint(MyEntity holder)
		{
			MyEntity entity = holder;
			if (entity == null)
			{
				return null;
			}
			MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(entity);
			if (controllingPlayer == null)
			{
				return null;
			}
			return (EndpointId)controllingPlayer;
		}

		/// <summary>
		/// Runs on the client the server targets and shows the missing-materials message.
		/// </summary>
		[Event(null, 533)]
		[Reliable]
		[Client]
		private static void NotifyMissingMaterials()
		{
			MyHud.Notifications.Add(DiggingMissingMaterialsNotification);
		}

		/// <summary>
		/// Same box and read as CutOutVoxels, but it writes both content and material. The write
		/// happens whenever the validator is absent or accepts, even when nothing was filled,
		/// because CheckAndRemoveAmount accepts zero.
		/// </summary>
		private static bool FillVoxels(Func<uint, bool> validator, MyVoxelBase target, Vector3 localPos, float radius, Plane? plane, byte material)
		{
			ProfilerShort.Begin("Digger::Fill");
			Vector3I rangeMin = new Vector3I(localPos - radius - 1f);
			Vector3I rangeMax = new Vector3I(localPos + radius + 1f);
			Vector3I size = target.Storage.Size - 1;
			Vector3I.Clamp(ref rangeMin, ref Vector3I.Zero, ref size, out rangeMin);
			Vector3I.Clamp(ref rangeMax, ref Vector3I.Zero, ref size, out rangeMax);
			StorageData.Resize(rangeMin, rangeMax);
			MyVoxelRequestFlags flags = MyVoxelRequestFlags.AdviseCache;
			target.Storage.ReadRange(StorageData, MyStorageDataTypeFlags.Content | MyStorageDataTypeFlags.Material, 0, ref rangeMin, ref rangeMax, ref flags);
			uint filled = (plane.HasValue ? FillSphereCapped(StorageData, material, localPos - rangeMin, new Plane(plane.Value.Normal * (0f - plane.Value.D) + target.SizeInMetresHalf - rangeMin - 0.5f, plane.Value.Normal), radius) : FillSphere(StorageData, material, localPos - rangeMin, radius));
			if (validator == null || validator(filled))
			{
				target.Storage.WriteRange(StorageData, MyStorageDataTypeFlags.Content | MyStorageDataTypeFlags.Material, ref rangeMin, ref rangeMax);
				ProfilerShort.End();
				return true;
			}
			ProfilerShort.End();
			return false;
		}

		/// <summary>
		/// Mirror of CutSphereCapped. It touches voxels whose plane distance is below 1, so filling
		/// stays within the sphere on the plane's negative side. A radius below 1 is treated as 1,
		/// and each increase is scaled by fillFactor.
		/// </summary>
		private static uint FillSphereCapped(MyStorageData data, byte material, Vector3 localCenter, Plane plane, float radius)
		{
			Vector3 offset = -localCenter;
			Vector3 startOffset = offset;
			float fillFactor = 1f;
			bool smallRadius = false;
			if (radius < 1f)
			{
				fillFactor = radius;
				radius = 1f;
				smallRadius = true;
			}
			float outerRadiusSq = (radius + 1f) * (radius + 1f);
			float innerRadiusSq = (radius - 1f) * (radius - 1f);
			int index = 0;
			uint filled = 0u;
			Vector3I coord = default(Vector3I);
			Vector3I size3D = data.Size3D;
			coord.Z = 0;
			while (coord.Z < size3D.Z)
			{
				coord.Y = 0;
				while (coord.Y < size3D.Y)
				{
					coord.X = 0;
					while (coord.X < size3D.X)
					{
						float distanceSq = offset.LengthSquared();
						float planeDistance = plane.D + plane.Normal.Dot(coord);
						if (distanceSq < outerRadiusSq && planeDistance < 1f)
						{
							byte newContent;
							byte oldContent = data.Content(index);
							if (distanceSq < innerRadiusSq && planeDistance < -1f)
							{
								newContent = byte.MaxValue;
							}
							else
							{
								float distance = (float)Math.Sqrt(distanceSq) - radius;
								// For small radii inside the sphere, only the plane shapes the
								// value, so a small fill levels toward the plane instead of
								// forming a tiny ball.
								if (distance < 0f && smallRadius)
								{
									distance = planeDistance;
								}
								else
								{
									distance = Math.Max(distance, planeDistance);
								}
								// Maps signed distance to content. A distance of -1 gives 255, a
								// distance of 0 gives 127, and a distance of 1 gives 0.
								newContent = (byte)((1f - distance) * 127.5f);
								if (smallRadius && newContent > oldContent)
								{
									// Scales the increase by the original radius and rounds up, so
									// any increase adds at least one unit. For example, radius
									// 0.5, old 100 and computed 200 give 100 + 50 = 150.
									newContent = (byte)((double)(int)oldContent + Math.Ceiling((float)(newContent - oldContent) * fillFactor));
								}
							}
							// Only increases are written. The material is replaced only where
							// content grows, and filled sums the total added content for
							// CheckAndRemoveAmount.
							if (newContent > oldContent)
							{
								data.Content(index, newContent);
								data.Material(index, material);
								filled += (uint)(newContent - oldContent);
							}
						}
						index++;
						offset.X += 1f;
						coord.X++;
					}
					offset.X = startOffset.X;
					offset.Y += 1f;
					coord.Y++;
				}
				offset.Y = startOffset.Y;
				offset.Z += 1f;
				coord.Z++;
			}
			return filled;
		}

		/// <summary>
		/// Plain sphere fill with a one-voxel soft shell. Unlike FillSphereCapped, it has no
		/// special handling for small radii.
		/// </summary>
		private static uint FillSphere(MyStorageData data, byte material, Vector3 localCenter, float radius)
		{
			Vector3 offset = -localCenter;
			Vector3 startOffset = offset;
			float outerRadiusSq = (radius + 1f) * (radius + 1f);
			float innerRadiusSq = (radius - 1f) * (radius - 1f);
			int index = 0;
			uint filled = 0u;
			Vector3I coord = default(Vector3I);
			Vector3I size3D = data.Size3D;
			coord.Z = 0;
			while (coord.Z < size3D.Z)
			{
				coord.Y = 0;
				while (coord.Y < size3D.Y)
				{
					coord.X = 0;
					while (coord.X < size3D.X)
					{
						float distanceSq = offset.LengthSquared();
						if (distanceSq < outerRadiusSq)
						{
							byte newContent;
							if (distanceSq < innerRadiusSq)
							{
								newContent = byte.MaxValue;
							}
							else
							{
								float distance = (float)Math.Sqrt(distanceSq) - radius;
								newContent = (byte)((1f - distance) * 127.5f);
							}
							byte oldContent = data.Content(index);
							if (newContent > oldContent)
							{
								data.Content(index, newContent);
								data.Material(index, material);
								filled += (uint)(newContent - oldContent);
							}
						}
						index++;
						offset.X += 1f;
						coord.X++;
					}
					offset.X = startOffset.X;
					offset.Y += 1f;
					coord.Y++;
				}
				offset.Y = startOffset.Y;
				offset.Z += 1f;
				coord.Z++;
			}
			return filled;
		}

		/// <summary>
		/// Converts the hit point to local space and adds StorageMin and half the voxel Size (Size
		/// &gt;&gt; 1) to get a storage voxel coordinate. It reads that single voxel's material
		/// into the shared buffer. The returned definition may be null, and callers check for it.
		/// </summary>
		private MyVoxelMaterialDefinition GetVoxelMaterial(MyVoxelBase voxelBase, Vector3D hitPos)
		{
			MatrixD worldMatrixInvScaled = voxelBase.PositionComp.WorldMatrixInvScaled;
			Vector3D.TransformNoProjection(ref hitPos, ref worldMatrixInvScaled, out Vector3D localPos);
			Vector3I voxelCoord = voxelBase.StorageMin + new Vector3I(localPos) + (voxelBase.Size >> 1);
			StorageData.Resize(Vector3I.One);
			((VRage.ModAPI.IMyStorage)voxelBase.Storage).ReadRange(StorageData, MyStorageDataTypeFlags.Material, 0, ref voxelCoord, ref voxelCoord);
			return MyVoxelMaterialDefinition.Get(StorageData.Material(0));
		}

		/// <summary>
		/// A voxel target schedules ValidateVoxel with a period of 20 and shows the digger icons.
		/// Any other target unschedules it and falls back to the base icons.
		/// </summary>
		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			if (myEntityProps.Entity is MyVoxelBase)
			{
				m_targetValidIcon = true;
				MyUpdateComponent.Static.AddForUpdate(ValidateVoxel, 20L);
			}
			else
			{
				m_targetValidIcon = false;
				MyUpdateComponent.Static.RemoveFromUpdate(ValidateVoxel);
			}
		}

		/// <summary>
		/// Rebuilds the fail flags from scratch. After a permission failure it keeps checking, so
		/// icons and hints can still show dig and fill problems. A missing player is the only case
		/// that stops early with NoPermission alone.
		/// </summary>
		[Update(20, true)]
		private void ValidateVoxel(long time)
		{
			if (!m_targetValidIcon || MySession.Static == null)
			{
				return;
			}
			m_shovelFailReason = ShovelFailReason.None;
			MyPlayer player = MyPlayers.Static.GetControllingPlayer(base.Holder);
			if (player == null)
			{
				m_shovelFailReason |= ShovelFailReason.NoPermission;
				return;
			}
			if (!DetermineDigPermission(player))
			{
				m_shovelFailReason |= ShovelFailReason.NoPermission;
			}
			// The obstruction test uses a sphere of CutRadius around the detected hit point, and
			// it records the first blocking entity in m_lastObstacle.
			if (!IsAreaFree(TargetingComponent.Detected.Position, Definition.CutRadius, out m_lastObstacle))
			{
				m_shovelFailReason |= ShovelFailReason.FillAreaObstructed;
			}
			// The dot product of the up direction (opposite to gravity) and the surface normal is
			// negative when the surface faces downward, as on an overhang.
			if (Vector3D.Dot(Vector3D.Normalize(-player.ControlledEntity.Physics.Gravity), Vector3D.Normalize(TargetingComponent.Detected.Normal)) < 0.0)
			{
				m_shovelFailReason |= ShovelFailReason.FillAngleIncorrect;
			}
			MyDetectedEntityProperties detected = TargetingComponent.Detected;
			double targetDistanceSq = detected.Position.LengthSquared();
			double holderDistanceSq = player.ControlledEntity.PositionComp.GetPosition().LengthSquared();
			// Compares squared distances from the world origin. For example, a holder 1000 m away
			// and a target 1008 m away give 1016064 - 1000000 = 16064, which exceeds the limit and
			// sets the flag.
			if (targetDistanceSq - holderDistanceSq > 15500.0)
			{
				m_shovelFailReason |= ShovelFailReason.FillPositionTooHigh;
			}
			if (!(TargetingComponent.Detected.Entity is MyVoxelBase voxel))
			{
				m_shovelFailReason |= ShovelFailReason.NoTarget;
				return;
			}
			voxel = voxel.RootVoxel;
			MyVoxelMaterialDefinition voxelMaterial = GetVoxelMaterial(voxel, TargetingComponent.Detected.Position);
			// Uses the same mining-entry rule as PrimaryAction, so the dig icon agrees with
			// whether a cut would be accepted.
			if (voxelMaterial == null || !m_oreMiningDefinition.MiningEntries.ContainsKey(voxelMaterial.Index))
			{
				m_shovelFailReason |= ShovelFailReason.InvalidDigMaterial;
			}
		}

		/// <summary>
		/// Shows the digger icons only while ValidateVoxel is active for a voxel target.
		/// </summary>
		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			if (m_targetValidIcon)
			{
				return GetIconsInternal();
			}
			return base.GetIconsStates();
		}

		/// <summary>
		/// Runs lazily, so CanUseTool is evaluated when the icons are enumerated. The dig icon
		/// takes the centre slot and the fill icon takes BottomRight. NoPermission puts the
		/// no-permission icon in both slots and stops there.
		/// </summary>
		private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
		{
			if (!CanUseTool())
			{
				yield break;
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.NoPermission))
			{
				yield return new MyCrosshairIconInfo(DigNoPermissionIcon);
				yield return new MyCrosshairIconInfo(DigNoPermissionIcon, MyCrosshairIconInfo.IconPosition.BottomRight);
				yield break;
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.InvalidDigMaterial))
			{
				yield return new MyCrosshairIconInfo(DigInvalidSurfaceIcon);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.NoTarget))
			{
				yield return new MyCrosshairIconInfo(DigDeniedIcon);
			}
			else
			{
				yield return new MyCrosshairIconInfo(DigIcon);
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAreaObstructed) || m_shovelFailReason.HasFlag(ShovelFailReason.FillAngleIncorrect) || m_shovelFailReason.HasFlag(ShovelFailReason.FillPositionTooHigh) || m_shovelFailReason.HasFlag(ShovelFailReason.NoTarget))
			{
				yield return new MyCrosshairIconInfo(FillDeniedIcon, MyCrosshairIconInfo.IconPosition.BottomRight);
			}
			else
			{
				yield return new MyCrosshairIconInfo(FillIcon, MyCrosshairIconInfo.IconPosition.BottomRight);
			}
		}

		/// <summary>
		/// Produces two hints, dig then fill, using the same flag priorities as the icons. The fill
		/// hint reports only the first matching reason: obstruction, then angle, then height, then
		/// no target.
		/// </summary>
		public override IEnumerable<string> GetHintTexts()
		{
			if (!CanUseTool())
			{
				yield break;
			}
			if (!m_targetValidIcon)
			{
				yield break;
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.NoPermission))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_NoPermission);
				yield break;
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.InvalidDigMaterial))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_DigInvalidDigMaterial);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.NoTarget))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_DigNoTarget);
			}
			else
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_Dig);
			}
			if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAreaObstructed))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_FillAreaObstructed);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.FillAngleIncorrect))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_FillAngleIncorrect);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.FillPositionTooHigh))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_FillPositionTooHigh);
			}
			else if (m_shovelFailReason.HasFlag(ShovelFailReason.NoTarget))
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_FillNoTarget);
			}
			else
			{
				yield return MyTexts.GetString(MyMedievalTexts.Notification_DiggerToolBehavior_Fill);
			}
		}

		private void MoveAgentUp(MyVoxelBase target, Vector3 targetPos, float radius)
		{
			Vector3D agentLocalPos = Vector3D.Transform(base.Holder.PositionComp.GetPosition(), target.PositionComp.WorldMatrixInvScaled) + target.SizeInMetresHalf;
			Vector3D toTarget = targetPos - agentLocalPos;
			double distance = toTarget.Length();
			MyRenderProxy.DebugClearPersistentMessages();
			if (!((double)radius < distance))
			{
				Vector3 newLocalPos = targetPos + Vector3.Normalize(agentLocalPos - targetPos) * (radius * 1.1f);
				MyRenderProxy.DebugDrawSphere(Vector3D.Transform(newLocalPos, target.WorldMatrix) - target.SizeInMetresHalf, 0.1f, Color.Red);
				Vector3 moveOffset = (Vector3)Vector3.TransformNormal(newLocalPos - agentLocalPos, (Matrix)target.WorldMatrix);
				Vector3D newPosition = base.Holder.PositionComp.GetPosition() + moveOffset;
				Vector3D centerOffset = Vector3D.TransformNormal(base.Holder.PositionComp.LocalAABB.Center, base.Holder.PositionComp.WorldMatrix);
				Vector3D? freePlace = MyEntities.FindFreePlace(newPosition + centerOffset, base.Holder.PositionComp.LocalVolume.Radius);
				if (freePlace.HasValue)
				{
					newPosition = freePlace.Value - centerOffset;
				}
				base.Holder.PositionComp.SetPosition(newPosition);
			}
		}
	}
}
