/*
 * Lets one toolbar slot hold a set of block variants and place whichever one is selected through
 * the session's grid placer. Init loads the variants definition and registers next and previous
 * actions on an input context. Activate refreshes which variants the owner may use, picks an
 * available one, starts the placer with it and pushes the input context; Deactivate stops the
 * placer and pops the context. The placer's static activation events keep the item's Active flag
 * matched to what the placer is building. Update recomputes availability on each call and
 * deactivates the item when no variant is usable.
 */
using System.Collections.Generic;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Game.ObjectBuilders.Definitions.GUI.Toolbar;
using VRage.Input;
using VRage.Input.Input;
using VRage.Session;
using VRage.Utils;
using Medieval.GameSystems.Building;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Entities.Components;
using Sandbox.Engine.Utils;
using VRage.Game.Components;

namespace Medieval.GUI.Toolbar
{
    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemBlockVariants))]
    public class MyToolbarItemBlockVariants : MyToolbarItemDefinition
    {
        MyBlockVariantsDefinition m_blockVariantsDef;
        MyBlockDefinition m_selectedBlockVariant;
        /// <summary>
        /// Index into m_blockVariantsDef.Blocks, not into the available list, so stepping visits
        /// variants in definition order.
        /// </summary>
        int m_selectedBlockVariantIdx;
        /// <summary>
        /// Variants the owner may currently use, kept in step with Blocks by
        /// UpdateAvailableBlockDefinitions but ordered by when each became available.
        /// </summary>
        List<MyBlockDefinition> m_availableBlockDefinitions = new List<MyBlockDefinition>();

        MyInputContext m_inputContext;
        MyGridPlacer m_gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();

        public override bool Init(MyObjectBuilder_ToolbarItem data)
        {
            bool ret = base.Init(data);

            var builder = data as MyObjectBuilder_ToolbarItemBlockVariants;

            m_blockVariantsDef = MyDefinitionManager.Get<MyBlockVariantsDefinition>(builder.DefinitionId);
            if (m_blockVariantsDef == null)
            {
                return false;
            }

            m_selectedBlockVariant = m_blockVariantsDef.Blocks[0];
            m_selectedBlockVariantIdx = 0;

            // The two actions only fire while this context is pushed; Activate pushes it last, and
            // Deactivate and the placer event handlers pop it.
            m_inputContext = new MyInputContext("Toolbar");
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("NextBlockVariant"), SelectNextBlockVariant);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("PrevBlockVariant"), SelectPrevBlockVariant);


            return ret;
        }

        public override bool Activate()
        {
            if (!base.Activate())
            {
                return false;
            }

            if (m_gridPlacer == null)
            {
                return false;
            }

            UpdateAvailableBlockDefinitions();

            // A selection not available (the first variant before its research) moves to the first
            // variant that is; with none, the item is not activated.
            if (!m_availableBlockDefinitions.Contains(m_selectedBlockVariant))
            {
                // Searching Blocks rather than taking the available list's first entry keeps
                // definition order, since the list's order depends on when each variant became
                // available.
                var firstAvailable = m_blockVariantsDef.Blocks.Find(m_availableBlockDefinitions.Contains);
                if (firstAvailable == null)
                {
                    return false;
                }

                m_selectedBlockVariant = firstAvailable;
                m_selectedBlockVariantIdx = m_blockVariantsDef.Blocks.IndexOf(firstAvailable);
            }

            var entity = OwningToolbar?.Entity as MyEntity;

            if (entity != null
                && Definition!=null)
            {
                var equipmentComp = OwningToolbar.Entity.Get<MyEntityEquipmentComponent>();
                var handItemsComp = OwningToolbar.Entity.Get<MyCharacterHandItemsComponent>();

                if (equipmentComp != null
                    && handItemsComp != null)
                {
                    bool isEquipped = false;

                    // check for equipped main hand
                    isEquipped = handItemsComp.MainHand != null;

                    // check for equipped off hand
                    isEquipped |= (handItemsComp.OffHand != null
                        && ((MyEquipmentItem)handItemsComp.OffHand).HandlesInput);

                    if (isEquipped)
                    {
                        // While a hand item is equipped, activation waits: RequestUnequipping gets
                        // a callback that runs Activate again once the hands are free, and its
                        // result is returned as this call's result.
                        return RequestUnequipping(() => { this.Activate(); });
                    }
                }
            }

            // The placer is only started when the toolbar's owner is the entity the local session
            // controls.
            if (MySession.Static.ControlledEntity != null
                && entity == MySession.Static.ControlledEntity)
            {
                m_gridPlacer.Activate(m_selectedBlockVariant.Id);
            }

            var anim = entity.Components.Get<MyAnimationControllerComponent>();
            anim?.TriggerActionSynced("building");

            m_inputContext.Push();

            return true;

        }

        void SelectNextBlockVariant(ref MyInputContext.ActionEvent evt)
        {
            // Next negates the analog value and Prev passes it unchanged; SelectNextBlockVariant
            // steps the index up for a positive value and down for anything else.
            SelectNextBlockVariant(evt.Flags, -evt.AnalogValue);
        }

        void SelectPrevBlockVariant(ref MyInputContext.ActionEvent evt)
        {
            SelectNextBlockVariant(evt.Flags, evt.AnalogValue);
        }

        /// <summary>
        /// Steps the index by one with wraparound and skips unavailable variants by calling itself
        /// again. For example, with Blocks [A, B, C], index 2 and p1 &gt; 0, the index becomes 3,
        /// exceeds max 2 and wraps to 0. The recursion ends because the available list only holds
        /// entries of Blocks, so when it is non-empty some step reaches one of them.
        /// </summary>
        void SelectNextBlockVariant(MyInputStateFlags flags, float p1)
        {
            if (m_availableBlockDefinitions.Count == 0)
            {
                return;
            }

            if(p1 > 0)
            {
                m_selectedBlockVariantIdx++;
            } else
            {
                m_selectedBlockVariantIdx--;
            }
            var max = m_blockVariantsDef.Blocks.Count - 1;

            if (m_selectedBlockVariantIdx > max)
            {
                m_selectedBlockVariantIdx = 0;
            } else if(m_selectedBlockVariantIdx < 0)
            {
                m_selectedBlockVariantIdx = max;
            }

            var nextBlockDef = m_blockVariantsDef.Blocks[m_selectedBlockVariantIdx];
            if (m_availableBlockDefinitions.Contains(nextBlockDef))
            {
                // The selection is set before the placer is activated, so the activation handler
                // sees the new Id as this item's own and keeps the item active.
                m_selectedBlockVariant = m_blockVariantsDef.Blocks[m_selectedBlockVariantIdx];
                m_gridPlacer.Activate(m_selectedBlockVariant.Id);
            } else
            {
                SelectNextBlockVariant(flags, p1);
            }
            
        }

        public override bool Deactivate()
        {
            if(!base.Deactivate())
            {
                return false;
            }

            MyGridPlacer gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();
            if (gridPlacer == null)
            {
                return false;
            }
            gridPlacer.Deactivate();

            m_inputContext.Pop();

            return true;
        }

        protected override void OnAddedToToolbar()
        {
            base.OnAddedToToolbar();

            // Every item on every toolbar hears each placer activation, which is why the handlers
            // compare block Ids; the handlers are detached again before removal.
            MyGridPlacer.OnPlacerActivated += MyCubeBuilder_OnBuilderActivated;
            MyGridPlacer.OnPlacerDeactivated += MyCubeBuilder_OnBuilderDeactivated;
        }

        protected override void OnBeforeRemovedFromToolbar()
        {
            MyGridPlacer.OnPlacerActivated -= MyCubeBuilder_OnBuilderActivated;
            MyGridPlacer.OnPlacerDeactivated -= MyCubeBuilder_OnBuilderDeactivated;

            base.OnBeforeRemovedFromToolbar();
        }

        private void MyCubeBuilder_OnBuilderActivated(MyDefinitionId blockId)
        {
            // A matching Id means the placer is building this item's selection, even if it was
            // activated elsewhere; any other Id means another item took the placer, so this one
            // steps down and releases its input context.
            if (blockId == m_selectedBlockVariant.Id)
            {
                Active = true;
                OwningToolbar.RefreshItemActivation(this);
            }
            else if (Active)
            {
                Active = false;
                m_inputContext.Pop();
                OwningToolbar.RefreshItemActivation(this);
            }
        }

        private void MyCubeBuilder_OnBuilderDeactivated(MyDefinitionId blockId)
        {
            // only disable active state if this block got deactivated
            if (blockId == m_selectedBlockVariant.Id)
            {
                Active = false;
                m_inputContext.Pop();
                OwningToolbar.RefreshItemActivation(this);
            }
        }

        public override MyToolbarItem.UpdateResult Update(MyToolbar toolbar)
        {
            UpdateAvailableBlockDefinitions();
            // The item stays enabled while at least one variant is usable by the owner.
            bool canEnable = m_availableBlockDefinitions.Count > 0;

            MyToolbarItem.UpdateResult result = MyToolbarItem.UpdateResult.Unchanged;

            result |= ChangeEnabled(canEnable);

            // Only a change to disabled deactivates the item, so later updates that stay disabled
            // do not stop the placer again.
            if (result.HasFlag(MyToolbarItem.UpdateResult.EnabledChanged) && !Enabled)
            {
                Deactivate();
            }

            return result;
        }

        /// <summary>
        /// Only large-grid variants are gated by research. A block with no grid family definition,
        /// a smaller grid, or an owner without a research component counts as available.
        /// </summary>
        bool BlockAvailable(MyBlockDefinition blockDef)
        {
            MyGridFamilyDefinition gridDefinition = MyDefinitionManager.Get<MyGridFamilyDefinition>(blockDef.GridDataDefinitionId);
            if (gridDefinition == null)
            {
                return true;
            }

            var character = OwningToolbar?.Entity?.Get<MyResearchComponent>();

            if (character != null && gridDefinition.SizeTag == MyGridFamilyDefinition.LargeGridTag)
            {
                return character.CanUse(blockDef.Id);
            }
            else
            {
                return true;
            }
        }

        void UpdateAvailableBlockDefinitions()
        {
            // Adds and removes single entries instead of rebuilding the list, so no variant is
            // listed twice.
            foreach (var def in m_blockVariantsDef.Blocks)
            {
                var available = BlockAvailable(def);
                var curAvailable = m_availableBlockDefinitions.Contains(def);

                if (!available && curAvailable)
                {
                    m_availableBlockDefinitions.Remove(def);
                }
                else if (available && !curAvailable)
                {
                    m_availableBlockDefinitions.Add(def);
                }
            }
        }
    }

}
