/*
 * Lets a held tool deliver swings to power-provider components on the entity it targets, so
 * hitting a device can drive the device's crafting. A target is valid only when it has a provider
 * that accepts the held item and that provider belongs to a crafting component with an active
 * recipe. CanUseTool, Start and the crosshair and hint queries all run through that validation
 * before the base rules apply. On each hit, every accepting provider receives the swing, the local
 * camera shakes, and the server spends durability.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Entities.Components.Combat;
using Sandbox.Definitions.Equipment;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components.Entity.Camera;
using VRage.Entity.Block;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Library.Collections;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Crafting.Power
{
	[MyHandItemBehavior(typeof(MyObjectBuilder_PhysicalPowerToolBehaviorDefinition), true)]
	public class MyPhysicalPowerToolBehavior : MyToolBehaviorBase
	{
		private MyPhysicalPowerToolBehaviorDefinition m_definition;
		/// <summary>
		/// Null when the holder has no combat component, in which case the swing checks in
		/// ValidateTarget are skipped.
		/// </summary>
		private MyCombatComponent m_combatComponent;

		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			m_definition = definition as MyPhysicalPowerToolBehaviorDefinition;
			m_combatComponent = base.Holder.Get<MyCombatComponent>();
		}

		protected override bool ValidateTarget()
		{
			if (Target.Entity == null)
				return false;

			var providers = Target.Entity.Components.GetComponents<MyPhysicalPowerProviderComponent>();
			// Taken from a pool, so every exit path below after this point hands it back.
			var acceptingProviders = PoolManager.Get<List<MyPhysicalPowerProviderComponent>>();

			foreach (var provider in providers)
			{
				if (provider.AcceptsItem(Item.DefinitionId))
					acceptingProviders.Add(provider);
			}

			if (acceptingProviders.Count == 0)
			{
				PoolManager.Return(ref acceptingProviders);
				return false;
			}

			var craftingComponents = Target.Entity.Components.GetComponents<MyCraftingComponent>();
			// Reject the target if the crafting component lookup yields null, returning the pooled
			// list first.
			if(craftingComponents == null)
			{
				PoolManager.Return(ref acceptingProviders);
				return false;
			}

			// Set once some crafter with an active recipe lists one of the accepting providers
			// among its PowerProviders; both loops stop at the first match.
			bool validCrafter = false;
			foreach(var crafter in craftingComponents)
			{
				if(crafter.ActiveRecipe != null)
				{
					foreach(var provider in acceptingProviders)
					{
						if(crafter.PowerProviders.Contains(provider))
						{
							validCrafter = true;
							break;
						}
					}
					if(validCrafter)
						break;
				}
			}

			PoolManager.Return(ref acceptingProviders);

			if(!validCrafter)
				return false;


			if (m_combatComponent != null)
			{
				// A swing already in progress rejects the target. If combat mode is only wanted,
				// the pending swing is interrupted and the tool stays usable, so this validation
				// changes combat state.
				if(m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
				{
					if (!m_combatComponent.IsSwinging)
						m_combatComponent.InterruptSwing();
					else
						return false;
				}
			}

			return true;
		}

		protected override bool CanUseTool()
		{
			if (!ValidateTarget())
				return false;

			return base.CanUseTool();
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			if (action != MyHandItemActionEnum.PrimaryAction)
				return false;

			if (!ValidateTarget())
				return false;

			return true;
		}

		/// <summary>
		/// Runs even when the target fails validation, so providers are checked again here and each
		/// accepting one receives the swing.
		/// </summary>
		protected override void Hit()
		{
			if (Target.Entity == null)
				return;

			var providers = Target.Entity.Components.GetComponents<MyPhysicalPowerProviderComponent>();
			bool hasProvider = false;
			foreach (var provider in providers)
			{
				if (provider.AcceptsItem(Item.DefinitionId))
				{
					provider.ReceiveSwing(Item.DefinitionId);
					hasProvider = true;
				}
			}

			// Only the local character's camera shakes, vertically for the primary action and
			// sideways otherwise.
			if (base.Holder == MySession.Static.LocalCharacter && MyCameraComponent.ActiveCamera != null)
				MyCameraComponent.ActiveCamera.Shake.Start(0.1, 0.025, ActiveAction == MyHandItemActionEnum.PrimaryAction ? base.Holder.WorldMatrix.Up : base.Holder.WorldMatrix.Right);

			// Durability drops by one per hit only on the server.
			if (Sync.IsServer)
				UpdateDurability(-1);

			if (MyPlayers.Static.GetControllingPlayer(base.Holder) == null)
				return;

			// The warning appears only for the controlled entity when no provider took the swing.
			// A block's definition name replaces the entity's display name.
			if (!hasProvider && base.Holder == MySession.Static.ControlledEntity)
			{
				string displayNameText = Target.Entity.DisplayNameText;
				MyBlock block = Target.Block;
				if (block != null && block.Definition != null)
				{
					displayNameText = block.Definition.DisplayNameText;
				}
				MyHud.Notifications.Add(new MyHudNotificationDebug(string.Format(MyTexts.GetString(MyMedievalTexts.Notification_BuilderTool_HammerTooWeak), displayNameText), 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.CONTROL));
			}
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			// This is an iterator, so CanUseTool runs only when the sequence is enumerated. Either
			// branch yields no icons, since GetIconsInternal is empty.
			if (!CanUseTool())
			{
				yield break;
			}
			foreach (MyCrosshairIconInfo item in GetIconsInternal())
			{
				yield return item;
			}
		}

		private IEnumerable<MyCrosshairIconInfo> GetIconsInternal()
		{
			yield break;
		}

		public override IEnumerable<string> GetHintTexts()
		{
			// CanUseTool runs, including any swing interrupt, when the sequence is enumerated; no
			// hints are yielded.
			CanUseTool();
			yield break;
		}
	}
}
