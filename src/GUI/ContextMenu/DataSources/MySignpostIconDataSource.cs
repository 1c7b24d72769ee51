/*
 * Offers a signpost a grid of icons to display: a leading 'none' entry followed by inventory items
 * and large-grid block definitions that are public or allowed by the non-public flag. The list is
 * built once in the constructor. The selection is a nullable index that wraps in both directions,
 * and each change raises SelectionChanged before setting the sign's displayed item to the chosen
 * definition id. That item is cleared for the 'none' entry or when nothing is selected. Close
 * drops the list and the sign.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Entities.Components;


namespace Medieval.GUI.ContextMenu.DataSources
{
    using Sandbox.Engine.Utils;
    using System.Linq;
    using VRage;
    using VRage.Definitions.Block;
    using VRage.Definitions.Inventory;
    using VRage.Game;
    using VRage.Game.Definitions;
    using VRage.Utils;
    public class MySignpostIconDataSource : 
        IMyGridDataSource<MySignpostIconDataSource.SignpostIconData>,
        IMyArrayDataSource<MySignpostIconDataSource.SignpostIconData>, 
        IMyContextMenuDataSource
    {
        /// <summary>
        /// One icon entry; a null definition yields the localised 'none' entry with no icons and no
        /// id.
        /// </summary>
        public struct SignpostIconData
        {
            public string DisplayName;
            public string[] Icons;
            public MyDefinitionId? DefinitionId;

            public SignpostIconData(MyVisualDefinitionBase definition)
            {
                if (definition == null)
                {
                    DisplayName = MyTexts.GetString(MyMedievalTexts.ContextMenu_SignpostSelectIcon_None);
                    Icons = null;
                    DefinitionId = null;
                    return;
                }
                DisplayName = definition.DisplayNameText;
                Icons = definition.Icons;
                DefinitionId = definition.Id;
            }
            public override int GetHashCode()
            {
                // The hash comes from the definition id alone, so the 'none' entry and a default
                // instance both hash to 0.
                if (DefinitionId.HasValue)
                {
                    return DefinitionId.Value.GetHashCode();
                }
                return 0;
            }
        }

        private MySignpostComponent m_sign;

        private List<SignpostIconData> m_icons = new List<SignpostIconData>();

        public event Action SelectionChanged;

        private int? m_selectedIndex;

        public int? SelectedIndex
        {
            get => m_selectedIndex;
            set
            {
                if (value != m_selectedIndex && Length > 0)
                {
                    // Wraps the index into range, e.g. with Length 5 a value of -1 becomes 4. A
                    // null value stays null; with Length 0 the selection is left as it is.
                    m_selectedIndex = (Length + value) % Length;
                    OnSelectionChanged();
                }
            }
        }

        public int Length => m_icons.Count;
        public MySignpostIconDataSource(MySignpostComponent sign)
        {
            m_sign = sign;

            // With no sign the constructor returns before building the list, which stays empty.
            if (m_sign == null)
                return;

            m_icons.Clear();
            // The 'none' entry is added first and kept out of the set, so it sits at index 0.
            m_icons.Add(new SignpostIconData(null));
            // Candidates are collected in a set so that a definition found more than once is added
            // once.
            HashSet<SignpostIconData> signpostIconData = new HashSet<SignpostIconData>();

            foreach (MyInventoryItemDefinition e in from e in MyDefinitionManager.GetOfType<MyInventoryItemDefinition>()
                                                    where e.Public || MyFakes.ENABLE_NON_PUBLIC_BLOCKS
                                                    select e)
            {
                signpostIconData.Add(new SignpostIconData(e));
            }

            foreach (MyBlockDefinition blockDef in from e in MyDefinitionManager.GetOfType<MyBlockDefinition>()
                                                   where BlockFilter(e)
                                                   select e)
            {
                signpostIconData.Add(new SignpostIconData(blockDef));
            }

            // Entries after index 0 follow the set's enumeration order, not the definition
            // manager's order.
            m_icons.AddRange(signpostIconData);
            m_selectedIndex = null;
        }

        private bool BlockFilter(MyBlockDefinition e)
        {
            if (e == null)
            {
                return false;
            }
            var grid = MyDefinitionManager.Get<VRage.Definitions.Grid.MyGridFamilyDefinition>(e.GridDataDefinitionId);

            // Blocks whose grid data has no grid family definition are left out.
            if (grid == null)
                return false;

            // Public and visible blocks qualify, or any block when the non-public flag is set, and
            // only with the large grid size tag.
            return (e.Public && e.Visible || MyFakes.ENABLE_NON_PUBLIC_BLOCKS) &&
                grid.SizeTag == VRage.Definitions.Grid.MyGridFamilyDefinition.LargeGridTag;
        }
        public SignpostIconData GetData(int index)
        {
            // Out-of-range indices return a default entry with a null name, icons and id.
            if (Length == 0 || index >= Length)
            {
                return new SignpostIconData();
            }
            return m_icons[index];
        }
        public void SetData(int index, SignpostIconData value)
        {
        }

        public void Close()
        {
            m_icons = null;
            m_sign = null;
        }
        public void NextIcon()
        {
            if (SelectedIndex.HasValue)
            {
                // Advances and wraps, e.g. from the last index back to 0; from no selection it
                // starts at the 'none' entry.
                SelectedIndex = (SelectedIndex + 1) % Length;
                return;
            }
            SelectedIndex = new int?(0);
        }

        public void PreviousIcon()
        {
            if (SelectedIndex.HasValue)
            {
                SelectedIndex = (Length + SelectedIndex - 1) % Length;
                return;
            }
            // From no selection the last icon is picked.
            SelectedIndex = new int?(m_icons.Count - 1);
        }
        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
            // Selecting the 'none' entry at index 0 clears the displayed item, since its id is
            // null.
            m_sign.DisplayedItem = (SelectedIndex.HasValue ? m_icons[SelectedIndex.Value].DefinitionId : null);
        }
    }
}
