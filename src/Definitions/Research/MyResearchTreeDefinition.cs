/*
 * Describes a research tree by its root nodes. Init looks up each listed root id among the
 * research node definitions and keeps the ones it finds, in the order they are listed. The
 * dependency attribute declares that this type relies on research node definitions.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Research;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Research
{
    [MyDefinitionType(typeof(MyObjectBuilder_ResearchTreeDefinition), null)]
    [MyDependency(typeof(MyResearchNodeDefinition))]
    public sealed class MyResearchTreeDefinition : MyVisualDefinitionBase
    {
        private List<MyResearchNodeDefinition> m_rootNodes = new List<MyResearchNodeDefinition>();

        public IReadOnlyList<MyResearchNodeDefinition> RootNodes
        {
            get
            {
                return m_rootNodes;
            }
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_ResearchTreeDefinition treeBuilder = builder as MyObjectBuilder_ResearchTreeDefinition;
            // Without a root list the tree has no roots.
            if (treeBuilder.RootNodes == null)
                return;

            foreach (SerializableDefinitionId id in treeBuilder.RootNodes)
            {
                // An id with no matching node definition is skipped, so RootNodes can be shorter
                // than the builder's list.
                MyResearchNodeDefinition rootNodeDefinition = MyDefinitionManager.Get<MyResearchNodeDefinition>(id);
                if (rootNodeDefinition != null)
                    m_rootNodes.Add(rootNodeDefinition);
            }
        }
    }
}
