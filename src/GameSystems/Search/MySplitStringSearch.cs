/*
 * Default condition, used when the query has no registered prefix. It matches a definition if any
 * space-separated word appears in its display name, ignoring case. For blocks and block items, it
 * also matches when a word appears in the name of any block group containing the block, for
 * example "oak door" matching a door listed in an "Oak" group. It reads block groups through
 * MySearchSystem.Instance, so it needs a loaded session.
 */
using System;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search
{
    internal class MySplitStringSearch : IMySearchCondition
    {
        private string[] m_names;


        public void Init(string searchString)
        {
            // Empty words from leading, trailing or consecutive spaces are dropped, since Contains
            // on an empty string is true and would match every definition with a non-empty name.
            m_names = !string.IsNullOrWhiteSpace(searchString) 
                ? searchString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) 
                : null;
        } 
        
        public bool Match(MyVisualDefinitionBase definition)
        {
            // An empty or whitespace-only search matches everything, including null.
            if (m_names == null)
            {
                return true;
            }

            if (definition == null)
            {
                return false;
            }

            if (definition.DisplayNameText != null && definition.DisplayNameText.Length > 0)
            {
                foreach (var name in m_names)
                {
                    if (definition.DisplayNameText.Contains(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            var blockDef = definition as MyBlockDefinition;
            var blockItemDef = definition as MyBlockItemDefinition;
            // A block item is resolved to the block definition with the same subtype id; the type
            // id is not compared.
            if (blockItemDef != null)
            {
                blockDef = MyDefinitionManager.Get<MyBlockDefinition>(blockItemDef.Id.SubtypeId, false);
            }

            if (blockDef != null)
            {
                // GetBlockGroups returns null for a block in no group, hence the check below.
                var groups = MySearchSystem.Instance.GetBlockGroups(blockDef);
                if (groups != null)
                {
                    foreach (var blockGroup in groups)
                    {
                        if (!string.IsNullOrWhiteSpace(blockGroup.DisplayNameText))
                        {
                            foreach (var name in m_names)
                            {
                                if (blockGroup.DisplayNameText.Contains(name, System.StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public string DisplayName => VRage.MyTexts.GetString(MyMedievalTexts.DisplayName_Search_SplitString);

        public string Description => VRage.MyTexts.GetString(MyMedievalTexts.Description_Search_SplitString);
    }
}
