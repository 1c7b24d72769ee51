/*
 * Lets the local character pick up blocks and items it is looking at, with a crosshair icon
 * showing whether that is allowed, and collects them either at once or after a timed countdown
 * wheel. The detector's EntityChanged event drives OnDetectedEntityChanged, which resolves the
 * real target (a sub-block becomes its parent block) and picks a PickupReasonType that
 * GetIconsStates turns into an icon. PickUp starts a pickup, PickUpContinues polls until the
 * stored end time passes, and PerformPickup then calls PickUpEntity with a one-shot handler that
 * plays effects and moves the entity into the inventory. The pickup state in m_pickingEntity,
 * m_time, m_isPickingUp and m_wheel is reset by PickUpFinished, OnCharacterDead and CleanupWheel.
 */
using Medieval.Constants;
using Medieval.Definitions;
using Medieval.Definitions.Block;
using Medieval.Entities.Components.Combat;
using Medieval.Entities.Components.Grid;
using Medieval.Entities.Components.Mechanical;
using Medieval.Entities.UseObject;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components
{
	[MyComponent(typeof(MyObjectBuilder_MedievalCharacterPickupComponent))]
	[MyDependency(typeof(MyInventory))]
	[MyDependency(typeof(MyEntityStatComponent))]
	[MyDependency(typeof(MyCombatComponent))]
	[MyDependency(typeof(MyComponentEventBus))]
	public class MyMedievalCharacterPickupComponent
		: MyCharacterPickupComponent
		, IMyCrosshairStateInfo

	{		
		/// <summary>
		/// Classification of the current target for the crosshair; PickUp reads only Damaged to
		/// refuse, while the other values only change the icon.
		/// </summary>
		private enum PickupReasonType
		{
			SmallGrid,
			FloatingSmallGrid,
			NoPermission,
			Damaged,
			Denied
		}

		/// <summary>
		/// Each hash maps to one PickupReasonType in GetIconsStates; the Denied icon is also the
		/// default case there.
		/// </summary>
		private readonly MyStringHash PickupIcon = MyStringHash.GetOrCompute("Pickup_Small_Grid");
		private readonly MyStringHash PickupIconDamaged = MyStringHash.GetOrCompute("Pickup_Small_Grid_Damaged");
		private readonly MyStringHash PickupFloatingIcon = MyStringHash.GetOrCompute("Pickup_Item");
		private readonly MyStringHash PickupIconDenied = MyStringHash.GetOrCompute("Pickup_Small_Grid_Denied");
		private readonly MyStringHash PickupIconNoPermission = MyStringHash.GetOrCompute("Pickup_Small_Grid_Permission");

		/// <summary>
		/// Static, so every instance shares them, and each Init replaces them with new
		/// notifications.
		/// </summary>
		private static MyHudNotification m_cannotPickupNotification;
		private static MyHudNotification m_cannotPickupNotificationDamaged;

		// character inventory
		private MyInventory m_inventory;

		/// <summary>
		/// May be null; OnAddedToScene and OnRemovedFromScene check it before touching the death
		/// callback.
		/// </summary>
		[Automatic]
		private readonly MyEntityStatComponent m_statComp;				

		// local to global time
		private double m_time { get; set; }
		
		// which entity is pointed at currently
		VRage.Game.Entity.MyEntity m_pickingEntity;

		// the progress bar icon
		MyGuiControlCountdownWheel m_wheel = null;
	
		/// <summary>
		/// Null when the definition is of another type; PickUp then skips all checks and picks up
		/// instantly, and StartPickupTimer falls back to a fixed wheel layout.
		/// </summary>
		MyMedievalCharacterPickupComponentDefinition m_definition;

		/// <summary>
		/// Created in OnAddedToScene; StartPickupTimer reattaches it if it has lost its entity.
		/// </summary>
		MyEntity3DSoundEmitter m_soundEmitter;

		/// <summary>
		/// Blocks a second StartPickupTimer while one timer runs; cleared by PickUpFinished and
		/// OnCharacterDead.
		/// </summary>
		private bool m_isPickingUp = false;
		/// <summary>
		/// Reset to SmallGrid on each detector change before the target is classified again.
		/// </summary>
		private PickupReasonType m_pickupReasonType = PickupReasonType.SmallGrid;
		public override VRage.Game.Entity.MyEntity InteractedEntity => m_pickingEntity;

		private static MySoundPair PickUpSound = new MySoundPair("PickUpStuff");
		

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyMedievalCharacterPickupComponentDefinition;

			Vector4 color = MyGuiConstants.NOTIFICATION_COLOR_ERROR;
			m_cannotPickupNotification = new MyHudNotification(MyMedievalTexts.NotificationDeconstructDenied, duration: 2500,
				baseColor: color, priority: 2);

			color = MyGuiConstants.NOTIFICATION_COLOR_ERROR;
			m_cannotPickupNotificationDamaged = new MyHudNotification(MyMedievalTexts.Notification_Pickup_Damaged, duration: 2500,
				baseColor: color, priority: 2);
		}		

		/// <summary>
		/// Wires the detector and death callbacks; m_inventory set here is what every pickup path
		/// reads.
		/// </summary>
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			m_soundEmitter = new MyEntity3DSoundEmitter();
			m_soundEmitter.AttachToEntity(Entity);

			m_inventory = Entity.GetInventory();

			if (m_detector != null)
			{
				m_detector.EntityChanged += OnDetectedEntityChanged;
			}

			if (m_statComp != null)
			{
				m_statComp.RegisterOnDiedEvent(OnCharacterDead);
			}
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();

			if (m_statComp != null)
			{
				m_statComp.UnregisterOnDiedEvent(OnCharacterDead);
			}

			// Other characters' handlers remove themselves on the first event in
			// OnDetectedEntityChanged, so only the local one is unsubscribed here.
			if (Entity == MySession.Static.LocalCharacter && m_detector != null)
			{
				m_detector.EntityChanged -= OnDetectedEntityChanged;
			}

			MyHud.Crosshair.RemoveFromOverlayUpdate(this);
			// Clearing the detector and inventory makes QuickPickUp a no-op after removal.
			m_detector = null;
			m_sound = null;
			m_inventory = null;
		}

		public override void QuickPickUp(VRage.Game.Entity.MyEntity entity)
		{
			if (m_inventory != null)
				m_inventory.AddEntity(entity);
		}

		/// <summary>
		/// Non-local characters unsubscribe on their first event, so only the local character
		/// drives the crosshair.
		/// </summary>
		private void OnDetectedEntityChanged(MyDetectedEntityProperties myDetectedEntityProperties)
		{
			if (Entity != MySession.Static.LocalCharacter && m_detector != null)
			{
				m_detector.EntityChanged -= OnDetectedEntityChanged;
				return;
			}

			m_pickupReasonType = PickupReasonType.SmallGrid;
			// Blueprint-tagged entities come back null, which removes the crosshair.
			var entity = GetPickupEntity(myDetectedEntityProperties.Entity);
			if(entity != null)
				DeterminePickupEntityAndReason(ref entity, myDetectedEntityProperties.Position);

			// A non-null entity here means the target is shown with its reason icon;
			// DeterminePickupEntityAndReason nulls it when no item can be made or the target is
			// not a block item, so the Denied icon appears only when the inventory cannot take the
			// item.
			if (entity != null)
			{
				MyHud.Crosshair.AddForUpdate(this);
			}
			else
			{
				MyHud.Crosshair.RemoveFromOverlayUpdate(this);
			}
		}

		/// <summary>
		/// Checks run in a fixed order: item test, inventory room, block lookup, damage, block item
		/// definition, floating grid, permission. Because permission comes last, a single-block
		/// floating grid without permission ends as NoPermission, not FloatingSmallGrid.
		/// </summary>
		private void DeterminePickupEntityAndReason(ref VRage.Game.Entity.MyEntity pickupEntity, VRageMath.Vector3D position)
		{
			MyDefinitionId defId = new MyDefinitionId();
			var hitPosition = position;
			// With no inventory the entity becomes null and the Denied branch below is taken.
			pickupEntity = m_inventory?.TestEntityForPickup(pickupEntity, hitPosition, out defId, true, false, true) ;

			// no item could be generated
			if (pickupEntity == null)
			{
				m_pickupReasonType = PickupReasonType.Denied;
				return;
			}

			// inventory cannot contain it
			if (m_inventory == null || !m_inventory.CanAddItems(defId))
			{
				m_pickupReasonType = PickupReasonType.Denied;
				return;
			}				

			MyGridDataComponent gridData;
			MyBlock block;
			// May swap pickupEntity for the parent of a sub-block.
			GetPickUpBlock(ref pickupEntity, hitPosition, out gridData, out block);
			if (block != null && gridData != null)
			{
				var gridBuildingComponent = gridData.Entity.Get<MyGridBuildingComponent>();
				if (gridBuildingComponent != null)
				{
					//if block is damaged, do not allow to pick up
					var blockState = gridBuildingComponent.GetBlockState(block.Id);
					// Any missing integrity blocks pickup, e.g. 80 of 100 gives Damaged before
					// permission is checked.
					if (blockState != null && blockState.ActualIntegrity < blockState.MaxIntegrity)
					{
						m_pickupReasonType = PickupReasonType.Damaged;
						return;
					}
				}

				var itemDef = MyDefinitionManager.Get<MyBlockItemDefinition>(defId);
				if (itemDef == null)
				{
					pickupEntity = null;
					return;
				}

				// floating small grid
				if (!gridData.Entity.Physics.IsStatic && gridData.BlockCount == 1)
				{					
					m_pickupReasonType = PickupReasonType.FloatingSmallGrid;
				}

				// Overrides FloatingSmallGrid when set, since this check runs after it.
				if (!HasPermissions(gridData.Entity))
				{
					m_pickupReasonType = PickupReasonType.NoPermission;
				}
				return;
			}
			
			// fail anyway
			pickupEntity = null;
			return;

		}

		// eusure the 'pickupEntity' is indeed a part of a grid, not chest or any 'static grid'
		private static void GetPickUpBlock(ref VRage.Game.Entity.MyEntity pickupEntity, VRageMath.Vector3D hitPosition, out MyGridDataComponent gridData, out MyBlock block)
		{
			// Finds the block in two ways: the entity itself has a MyBlockComponent, or it is a
			// grid and the block under hitPosition is looked up, then mapped back to its block
			// entity through the grid hierarchy.
			gridData = null;
			block = null;

			if (pickupEntity == null)
			{
				return;
			}

			var blockComponent = pickupEntity.Get<MyBlockComponent>();
			if (blockComponent != null)
			{
				gridData = blockComponent.GridData;
				block = blockComponent.Block;
			}
			else
			{
				gridData = pickupEntity.Get<MyGridDataComponent>();
				if (gridData != null)
				{
					MyItemsCollector.TryGetAsComponent(gridData, out block, false, hitPosition);
					if (block != null)
					{
						var hierarchy = pickupEntity.Get<MyGridHierarchyComponent>();
						blockComponent = hierarchy?.GetBlockEntity(block.Id)?.Get<MyBlockComponent>();
					}
				}
			}

			// If entity is sub block, threat it as parent block
			if (blockComponent != null && blockComponent.Entity.HasTag(MyBuildableBlockDefinition.SubBlockTag))
			{
				// The redirect to the parent happens only when the sub-block has an attachment
				// component and its parent block is found in the scene; otherwise the sub-block is
				// kept.
				if (blockComponent.Container.TryGet(out MyMechanicalAttachmentComponent attachmentComponent)
					&& blockComponent.Scene.TryGetComponent(attachmentComponent.ParentId.EntityId, out MyBlockComponent parentBlockComponent))
				{
					blockComponent = parentBlockComponent;
					block = blockComponent.Block;
					gridData = blockComponent.GridData;
					pickupEntity = parentBlockComponent.Entity;
				}
			}
		}

		public override void PickUp()
		{
			// An active voxel hand on the toolbar suppresses pickup entirely.
			if (MyLocalToolbar.Current.GetActiveItems<MyToolbarItemVoxelHand>().FirstOrDefault() != null)
				return;

			// Uses the reason found at the last detector change, not a fresh test.
			if (m_pickupReasonType == PickupReasonType.Damaged)
			{
				MyHud.Notifications.Add(m_cannotPickupNotificationDamaged);
				return;
			}

			// m_detector is used without a null check here and in PickUpContinues.
			var entity = m_detector.DetectedEntity;
			if (entity != null)
			{
				entity = GetPickupEntity(entity);

				int pickupTime = 0;
				if (m_definition != null)
				{
					MyDefinitionId detectedItemDef = new MyDefinitionId();
					var hitPosition = m_detector.HitPosition;
					// detectedItemDef was just set to the default id, so TestEntityForPickup fills
					// it whenever an inventory exists; without one it stays default and pickupTime
					// stays 0.
					if (detectedItemDef == new MyDefinitionId())
					{
						if (m_inventory != null && m_inventory.TestEntityForPickup(entity, hitPosition, out detectedItemDef, true, true, false) == null)
						{
							return;
						}
					}

					// mod nobody or no permissions -> no pickup
					var blockComponent = entity.Get<MyBlockComponent>();
					// A block entity is checked for permission through its parent, a grid entity
					// through itself below.
					if (blockComponent != null)
					{						
						var itemDef = MyDefinitionManager.Get<MyBlockItemDefinition>(detectedItemDef);
						if (itemDef == null)
						{
							return;
						}

						// Clearing the id skips the pickup time lookup, so a lone floating block
						// is taken instantly.
						if (!blockComponent.GridData.Entity.Physics.IsStatic && blockComponent.GridData.BlockCount == 1)
						{
							detectedItemDef = new MyDefinitionId();
						}

						if (!HasPermissions(entity.Parent))
						{
							m_cannotPickupNotification.SetTextFormatArguments(blockComponent.Block.Definition.DisplayNameText);
							MyHud.Notifications.Add(m_cannotPickupNotification);
							return;
						}
					}

					var gridData = entity.Get<MyGridDataComponent>();
					if (gridData != null)
					{						
						var itemDef = MyDefinitionManager.Get<MyBlockItemDefinition>(detectedItemDef);
						if (itemDef == null)
						{
							return;
						}

						//give to floating blueprint immediately
						if (gridData.BlockCount == 1 && !gridData.Entity.Physics.IsStatic)
						{
							detectedItemDef = new MyDefinitionId();
							pickupTime = 0;
						}

						if (!HasPermissions(entity))
						{
							m_cannotPickupNotification.SetTextFormatArguments(itemDef.DisplayNameText);
							MyHud.Notifications.Add(m_cannotPickupNotification);
							return;
						}
					}

					// Time comes back in seconds; StartPickupTimer turns it into milliseconds.
					if (detectedItemDef != new MyDefinitionId())
					{
						m_definition.GetPickupTime(detectedItemDef, out pickupTime);
					}
				}

				// instant pickup if time not set
				if (pickupTime == 0)
				{
					// PerformPickup reads m_pickingEntity, so it must be set first on the instant
					// path.
					m_pickingEntity = entity;
					PerformPickup(this.m_detector);
				}
				else
				{
					// otherwise start the pickup timer
					StartPickupTimer(entity, pickupTime);
				}
			}
		}

		/// <summary>
		/// Called repeatedly while the pickup input is held. A different target cancels a running
		/// timer; with no pickup running, any detected entity starts PickUp again; otherwise the
		/// timer is checked.
		/// </summary>
		public override void PickUpContinues()
		{
			var entity = m_detector.DetectedEntity;
			entity = GetPickupEntity(entity);

			if (m_pickingEntity != null && entity != m_pickingEntity)
			{
				// stop using the current entity
				PickUpFinished(false);
				return;
			}
			
			if (entity != null && entity != m_pickingEntity)
			{
				// stop using the current entity
				PickUpFinished(false);

				// and pickup the new one as instant pickup
				PickUp();
				return;
			}

			if (m_pickingEntity != null && m_time > 0d)
			{
				// Example: started at 10,000 ms with a 2 s time gives m_time 12,000, and the first
				// call after 12,000 ms completes the pickup.
				if (MySession.Static.ElapsedGameTime.TotalMilliseconds > m_time)
				{
					PerformPickup(m_detector);
					m_time = 0d;
					CleanupWheel();
				}
			}
		}

		/// <summary>
		///	find actual entity instead of artificial terminal entity 
		/// </summary>
		private MyEntity GetPickupEntity(MyEntity fromEntity)
		{						
			// For design and warehouse boards
			if (fromEntity?.Tags is CollectionReader<MyStringHash> tags)
			{
				// Blueprint-tagged entities, such as design and warehouse boards, are never picked
				// up.
				if (tags.Contains(MyGridFamilyDefinition.BlueprintGridTag))
					return null;
			}

			MyGridDataComponent gridData;
			MyBlock block;
			// Only the possibly replaced fromEntity is used; gridData and block are discarded, and
			// the zero vector is passed instead of the detector's hit position.
			GetPickUpBlock(ref fromEntity, Vector3D.Zero, out gridData, out block);
			return fromEntity;
		}

		/// <summary>
		/// Timer, wheel, sound and busy flag are reset either way; with fromTap true,
		/// m_pickingEntity is kept.
		/// </summary>
		public override void PickUpFinished(bool fromTap = false)
		{
			m_time = 0d;
			CleanupWheel();

			m_isPickingUp = false;

			if (!fromTap)
			{
				m_pickingEntity = null;
			}
		}

		void StartPickupTimer(VRage.Game.Entity.MyEntity pickingEntity, int pickupTime)
		{
			// we are already picking up something
			if (m_isPickingUp)
				return;
			m_isPickingUp = true;

			// add and update cooldown wheel
			if (m_definition != null)
			{
				// Wheel duration is the same pickupTime value used for m_time below.
				m_wheel = new MyGuiControlCountdownWheel(m_definition.WheelPosition, m_definition.WheelTexture, new Vector2(m_definition.WheelSize, m_definition.WheelSize), pickupTime,
					m_definition.WheelRadiansPerSecond, m_definition.WheelScale);
			}
			else
			{
				m_wheel = new MyGuiControlCountdownWheel(new Vector2(0.5f, 0.45f), @"Textures\GUI\Icons\ProgressCircle128.dds", new Vector2(128.0f, 128.0f), pickupTime, 2.0f * (float)Math.PI, 0.36f);
			}
			var hud = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudBase>();
			// Without a HUD screen the wheel is not shown, but the timer still runs.
			if (hud != null)
			{
				hud.Controls.Add(m_wheel);
			}
			// Seconds to milliseconds, e.g. 3 s at 5,000 ms gives 8,000.
			m_time = MySession.Static.ElapsedGameTime.TotalMilliseconds + (pickupTime * 1000);
			m_pickingEntity = pickingEntity;

			// play pickup sound
			if (m_soundEmitter.AttachedEntity == null && Entity != null)
			{
				m_soundEmitter.AttachToEntity(Entity);
			}
			// CleanupWheel stops this sound when the pickup ends or is cancelled.
			m_soundEmitter.PlaySound(PickUpSound, false, false, false, false);
			m_soundEmitter.Update();
		}
		/// <summary>
		/// Gatherable use objects run their own primary action instead of the inventory path.
		/// </summary>
		private void PerformPickup(MyCharacterDetectorComponent detectorComponent)
		{
			if (detectorComponent != null && detectorComponent.UseObject is MyUseObjectGatherable)
			{
				detectorComponent.UseObject.Use(detectorComponent.UseObject.GetPrimaryAction(), Entity);
				return;
			}
			
			Vector3D? detectorHitPosition = null;
			if (detectorComponent != null)
			{
				detectorHitPosition = new Vector3D?(detectorComponent.HitPosition);
			}
			if (m_inventory != null)
			{
				MyDefinitionId id;
				if (m_inventory.TestEntityForPickup(m_pickingEntity, detectorHitPosition, out id, true, true, false) != null)
				{
					// Subscribed before PickUpEntity so the handler sees the event; the handler
					// removes itself.
					this.OnPickupEventFired += MyMedievalCharacterPickupComponent_OnPickupEventFired;
					PickUpEntity(m_pickingEntity, 1);
				}
				// The crosshair is removed whether or not the item test passed.
				MyHud.Crosshair.RemoveFromOverlayUpdate(this);
			}
		}

		/// <summary>
		/// Handles one pickup event: particle effect, a HUD sound only for the controlled
		/// character, then the entity goes into the inventory and the target is cleared.
		/// </summary>
		private void MyMedievalCharacterPickupComponent_OnPickupEventFired(MyCharacterPickupComponent pickupComponent)
		{
			// not picking up -> return
			if (m_pickingEntity == null)
				return;

			// Particle effect 
			if (m_pickingEntity != null && m_pickingEntity.PositionComp != null)
			{
				pickupComponent.PlayPickupParticleEffect(m_pickingEntity.PositionComp.GetPosition(), m_pickingEntity.DefinitionId);
			}
			
			if (MySession.Static.ControlledEntity == pickupComponent.Entity)
			{
				MyGuiAudio.PlaySound(MyGuiSounds.HudItem);
			}

			// Unsubscribing here keeps one subscription per PerformPickup from firing on later
			// pickups.
			this.OnPickupEventFired -= MyMedievalCharacterPickupComponent_OnPickupEventFired;

			// this will be picked up by player local inventory
			m_inventory.AddEntity(m_pickingEntity);

			m_pickingEntity = null;
		}

		/// <summary>
		/// Removes the wheel from whichever screen owns it and stops the pickup sound; safe to call
		/// when no wheel exists.
		/// </summary>
		void CleanupWheel()
		{
			if (m_wheel != null)
			{
				if (m_wheel.Owner != null)
				{
					// remove from hud
					var hud = (m_wheel.Owner as MyGuiScreenBase);
					if (hud != null)
					{
						hud.Controls.Remove(m_wheel);
					}
				}			
				m_wheel = null;
			}

			if (m_soundEmitter.IsPlaying)
				m_soundEmitter.StopSound();
		}

		/// <summary>
		/// Lets find out, whether we are allowed to pickup just entity, which is about to pickup.
		/// </summary>
		private bool HasPermissions(VRage.Game.Entity.MyEntity entityToPickup)
		{
			if (entityToPickup == null
				|| entityToPickup.MarkedForClose)
			{
				return false;
			}

			if (entityToPickup.PositionComp == null)
				return false;

			//Prevent users from picking up things around others base tiles.
			if (entityToPickup.Physics != null && entityToPickup.Physics.IsStatic 
				&& MyAreaPermissionSystem.Static != null && !MyAreaPermissionSystem.Static.HasPermission(MySession.Static.LocalIdentityId,
				entityToPickup.PositionComp.GetPosition(), MyPermissionsConstants.QuickDeconstruct))
			{
				return false;
			}

			return true;
		}

		private void OnCharacterDead(MyEntity character)
		{
			// Ignores deaths of any entity other than this character.
			if (character != Entity)
			{
				return;
			}

			// A dying character drops its running pickup without performing it.
			CleanupWheel();

			m_isPickingUp = false;
			m_pickingEntity = null;
		}

		protected override void PlayPickupAnimation(VRage.Game.Entity.MyEntity actee, int amount)
		{
			base.PlayPickupAnimation(actee, amount);

			// A pickup interrupts any swing in progress.
			var combatComponent = Entity.Get<MyCombatComponent>();
			if (combatComponent != null)
			{
				combatComponent.InterruptSwing();
			}
		}

		#region IMyCrosshairStateInfo 

		/// <summary>
		/// Yields exactly one icon for the current reason; Denied falls to the default case.
		/// </summary>
		public IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			switch (m_pickupReasonType)
			{
				case PickupReasonType.NoPermission:
					yield return new MyCrosshairIconInfo(PickupIconNoPermission);
					yield break;
				case PickupReasonType.SmallGrid:
					yield return new MyCrosshairIconInfo(PickupIcon);
					yield break;
				case PickupReasonType.FloatingSmallGrid:
					yield return new MyCrosshairIconInfo(PickupFloatingIcon);
					yield break;
				case PickupReasonType.Damaged:
					yield return new MyCrosshairIconInfo(PickupIconDamaged);
					yield break;
				default:
					yield return new MyCrosshairIconInfo(PickupIconDenied);
					yield break;
			}
        }

		/// <summary>
		/// No hint texts are given for pickup.
		/// </summary>
		public IEnumerable<string> GetHintTexts()
		{
			yield break;

		}

		#endregion

	}
}
