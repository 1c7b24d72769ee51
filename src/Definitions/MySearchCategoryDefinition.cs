/*
 * Builds a search category by splitting the builder's listed ids into two groups. Ids of the item
 * tag definition type become tag subtype hashes, and all other ids become entries. Entries are
 * deduplicated through a pooled set before being copied into a list. IndexOf and Contains then
 * search that list linearly.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Collections;
using VRage.Utils;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_SearchCategoryDefinition))]
    public class MySearchCategoryDefinition : MyVisualDefinitionBase
    {
        public IReadOnlyList<MyDefinitionId> Entries => m_entries;

        public IReadOnlyCollection<MyStringHash> Tags => m_tags;

        private List<MyDefinitionId> m_entries = new List<MyDefinitionId>();
        private HashSet<MyStringHash> m_tags = new HashSet<MyStringHash>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var categoryBuilder = (MyObjectBuilder_SearchCategoryDefinition)builder;

            // Clearing first means a repeated Init replaces earlier contents rather than appending
            // to them.
            m_entries.Clear();
            m_tags.Clear();

            if (categoryBuilder.Entries != null)
            {
                // The pooled set drops duplicate ids, and list order follows the set's enumeration
                // order rather than the builder's order. The set is handed back to the pool once
                // its contents are copied.
                var entriesSet = PoolManager.Get<HashSet<MyDefinitionId>>();
                foreach (var entryTag in categoryBuilder.Entries)
                {
                    MyDefinitionId id = entryTag;
                    if (id.TypeId == typeof(VRage.ObjectBuilders.Definitions.Inventory.MyObjectBuilder_ItemTagDefinition))
                    {
                        // Only the subtype is kept, so two tag ids with the same subtype collapse
                        // into one tag.
                        m_tags.Add(id.SubtypeId);
                    }
                    else
                    {
                        entriesSet.Add(id);
                    }
                }

                m_entries.AddRange(entriesSet);
                PoolManager.Return(ref entriesSet);
            }
        }

        /// <summary>
        /// Returns -1 when the id is not an entry; tags are never searched here.
        /// </summary>
        public int IndexOf(MyDefinitionId id)
        {
            return m_entries.IndexOf(id);
        }

        public bool Contains(MyDefinitionId id)
        {
            return m_entries.Contains(id);
        }
    }
}
