/*
 * Search condition that finds definitions linked to items whose name matches, using a map supplied
 * by the caller from item definitions to sets of definition ids. Init gathers the items whose
 * display name contains the search text. Match accepts a definition whose id appears in the id set
 * of any gathered item.
 */
using System;
using System.Collections.Generic;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Collections;

namespace Medieval.GameSystems.Search
{
    internal class MyUsageSearch : IMySearchCondition
    {
        private MyHashSetDictionary<MyVisualDefinitionBase, MyDefinitionId> m_usageMap;
        private HashSet<MyVisualDefinitionBase> m_matchingItems = new HashSet<MyVisualDefinitionBase>();

        public MyUsageSearch(MyHashSetDictionary<MyVisualDefinitionBase, MyDefinitionId> data)
        {
            m_usageMap = data;
        }

        public void Init(string searchString)
        {
            m_matchingItems.Clear();
            if (string.IsNullOrEmpty(searchString))
            {
                return;
            }

            foreach (MyVisualDefinitionBase itemDefinitionBase in m_usageMap.Keys)
            {
                // Items with no display name cannot match and are skipped.
                if (string.IsNullOrEmpty(itemDefinitionBase.DisplayNameText))
                {
                    continue;
                }

                if (itemDefinitionBase.DisplayNameText.Contains(searchString, System.StringComparison.OrdinalIgnoreCase))
                {
                    m_matchingItems.Add(itemDefinitionBase);
                }
            }
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            if (definition == null)
            {
                return false;
            }

            if (m_matchingItems == null || m_matchingItems.Count == 0)
            {
                // Here empty text, or text that matched no item, rejects every definition.
                return false;
            }

            foreach (var item in m_matchingItems)
            {
                HashSet<MyDefinitionId> value;
                // For example, text "iron" gathers an item named "Iron Ingot"; if its set holds
                // the id of definition D, Match(D) returns true.
                if (m_usageMap.TryGet(item, out value))
                {
                    if (value.Contains(definition.Id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public string DisplayName => MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Usage);
        public string Description => MyTexts.GetString(MyMedievalTexts.Description_Search_Usage);
    }
}
