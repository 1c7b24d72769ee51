/*
 * Lets a character equip items from its inventory through named input actions. The actions and the
 * item each one targets come from the action mapping in the component's definition. When the
 * component enters the scene, it caches the equipment component and an inventory, then registers a
 * handler in the controller's input context for each mapped action. When an action fires, the
 * handler searches the inventory for the mapped id. If nothing is found, a HUD notification names
 * the missing item. If an item of that id is already equipped, the last item this component put on
 * the toolbar is unequipped. Otherwise the found item is added to the local toolbar.
 */
using Medieval.Constants;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Character;
using Sandbox.Definitions;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.ObjectBuilders.Components.Character;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Character
{
    [MyComponent(typeof(MyObjectBuilder_QuickEquipComponent))]
    public class MyQuickEquipComponent : MyEntityComponent
    {
        private int m_lastSelectedToolbarSlot = -1;

        private MyQuickEquipComponentDefinition m_definition;
        private MyEntityEquipmentComponent m_equipment;
        private MyInventoryBase m_inventory;

        /// <summary>
        /// Records the item from the latest EquipAutoswitchTarget call; UnquipAutoswitchTarget acts
        /// on this item.
        /// </summary>
        private MyEquipmentItem m_lastEquippedItem;

        /// <summary>
        /// Reused for every missing-item message; SetAutoswitchTarget fills in its text before each
        /// display.
        /// </summary>
        private MyHudNotification m_autoswitchTargetNotFound = new MyHudNotification(MyMedievalTexts.Notification_ItemAutoswitch_MissingItem,
                                                                                        2500,
                                                                                        null,
                                                                                        (Vector4)MyGuiConstants.NOTIFICATION_COLOR_ERROR,
                                                                                        MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                                                                                        0,
                                                                                        MyNotificationLevel.Control);

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // A definition of another type leaves this null, and SetupContext then registers no
            // actions.
            m_definition = definition as MyQuickEquipComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Prefer the equipment component's inventory, and fall back to the entity's main
            // inventory only when that yields nothing.
            m_equipment = Container.Get<MyEntityEquipmentComponent>();
            if (m_equipment != null)
            {
                m_inventory = m_equipment.Inventory;
            }
            if (m_inventory == null)
            {
                m_inventory = base.Entity.GetInventory(MyCharacterConstants.MainInventory);
            }
            // Runs after Init has stored m_definition, because registration reads the action
            // mapping from it.
            SetupContext();
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();
            m_definition = null;
            m_equipment = null;
            m_inventory = null;
        }

        private void SetupContext()
        {
            var occ = Container.Get<MyEntityControllerComponent>();
            if (occ == null || occ.InputContext == null || m_definition == null)
            {
                return;
            }
            if (m_definition.ActionMapping == null || m_definition.ActionMapping.Count == 0)
            {
                return;
            }
            var context = occ.InputContext;
            foreach (var entry in m_definition.ActionMapping)
            {
                // An action name that is already in the context keeps its existing handler, so
                // this component does not bind to it.
                if (!context.HasAction(entry.Key))
                {
                    // Register action into context
                    var id = entry.Value;
                    // Each handler ignores the event data and passes the definition id mapped to
                    // its action name.
                    context.RegisterAction(entry.Key,
                        (ref MyInputContext.ActionEvent evt) => this.TriggerAutoswitch(id));
                }
            }
        }

        private void SetAutoswitchTarget(MyDefinitionId definitionId)
        {
            // The id may name an item or a tag; either way the definition's display name fills the
            // notification's format argument.
            var definition = MyInventoryItemDefinition.GetItemOrTagDefinition(definitionId);
            if (definition != null)
            {
                m_autoswitchTargetNotFound.SetTextFormatArguments(new object[] { definition.DisplayNameText });
            }
            else
            {
                m_autoswitchTargetNotFound.Text = MyStringId.GetOrCompute("You are missing the required item.");
            }
        }

        private void TriggerAutoswitch(MyDefinitionId definitionId)
        {
            if (m_inventory == null)
            {
                // Covers the case where OnAddedToScene found no inventory; the lookup is repeated
                // on each trigger until one is found.
                m_inventory = Container.Get<MyInventoryBase>();
            }
            if (m_inventory == null)
            {
                return;
            }

            // Fuzzy lookup, so a requested id can match an item whose own id differs.
            var item = m_inventory.FindItemFuzzy(definitionId);
            if (item == null)
            {
                SetAutoswitchTarget(definitionId);
                MyHud.Notifications.Add(m_autoswitchTargetNotFound);
                return;
            }

            // Check if item is equipped
            if (m_equipment != null)
            foreach (var equipment in m_equipment.EquippedItems)
            {
                // Compares the found item's own definition id, not the requested id.
                if (equipment.DefinitionId == item.DefinitionId)
                {
                    // We want to autoswitch to the item that is requested.
                    // However, in this case it appears already to be equipped,
                    // Therefore, we should just unequip it instead
                    UnquipAutoswitchTarget();
                    return;
                }
            }

            // All conditions are met
            EquipAutoswitchTarget(definitionId);
        }

        private void EquipAutoswitchTarget(MyDefinitionId id)
        {
            // Repeats the inventory lookup; if the match is not an equipment item, this is null
            // and the toolbar is left unchanged.
            m_lastEquippedItem = MyInventoryTagExtensions.FindItemFuzzy(m_inventory, id) as MyEquipmentItem;
            if (m_lastEquippedItem != null)
            {
                MyToolbarHelper.AddItemToToolbar(MyLocalToolbar.Current, m_lastEquippedItem, true, true);
            }
        }

        private void UnquipAutoswitchTarget()
        {
            if (m_lastEquippedItem != null)
            {
                // Does nothing if no equip has been recorded yet.
                m_equipment.UnequipItem(m_lastEquippedItem, false);
            }
        }
    }
}
