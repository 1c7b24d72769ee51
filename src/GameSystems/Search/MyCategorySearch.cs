/*
 * Filters definitions down to those covered by search categories whose subtype name or display
 * name contains the search text, ignoring case. The constructor takes a snapshot of all category
 * definitions once, Init picks the matching categories into a set, and Match accepts a definition
 * that any picked category lists by its full id or by its bare type id. It also accepts an
 * inventory item that shares a tag with a picked category. Init must run before Match, because the
 * chosen set persists between calls.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.GameSystems.Search
{
    class MyCategorySearch : IMySearchCondition
    {
        private readonly List<MySearchCategoryDefinition> m_allCategories = new List<MySearchCategoryDefinition>();
        private readonly HashSet<MySearchCategoryDefinition> m_applicableCategories = new HashSet<MySearchCategoryDefinition>();

        public MyCategorySearch()
        {
            var definitions = MyDefinitionManager.GetOfType<MySearchCategoryDefinition>();
            // With no category definitions the list stays empty, so Init always returns early and
            // Match accepts every non-null definition.
            if (definitions == null)
            {
                return;
            }

            m_allCategories.AddRange(definitions);
        }

        public void Init(string searchString)
        {
            // Cleared before the early return, so an empty search also drops the categories picked
            // by a previous Init.
            m_applicableCategories.Clear();

            if (string.IsNullOrEmpty(searchString) || m_allCategories == null || m_allCategories.Count == 0)
            {
                return;
            }

            foreach (var category in m_allCategories)
            {
                // The subtype is checked first and the display name only as a fallback; the hash
                // set would keep one entry per category either way. Searching "wood" matches a
                // subtype "OakWood" because case is ignored.
                if (category.Id.SubtypeName.Contains(searchString, System.StringComparison.OrdinalIgnoreCase))
                {
                    m_applicableCategories.Add(category);
            }
                else if (category.DisplayNameText != null
                         && category.DisplayNameText.Contains(searchString, System.StringComparison.OrdinalIgnoreCase))
                {
                    m_applicableCategories.Add(category);
                }
            }
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            if (definition == null)
            {
                return false;
            }

            // An empty set means no filter. This covers an empty search and also a search that
            // named no category, so both let every non-null definition through.
            if (m_applicableCategories == null || m_applicableCategories.Count == 0)
            {
                return true;
            }

            foreach (var category in m_applicableCategories)
            {
                // The second check builds an id from the type alone, so a category entry with a
                // type and no subtype covers every definition of that type.
                if (category.Contains(definition.Id) || category.Contains(new MyDefinitionId(definition.Id.TypeId)))
                {
                    return true;
                }

                if (category.Tags != null && category.Tags.Count > 0)
                {
                    // Tag matching applies only to inventory items; other definitions can match
                    // only through the id checks above.
                    var item = definition as MyInventoryItemDefinition;
                    if (item != null && item.Tags != null && item.Tags.Count > 0)
                    {
                        foreach (var tag in category.Tags)
                        {
                            if (item.Tags.Contains(tag))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public string DisplayName => VRage.MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Category);

        public string Description => VRage.MyTexts.GetString(MyMedievalTexts.Description_Search_Category);
    }
}
