/*
 * Gives a hand tool that plows voxel terrain. When the primary action starts, it checks three
 * things: there is a closest planet, the farming system reports the aimed spot as plowable, and
 * the controlling player has Mining area permission. Failures are reported as HUD notifications,
 * but only to the local character. Hit plows only on the server and wears the tool by one
 * durability point when the plow succeeds. While a voxel is targeted, a periodic PlowingCheck
 * refreshes the plowable and permission flags, which choose the crosshair icon and hint text. A
 * combat swing in progress blocks the tool, while a combat mode that is wanted but not yet
 * swinging is interrupted when aiming at terrain.
 */
using System.Collections.Generic;
using Medieval.Constants;
using Medieval.Entities.Components.Combat;
using Medieval.GameSystems;
using Medieval.GameSystems.Tools;
using Medieval.ObjectBuilders.GUI;
using Sandbox.Definitions.Equipment;
using Sandbox.Definitions.Inventory;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Logging;
using VRage.Systems;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof (MyObjectBuilder_PlowingToolBehaviorDefinition), true)]
	public class MyPlowingItemBehavior : MyToolBehaviorBase
	{
		/// <summary>
		/// Icon names for the crosshair. GetIconsInternal picks one of them from m_isPlowable and
		/// m_targetAccesableIcon.
		/// </summary>
		private readonly MyStringHash PlowIcon = MyStringHash.GetOrCompute("Plow");
		private readonly MyStringHash PlowDeniedIcon = MyStringHash.GetOrCompute("Plow_Denied");
		private readonly MyStringHash PlowBadSurfaceIcon = MyStringHash.GetOrCompute("Plow_Bad_Surface");
		/// <summary>
		/// These are static, so every instance shares them and each Init replaces the previous
		/// pair.
		/// </summary>
		private static MyHudNotification m_cannotEditVoxelNotification;
		private static MyHudNotification m_incorrectVoxelNotification;

		private MyVoxelBase m_targetVoxel;
		private MyFarmingSystem m_farmingSystem;
		/// <summary>
		/// m_targetValidIcon is true while a voxel is targeted. m_targetAccesableIcon caches
		/// CanPlow for the icons. m_isPlowable is written both by Start and by PlowingCheck.
		/// </summary>
		private bool m_targetValidIcon;
		private bool m_targetAccesableIcon;
		private bool m_isPlowable;
		private MyCombatComponent m_combatComponent;

		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			m_farmingSystem = MySession.Static.Components.Get<MyFarmingSystem>();
			m_cannotEditVoxelNotification = new MyHudNotification(MyMedievalTexts.NotificationPlowingDenied, 2500, null,
				MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2);
			// The invalid-surface text takes a format argument, which Start fills with the item's
			// display name.
			m_incorrectVoxelNotification = new MyHudNotification(MyMedievalTexts.NotificationPlowingInvalidSurface, 2500, null,
				MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2);
			// May be null for holders without combat, so every use of it is null-checked.
			m_combatComponent = Holder.Get<MyCombatComponent>();
		}

		/// <summary>
		/// Caches the target as a voxel. The combat rules are the same as in CanUseTool but keyed
		/// on this cached result.
		/// </summary>
		protected override bool ValidateTarget()
		{
			m_targetVoxel = Target.Entity as MyVoxelBase;
			var result = m_targetVoxel != null;

			if (m_combatComponent != null)
			{
				// A swing in progress always rejects the target. A wanted but idle combat mode is
				// interrupted only when the target is a voxel; otherwise it rejects.
				if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
				{
					if(!m_combatComponent.IsSwinging && result)
						m_combatComponent.InterruptSwing();
					else
						return false;
				}
			}
			return result;
		}

		protected override bool CanUseTool()
		{
			var targetEntityValid = Target.Entity is MyVoxelBase;

			if (m_combatComponent != null)
			{
				if (m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
				{
					if (!m_combatComponent.IsSwinging && targetEntityValid)
						m_combatComponent.InterruptSwing();
					else
						return false;
				}
			}
			return base.CanUseTool();
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			if (action != MyHandItemActionEnum.PrimaryAction)
				return false;

			// m_targetVoxel comes from ValidateTarget or OnTargetEntityChanged, so null here means
			// no voxel is aimed at.
			if (m_targetVoxel == null)
			{
				MyLog.Default.WriteLine("Incorrect target (which should be voxel). Should fail already on GetStateForTarget(). Please check.");
				return false;
			}

			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(TargetingComponent.Detected.Position);
			if (planet == null)
				return false;

			// The result is stored so the crosshair reflects the latest check until PlowingCheck
			// runs again.
			m_isPlowable = m_farmingSystem.IsPlowable(planet, TargetingComponent.Detected.Position);
			if (!m_isPlowable)
			{
				if (Holder == MySession.Static.LocalCharacter)
				{
					var def = Item.GetDefinition();
					// "UNKNOWN" stands in for the item name when the item has no definition.
					m_incorrectVoxelNotification.SetTextFormatArguments(def != null ? def.DisplayNameText : "UNKNOWN");
					MyHud.Notifications.Add(m_incorrectVoxelNotification);
				}
				return false;
			}


			// Permission is checked after the surface check, so a bad surface reports the surface
			// message rather than the denial.
			if (!CanPlow())
			{
				if (Holder == MySession.Static.LocalCharacter)
					MyHud.Notifications.Add(m_cannotEditVoxelNotification);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false when there is no holder, no area permission system, or no player
		/// controlling the holder. Otherwise it asks for Mining permission at the aimed position.
		/// </summary>
		private bool CanPlow()
		{
			var res = false;
			if (Holder != null && MyAreaPermissionSystem.Static != null)
			{
				var player = MyPlayers.Static.GetControllingPlayer(Holder);

				if (player == null)
					return false;

				res = MyAreaPermissionSystem.Static.HasPermission(player.Identity.Id, TargetingComponent.Detected.Position, MyPermissionsConstants.Mining);
			}

			return res;
		}

		protected override void Hit()
		{
			// Clients return without changes; only the server plows and spends durability.
			if (!Sync.IsServer)
				return;
			// Durability drops by one only when Plow reports success.
			if (m_farmingSystem.Plow(Holder, TargetingComponent.Detected.Position))
				UpdateDurability(-1);
		}

		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			// The update is registered only on the change from no voxel to voxel, which avoids
			// adding PlowingCheck twice. It is removed as soon as the target is no longer a voxel.
			bool oldValidState = m_targetVoxel != null;
			m_targetVoxel = myEntityProps.Entity as MyVoxelBase;
			if (m_targetVoxel != null)
			{
				m_targetValidIcon = true;
				if (!oldValidState)
					MyUpdateComponent.Static.AddForUpdate(PlowingCheck, 20);
			}
			else
			{
				m_targetValidIcon = false;
				MyUpdateComponent.Static.RemoveFromUpdate(PlowingCheck);
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();
			// Clearing the flag makes GetIconsStates fall back to the base icons after
			// deactivation.
			m_targetValidIcon = false;
			MyUpdateComponent.Static.RemoveFromUpdate(PlowingCheck);
		}

		[Update(20, true)]
		private void PlowingCheck(long time)
		{
			// PlowingCheck can still fire once after the target is lost, so it does nothing
			// without a valid voxel target.
			if (!m_targetValidIcon)
				return;

			m_targetAccesableIcon = CanPlow();

			// With no planet nearby, the spot is treated as not plowable and the permission flag
			// keeps the value just computed.
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(TargetingComponent.Detected.Position);
			if (planet == null)
			{
				m_isPlowable = false;
				return;
			}

			m_isPlowable = m_farmingSystem.IsPlowable(planet, TargetingComponent.Detected.Position);
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{

			if (m_targetValidIcon)
				return GetIconsInternal();

			return base.GetIconsStates();
		}

		/// <summary>
		/// Icon priority: a bad surface wins over a denied permission. The plain plow icon shows
		/// only when both checks pass, and no icon shows when CanUseTool fails.
		/// </summary>
		private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
		{
			if (!CanUseTool())
				yield break;

			if (!m_isPlowable)
				yield return new MyCrosshairIconInfo(PlowBadSurfaceIcon, MyCrosshairIconInfo.IconPosition.Right, 1.0f, 1.0f);
			else if (m_targetAccesableIcon)
				yield return new MyCrosshairIconInfo(PlowIcon, MyCrosshairIconInfo.IconPosition.Right, 1.0f, 1.0f);
			else
				yield return new MyCrosshairIconInfo(PlowDeniedIcon, MyCrosshairIconInfo.IconPosition.Right, 1.0f, 1.0f);
		}

		/// <summary>
		/// Uses the same priority as the icons, but also yields nothing when no voxel is targeted.
		/// </summary>
		public override IEnumerable<string> GetHintTexts()
		{
			if (!CanUseTool())
				yield break;

			if (!m_targetValidIcon)
				yield break;

			if (!m_isPlowable)
				yield return MyTexts.GetString(MyMedievalTexts.Notification_PlowingToolBehavior_Plowable);
			else if (m_targetAccesableIcon)
				yield return MyTexts.GetString(MyMedievalTexts.Notification_PlowingToolBehavior_Accessible);
			else
				yield return MyTexts.GetString(MyMedievalTexts.Notification_PlowingToolBehavior);
		}
	}
}
