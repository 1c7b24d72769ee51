using System.Collections.Generic;
using Medieval.Definitions.Research;
using Sandbox.Game.EntityComponents.Character;

namespace Medieval.GameSystems.Research
{
    public static class MyResearchExtensions
    {
        /// <summary>
        /// Determines whether the node is available based on parent nodes and the current research state.
        /// </summary>
        /// <returns><c>true</c> if this node is available to unlock; otherwise, <c>false</c>.</returns>
        public static bool IsAvailable(this MyResearchNodeDefinition node, MyResearchComponent researchComp)
        {
            // A node with no normal parents counts as available without checking its external
            // parents.
            if(node.ParentNodes == null || node.ParentNodes.Count == 0)
            {
                return true;
            }
            foreach(var parentNode in node.ParentNodes)
            {
                if (parentNode.Research != null && (researchComp == null || !researchComp.IsUnlocked(parentNode.Research.Value)))
                {
                    // As soon as we find a parent node which is not unlocked, break out.
                    return false;
                }
            }
            // External parents are checked only once normal parents exist. ExternalParentNodes
            // must not be null at this point.
            foreach (var parentNode in node.ExternalParentNodes)
            {
                if (parentNode.Research != null && (researchComp == null || !researchComp.IsUnlocked(parentNode.Research.Value)))
                {
                    // As soon as we find an external parent node which is not unlocked, break out.
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Gets the research nodes which can be reached only through normal unlocks.
        /// </summary>
        /// <returns>The research nodes.</returns>
        public static List<MyResearchNodeDefinition> GetResearchNodes(this MyResearchTreeDefinition tree)
        {
            var nodes = new HashSet<MyResearchNodeDefinition>();
            var nodeQueue = new Queue<MyResearchNodeDefinition>();

            foreach (var rootNode in tree.RootNodes)
            {
                nodes.Add(rootNode);
                nodeQueue.Enqueue(rootNode);
            }

            while (nodeQueue.Count != 0)
            {
                var node = nodeQueue.Dequeue();
                foreach (var child in node.ChildNodes)
                {
                    // A child with a single parent needs no check, since that parent is the node
                    // that was just dequeued.
                    if (child.ParentNodes.Count > 1)
                    {
                        var allparentsOk = true;
                        foreach (var parentNode in child.ParentNodes)
                        {
                            // Slow way, check all parent nodes are in the hashset.
                            // Fast way, would be a counter in the node to track when all have been added
                            if (!nodes.Contains(parentNode))
                            {
                                allparentsOk = false;
                                break;
                            }
                        }
                        // A skipped child can still be taken later, when it is reached again
                        // through its last parent to be collected.
                        if (!allparentsOk)
                        {
                            continue;
                        }
                    }
                    // A child reached through several parents may be queued more than once. The
                    // hash set keeps the result free of duplicates.
                    nodes.Add(child);
                    nodeQueue.Enqueue(child);
                }
            }

            // The list comes from a hash set, so its order is not the walk order.
            return new List<MyResearchNodeDefinition>(nodes);
        }
    }
}
