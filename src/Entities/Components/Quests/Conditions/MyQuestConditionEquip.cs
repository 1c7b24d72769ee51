/*
 * Completes once the quest owner has any of the definition's allowed items equipped. On the
 * server, activation completes immediately in three cases: the allowed list is empty, the owner
 * has no equipment component, or an allowed item is already equipped. Otherwise it keeps the
 * equipment component and listens for equip events until deactivation unsubscribes and clears it.
 * The description names a single item directly, or joins the display names of several items with
 * commas.
 */
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Entities.Components;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using System.Collections.Generic;
using System.Linq;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionEquip))]
	public class MyQuestConditionEquip : MyQuestConditionBase
	{
		// on the server since the equipment is only available there
		private MyEntityEquipmentComponent m_equipmentComponent;

		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			return base.Serialize();
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			if (!Sync.IsServer)
				return;

			var def = m_definition as MyQuestConditionEquipDefinition;
			if (def.AllowedItems.Count == 0)
			{
				// condition should always be able to be completed
				MarkAsCompleted();
				return;
			}

			// The reference is kept so OnDeactivate unsubscribes from the same component. It stays
			// null when activation completes early, so deactivation then skips the unsubscribe.
			m_equipmentComponent = Owner.Container.Get<MyEntityEquipmentComponent>();
			if (m_equipmentComponent == null)
			{
				// componet should always be present for needed entities
				MarkAsCompleted();
				return;
			}

			// check if already equipped
			foreach(var item in def.AllowedItems)
			{
				if(m_equipmentComponent.IsEquipped(item))
				{
					MarkAsCompleted();
					return;
				}
			}

			// Subscribing only after the already-equipped check means an item equipped before
			// activation is caught by that check rather than by the event.
			m_equipmentComponent.ItemEquipped += equipmentComponent_ItemEquipped;
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			if (!Sync.IsServer)
				return;

			if(m_equipmentComponent != null)
			{
				m_equipmentComponent.ItemEquipped -= equipmentComponent_ItemEquipped;
				m_equipmentComponent = null;
			}
		}

		public override List<string> GetDescription()
		{
			List<string> descriptions = base.GetDescription();
			if (IsCompleted)
			{
				descriptions.AddRange(m_definition.GetCompletedDescription());
			}
			else
			{
				var def = m_definition as MyQuestConditionEquipDefinition;
				if(def.AllowedItems.Count == 1)
				{
					var id = def.AllowedItems.First();
					var itemDef = MyDefinitionManager.Get<MyInventoryItemDefinition>(id);
					string itemName = id.ToString();
					if (itemDef != null)
					{
						itemName = itemDef.DisplayNameText;
					}
					descriptions.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Equip_Active), itemName));
				}
				else if(def.AllowedItems.Count > 1)
				{
					// Items without a definition are left out of the list, unlike the single-item
					// case, which falls back to the id string. For example, three allowed items
					// where one lacks a definition produce "A, B".
					string itemNames = string.Empty;
					foreach (var id in def.AllowedItems)
					{
						var itemDef = MyDefinitionManager.Get<MyInventoryItemDefinition>(id);
						if (itemDef != null)
						{
							if (itemNames.Length > 0)
							{
								itemNames += ", ";
							}							
							itemNames += itemDef.DisplayNameText;
						}
					}
					descriptions.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Equip_List_Active), itemNames));
				}
			}
			return descriptions;
		}

		private void equipmentComponent_ItemEquipped(MyEquipmentItem equippedItem)
		{
			// A single equip of any allowed definition id completes the condition, and other
			// equips are ignored.
			if (((m_definition as MyQuestConditionEquipDefinition).AllowedItems).Contains(equippedItem.DefinitionId))
			{
				MarkAsCompleted();
			}
		}
	}
}
