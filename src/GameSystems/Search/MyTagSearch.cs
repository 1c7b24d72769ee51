/*
 * Search condition that limits definitions to members of item tags. The constructor caches all tag
 * definitions once. Init selects the tags whose subtype name or display name contains the search
 * text. Match accepts a definition listed in any selected tag, and for a block it first looks up
 * the block's inventory item definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;

namespace Medieval.GameSystems.Search
{
    internal class MyTagSearch : IMySearchCondition
    {
        private readonly List<MyItemTagDefinition> m_allTags = new List<MyItemTagDefinition>();
        /// <summary>
        /// A set, so a tag matched by both its subtype and its display name is kept once.
        /// </summary>
        private readonly HashSet<MyItemTagDefinition> m_applicableTags = new HashSet<MyItemTagDefinition>();

        public MyTagSearch()
        {
            var all = MyDefinitionManager.GetOfType<MyItemTagDefinition>();
            if (all == null)
            {
                return;
            }

            m_allTags.AddRange(all);
        }

        public void Init(string searchString)
        {
            // Cleared first, so empty search text leaves no tag selected.
            m_applicableTags.Clear();
            if (string.IsNullOrEmpty(searchString) || m_allTags == null || m_allTags.Count == 0)
            {
                return;
            }

            foreach (MyItemTagDefinition tag in m_allTags)
            {
                if (tag.Id.SubtypeName.Contains(searchString, System.StringComparison.OrdinalIgnoreCase))
                {
                    m_applicableTags.Add(tag);
                }

                if (tag.DisplayNameText != null && tag.DisplayNameText.Contains(searchString, System.StringComparison.OrdinalIgnoreCase))
                {
                    m_applicableTags.Add(tag);
                }
            }
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            if (definition == null)
            {
                return false;
            }

            // With no tags selected, whether from empty text or from text that matched no tag,
            // every non-null definition is accepted.
            if (m_applicableTags == null || m_applicableTags.Count == 0)
            {
                return true;
            }

            MyVisualDefinitionBase item = definition;
            if (definition is MyBlockDefinition)
            {
                // Tags list inventory items, so a block is compared through its item definition
                // when one is returned, and by itself otherwise.
                MyInventoryItemDefinition inv = MyInventoryBlockItem.GetOrCreateDefinition(definition.Id);
                if (inv != null)
                {
                    item = inv;
                }
            }

            foreach (var tag in m_applicableTags)
            {
                if (tag.Items.Contains<MyVisualDefinitionBase>(item))
                {
                    return true;
                }
            }

            return false;
        }

        public string DisplayName => MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Tag);
        public string Description => MyTexts.GetString(MyMedievalTexts.Description_Search_Tag);
    }
}
