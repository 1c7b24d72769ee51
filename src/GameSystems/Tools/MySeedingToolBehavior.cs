/*
 * Plants seeds from a held seed bag into voxel ground through the session's farming system, after
 * Init builds one error notification per planting failure kind. While a voxel is targeted,
 * PlantingCheck runs periodically and caches whether the aimed spot is plantable, and that result
 * picks the crosshair icon and the hint. On the primary action, Start checks the hit point again
 * and swaps the HUD error for the local character. It returns false unless planting is possible,
 * and Hit then plants and lowers durability on success. Deactivate and non-voxel targets stop the
 * periodic check.
 */
using System.Collections.Generic;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Logging;
using VRage.Systems;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof(global::ObjectBuilders.Definitions.Tools.MyObjectBuilder_SeedingToolBehaviorDefinition), true)]
	public class MySeedingToolBehavior : MyToolBehaviorBase
	{
		private MyVoxelBase m_targetVoxel;
		private MyFarmingSystem m_farmingSystem;
		/// <summary>
		/// The error currently on the HUD, kept so the next attempt can remove it.
		/// </summary>
		private MyHudNotification m_lastMaterialForSeedingMsg;
		private MyFarmingSystem.PlantingCheckResult m_lastPlantingResult;

		/// <summary>
		/// Start indexes this with any failure result, so every failure kind it can get needs an
		/// entry.
		/// </summary>
		private Dictionary<MyFarmingSystem.PlantingCheckResult, MyHudNotification> m_seedingErrorMessages =
			new Dictionary<MyFarmingSystem.PlantingCheckResult, MyHudNotification>();

		private readonly MyStringHash SeedingIcon = MyStringHash.GetOrCompute("Seeding");
		private readonly MyStringHash SeedingDeniedIcon = MyStringHash.GetOrCompute("Seeding_Denied");
		private readonly MyStringHash SeedingToCloseIcon = MyStringHash.GetOrCompute("Seeding_To_Close");

		private Inventory.MySeedBagHandItem m_seedBag;

		public override void Init(MyEntity holder, MyHandItem item, Sandbox.Definitions.Equipment.MyHandItemBehaviorDefinition definition)
		{
			// The seed bag's definition and id go into every farming-system call; another item
			// type only logs an error here.
			m_seedBag = item as Inventory.MySeedBagHandItem;
			if (m_seedBag == null)
			{
				MyLog.Default.Error("Hand item have to be of type 'MySeedBagHandItem' in order to work with seeding tool behavior");
			}

			base.Init(holder, item, definition);
			m_farmingSystem = MySession.Static.Components.Get<MyFarmingSystem>();
			m_seedingErrorMessages[MyFarmingSystem.PlantingCheckResult.ErrorNoPlanet] =
				new MyHudNotification(MyMedievalTexts.Notification_SeedingError_NoPlanet, 2500, null,
					MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
					0, MyNotificationLevel.Normal);
			m_seedingErrorMessages[MyFarmingSystem.PlantingCheckResult.ErrorInvalidVoxelMaterial] =
				new MyHudNotification(MyMedievalTexts.Notification_SeedingError_InvalidSeedingMaterial, 2500, null,
					MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
					0, MyNotificationLevel.Normal);
			m_seedingErrorMessages[MyFarmingSystem.PlantingCheckResult.ErrorInvalidSlope] =
				new MyHudNotification(MyMedievalTexts.Notification_SeedingError_InvalidSlope, 2500, null,
					MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
					0, MyNotificationLevel.Normal);
			m_seedingErrorMessages[MyFarmingSystem.PlantingCheckResult.ErrorTooCloseToOtherPlant] =
				new MyHudNotification(MyMedievalTexts.Notification_SeedingError_TooCloseToOtherPlant, 2500, null,
					MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
					0, MyNotificationLevel.Normal);
		}

		/// <summary>
		/// Any voxel counts; whether the spot is plantable is judged separately by the farming
		/// system.
		/// </summary>
		protected override bool ValidateTarget()
		{
			m_targetVoxel = Target.Entity as MyVoxelBase;
			return m_targetVoxel != null;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			if (action != MyHandItemActionEnum.Primary)
				return false;

			// Checked at the exact hit point rather than relying on PlantingCheck's cached result,
			// which may lag behind the aim.
			m_lastPlantingResult = m_farmingSystem.IsPlantable(Target.Position, Target.Normal, null, m_seedBag.GetDefinition().Id);
			if (Holder != null && MySession.Static.LocalCharacter == Holder)
			{
				switch (m_lastPlantingResult)
				{
					case MyFarmingSystem.PlantingCheckResult.PlantingOk:
					{
						MyHud.Notifications.Remove(m_lastMaterialForSeedingMsg);
						m_lastMaterialForSeedingMsg = null;

						break;
					}
					default:
					{
						// Only one error stays visible: the old one is removed before this
						// result's message is added, e.g. a slope error replacing a too-close
						// error.
						if (m_lastMaterialForSeedingMsg != null)
						{
							MyHud.Notifications.Remove(m_lastMaterialForSeedingMsg);
						}
						m_lastMaterialForSeedingMsg = m_seedingErrorMessages[m_lastPlantingResult];
						MyHud.Notifications.Add(m_lastMaterialForSeedingMsg);
						break;
					}
				}
			}
			if (m_lastPlantingResult != MyFarmingSystem.PlantingCheckResult.PlantingOk)
				return false;

			return true;
		}

		protected override void Hit()
		{
			// Plant reports its own result, so a spot that turned unplantable since Start costs no
			// durability.
			if (m_farmingSystem.Plant(Holder, Target.Position, Target.Normal, m_seedBag.GetDefinition(), m_seedBag.GetDefinition().Id) == MyFarmingSystem.PlantingCheckResult.PlantingOk)
			{
				// one pcs of seeds was planted so reduce durability by 1
				UpdateDurability(-1);
			}
		}

		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			// Only a voxel target keeps PlantingCheck registered at interval 20; any other target
			// unregisters it and falls back to the base icons.
			m_targetVoxel = myEntityProps.Entity as MyVoxelBase;
			if (m_targetVoxel != null)
			{
				m_targetValidIcon = true;
				MyUpdateComponent.Static.AddForUpdate(PlantingCheck, 20);
			}
			else
			{
				m_targetValidIcon = false;
				MyUpdateComponent.Static.RemoveFromUpdate(PlantingCheck);
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();
			// Stops the periodic check and the seeding icons once the tool is put away.
			m_targetValidIcon = false;
			MyUpdateComponent.Static.RemoveFromUpdate(PlantingCheck);
		}

		[Update(20, true)]
		private void PlantingCheck(long time)
		{
			if (!m_targetValidIcon)
				return;

			// Reads the targeting component's live detection rather than Target, so the cached
			// result follows the aim between target changes.
			m_targetAccesableIcon = m_farmingSystem.IsPlantable(TargetingComponent.Detected.Position, TargetingComponent.Detected.Normal, null, m_seedBag.GetDefinition().Id);
		}
		
		/// <summary>
		/// True while a voxel is targeted; set on target change and cleared in Deactivate.
		/// </summary>
		private bool m_targetValidIcon;
		/// <summary>
		/// The last periodic check result, not an icon despite the name; it feeds both the icons
		/// and the hints.
		/// </summary>
		private MyFarmingSystem.PlantingCheckResult m_targetAccesableIcon;

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			if (m_targetValidIcon)
				return GetIconsInternal();

			return base.GetIconsStates();
		}

		private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
		{
			if (!CanUseTool())
				yield break;

			// Too close to another plant has its own icon; every other failure shares the denied
			// icon.
			switch (m_targetAccesableIcon)
			{
				case MyFarmingSystem.PlantingCheckResult.PlantingOk:
					yield return new MyCrosshairIconInfo(SeedingIcon, MyCrosshairIconInfo.IconPosition.Center, 1.0f, 1.0f);
					break;
				case MyFarmingSystem.PlantingCheckResult.ErrorTooCloseToOtherPlant:
					yield return new MyCrosshairIconInfo(SeedingToCloseIcon, MyCrosshairIconInfo.IconPosition.Center, 1.0f, 1.0f);
					break;
				default:
					yield return new MyCrosshairIconInfo(SeedingDeniedIcon, MyCrosshairIconInfo.IconPosition.Center, 1.0f, 1.0f);
					break;
			}
		}

		public override IEnumerable<string> GetHintTexts()
		{
			// No hint unless the tool is usable and a voxel is targeted; the text then mirrors the
			// icon choice.
			if (!CanUseTool())
				yield break;

			if (!m_targetValidIcon)
				yield break;

			switch (m_targetAccesableIcon)
			{
				case MyFarmingSystem.PlantingCheckResult.PlantingOk:
					yield return MyTexts.GetString(MyMedievalTexts.Notification_SeedingToolBehavior_PlantingOk);
					break;
				case MyFarmingSystem.PlantingCheckResult.ErrorTooCloseToOtherPlant:
					yield return MyTexts.GetString(MyMedievalTexts.Notification_SeedingToolBehavior_ErrorTooCloseToOtherPlant);
					break;
				default:
					yield return MyTexts.GetString(MyMedievalTexts.Notification_SeedingToolBehavior);
					break;
			}
		}
	}
}
