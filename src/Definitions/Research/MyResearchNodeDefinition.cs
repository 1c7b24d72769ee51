/*
 * Defines one node of a research graph. Init only records the ids of the node's parents and
 * external parents, and it registers the node in a static map keyed by research id when the node
 * names a research. After the set's definitions load, the Handler turns those ids into node
 * references and fills each parent's child list, so ParentNodes, ExternalParentNodes and
 * ChildNodes stay empty until then. GetResearchNodes reads the static map, and the Handler's
 * Unload clears it.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Research;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders;
using VRage.Library.Collections;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Research
{
    [MyDefinitionType(typeof(MyObjectBuilder_ResearchNodeDefinition), typeof(MyResearchNodeDefinition.Handler))]
    public sealed class MyResearchNodeDefinition : MyVisualDefinitionBase
    {
		/// <summary>
		/// Links nodes to each other in AfterLoad, once the set's definitions have been loaded and
		/// can be looked up by id.
		/// </summary>
		private class Handler : MyDefinitionHandler
		{
			public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
			{
				base.AfterLoad(set, definitions);
				foreach (MyResearchNodeDefinition node in definitions)
				{
					// Parent links go both ways: the node records its parent, and the parent
					// records the node as a child. An id with no matching definition is skipped
					// without an error.
					foreach (var id in node.m_parentNodeIds)
					{
						MyResearchNodeDefinition parentNodeDefinition = set.GetDefinition<MyResearchNodeDefinition>(id);
						if (parentNodeDefinition != null)
						{
							node.m_parentNodes.Add(parentNodeDefinition);
							parentNodeDefinition.m_childNodes.Add(node);
						}
					}
					// External parents are linked one way only and never gain this node as a
					// child.
					foreach (var id in node.m_externalParentNodeIds)
					{
						MyResearchNodeDefinition extNode = set.GetDefinition<MyResearchNodeDefinition>(id);
						if (extNode != null)
						{
							node.m_externalParentNodes.Add(extNode);
						}
					}
				}
			}

			public override void Unload(MyDefinitionSet set)
			{
				base.Unload(set);
				// The research map is static and shared by every definition set, so clearing it
				// here drops all of its entries.
				m_researchMap.Clear();
			}
		}

        /// <summary>
        /// Raw ids taken from the builder and kept until AfterLoad resolves them.
        /// </summary>
        private List<MyDefinitionId> m_parentNodeIds = new List<MyDefinitionId>();
        private List<MyDefinitionId> m_externalParentNodeIds = new List<MyDefinitionId>();

        private List<MyResearchNodeDefinition> m_parentNodes = new List<MyResearchNodeDefinition>();
        private List<MyResearchNodeDefinition> m_externalParentNodes = new List<MyResearchNodeDefinition>();
        private List<MyResearchNodeDefinition> m_childNodes = new List<MyResearchNodeDefinition>();

        public IReadOnlyList<MyResearchNodeDefinition> ParentNodes
        {
            get
            {
                return m_parentNodes;
            }
        }

        public IReadOnlyList<MyResearchNodeDefinition> ExternalParentNodes
        {
            get
            {
                return m_externalParentNodes;
            }
        }

        public IReadOnlyList<MyResearchNodeDefinition> ChildNodes
        {
            get
            {
                return m_childNodes;
            }
        }

        public MyDefinitionId? Quest { get; private set; }
        public MyDefinitionId? Research { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_ResearchNodeDefinition nodeBuilder = builder as MyObjectBuilder_ResearchNodeDefinition;
            
            if (nodeBuilder.ParentNodes != null)
            {
                foreach (SerializableDefinitionId id in nodeBuilder.ParentNodes)
                    m_parentNodeIds.Add(id);
            }

            if (nodeBuilder.ExternalParentNodes != null)
            {
                foreach (SerializableDefinitionId id in nodeBuilder.ExternalParentNodes)
                    m_externalParentNodeIds.Add(id);
            }

            this.Quest = (MyDefinitionId?)nodeBuilder.Quest;
            this.Research = (MyDefinitionId?)nodeBuilder.Research;

            // Several nodes may name the same research, and the map keeps a list of nodes for each
            // research id.
            if (this.Research.HasValue)
            {
                m_researchMap.Add(this.Research.Value, this);
            }
        }

        private static MyListDictionary<MyDefinitionId, MyResearchNodeDefinition> m_researchMap = new MyListDictionary<MyDefinitionId, MyResearchNodeDefinition>(MyDefinitionId.Comparer);

        /// <summary>
        /// Returns the list of nodes that Init registered under researchId.
        /// </summary>
        public static IEnumerable<MyResearchNodeDefinition> GetResearchNodes(MyDefinitionId researchId)
        {
            List<MyResearchNodeDefinition> nodes = null;
            m_researchMap.TryGet(researchId, out nodes);
            return nodes;
        }
    }
}
