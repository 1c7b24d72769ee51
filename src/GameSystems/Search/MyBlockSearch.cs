/*
 * Search condition that filters block definitions by grid size. Init turns the search text into a
 * set of size flags. Match accepts a block whose grid family size tag is among those flags; for a
 * variant group, it accepts the group if any member block passes.
 */
using System;
using System.Linq;
using VRage;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search
{
    internal class MyBlockSearch : IMySearchCondition
    {
        [Flags]
        private enum DesiredCubeSize
        {
            None = 0,
            Large = 1,
            Small = 2,
            Both = 3
        }

        /// <summary>
        /// Starts as Both, so Match before Init accepts both large and small blocks.
        /// </summary>
        private DesiredCubeSize m_desiredCubeSize = DesiredCubeSize.Both;

        public void Init(string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
            {
                m_desiredCubeSize = MyBlockSearch.DesiredCubeSize.Both;
                return;
            }

            // Starts from None, so text in which no part names a size leaves no flag, and every
            // block is then rejected.
            m_desiredCubeSize = DesiredCubeSize.None;
            string[] searchStrings = searchString.Split(' ');
            foreach (string searchPart in searchStrings)
            {
                // A space-separated part counts if it is a case-insensitive prefix of the word.
                // "sm" sets Small and "L" sets Large, while an empty part from doubled spaces is a
                // prefix of both words and sets both.
                if ("small".StartsWith(searchPart, StringComparison.OrdinalIgnoreCase))
                {
                    m_desiredCubeSize |= DesiredCubeSize.Small;
                }

                if ("large".StartsWith(searchPart, StringComparison.OrdinalIgnoreCase))
                {
                    m_desiredCubeSize |= DesiredCubeSize.Large;
                }
            }
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            if (definition is MyBlockVariantsDefinition variants)
            {
                // Each variant is cast to MyBlockDefinition; the group matches if any one variant
                // does.
                return variants.Blocks.Any(x => MatchBlockInternal((MyBlockDefinition) x));
            }

            return MatchBlockInternal(definition);
        }

        private bool MatchBlockInternal(MyVisualDefinitionBase definition)
        {
            var blockDef = definition as MyBlockDefinition;
            if (blockDef != null)
            {
                MyGridFamilyDefinition family = MyDefinitionManager.Get<MyGridFamilyDefinition>(blockDef.GridDataDefinitionId);
                if (family != null)
                {
                    if (m_desiredCubeSize.HasFlag(DesiredCubeSize.Large) && family.SizeTag == MyGridFamilyDefinition.LargeGridTag)
                    {
                        return true;
                    }

                    if (m_desiredCubeSize.HasFlag(DesiredCubeSize.Small) && family.SizeTag == MyGridFamilyDefinition.SmallGridTag)
                    {
                        return true;
                    }
                }
                else if (m_desiredCubeSize.HasFlag(DesiredCubeSize.Large))
                {
                    // A block whose grid family definition is not found counts as large only.
                    return true;
                }
            }

            // Reached for definitions that are not blocks and for blocks whose size tag is not
            // selected.
            return false;
        }

        public string DisplayName => MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Block);
        public string Description => MyTexts.GetString(MyMedievalTexts.Description_Search_Block);
    }
}
