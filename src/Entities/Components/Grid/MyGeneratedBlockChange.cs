/*
 * Decides the outcome for one generated block item: add its own block, replace it with a rule's
 * target, or remove it. The constructor builds one rule per replace item, each holding a list of
 * match tags. On an add request with a tag, Update strikes that tag from every rule, and a rule
 * whose list is empty sets the produced definition. Struck tags stay struck, so matches build up
 * over calls.
 */
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Utils;
using VRageMath;
using Medieval.Definitions.BlockGeneration;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// This Class represents the updated result for a given MyGeneratedBlockItem. The update will be made base on the 
    /// footprint surroundings.
    /// </summary>
    public class MyGeneratedBlockChange
    {
        private readonly MyGeneratedBlockItem m_genBlockItem;
        private readonly List<ReplacementRule> m_replacementRules = new List<ReplacementRule>();

        internal MyGeneratedBlockChange(MyGeneratedBlockItem genBlockItemDef)
        {
            m_genBlockItem = genBlockItemDef;

            // With no replace items the change can only add or remove the item's own block.
            if (genBlockItemDef.ReplaceItems == null) return;

            foreach (var rule in genBlockItemDef.ReplaceItems)
            {
                var matchList = new ReplacementRule(rule);
                m_replacementRules.Add(matchList);
            }
        }

        /// <summary>
        /// It will update the current item based on the possible nighbour.
        /// </summary>
        internal void Update(MyStringId? collisionTag, bool addRequest)
        {
            if (addRequest)
            {
                ProducedDefId = m_genBlockItem.BlockDefintionId;
                Action = ActionType.Add;

                if (!collisionTag.HasValue)
                    return;

                // Each later rule that is met overwrites an earlier one, so the last met rule in
                // list order wins.
                foreach (var rule in m_replacementRules)
                {
                    rule.Update(collisionTag.Value);

                    if (!rule.IsMeetingReq)
                        continue;

                    ProducedDefId = rule.ReplaceTo;
                    Action = ActionType.Replace;
                }
            }
            else
            {
                // Removal keeps ProducedDefId from the previous add request, or its default if
                // none came.
                Action = ActionType.Remove;
            }
        }

        internal Vector3I? BlockPosition { get { return m_genBlockItem.BlockPosition; } }
        internal List<Vector3I> PositionsToCheck { get { return m_genBlockItem.PositionsToCheck; } }
        internal Vector3 Rotation { get { return m_genBlockItem.Rotation; } }

        internal MyDefinitionId ProducedDefId { get; private set; }
        internal ActionType Action { get; private set; }
        internal MyGeneratedBlockItem GeneratedBlockItem { get { return m_genBlockItem; } }
    }

    internal class ReplacementRule
    {
        private readonly List<MyStringId> m_matchList;

        internal ReplacementRule(ObjectBuilders.Definitions.BlockGeneration.ReplaceItem replacementItem)
        {
            m_matchList = new List<MyStringId>();
            foreach (var match in replacementItem.MatchItems)
            {
                m_matchList.Add(MyStringId.GetOrCompute(match.Tag));
            }

            ReplaceTo = replacementItem.To;
        }

        internal void Update(MyStringId possibleMatch)
        {
            // Removes only the first occurrence, so a tag listed twice needs two matching Update
            // calls, and a rule with no match items is met on the first call.
            m_matchList.Remove(possibleMatch);
        }

        public bool IsMeetingReq { get { return m_matchList.Count == 0; } }

        public MyDefinitionId ReplaceTo { get; private set; }
    }
}
