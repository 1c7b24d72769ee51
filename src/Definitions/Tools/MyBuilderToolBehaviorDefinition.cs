/*
 * Loads a builder tool's hardness-limit flag from its object builder. It also loads two
 * per-material event tables, one for construction and one for deconstruction. Material names are
 * hashed into keys, so lookups go by the material's string hash.
 */
using System.Collections.Generic;
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_BuilderToolBehaviorDefinition))]
    public class MyBuilderToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        private Dictionary<MyStringHash, string> m_constructionEvents = new Dictionary<MyStringHash, string>();
        private Dictionary<MyStringHash, string> m_deconstructionEvents = new Dictionary<MyStringHash, string>();

        public bool HardnessLimited { get; private set; }

        public IReadOnlyDictionary<MyStringHash, string> ConstructionEvents => m_constructionEvents;

        public IReadOnlyDictionary<MyStringHash, string> DeconstructionEvents => m_deconstructionEvents;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var builderToolBehaviorDefinition = (MyObjectBuilder_BuilderToolBehaviorDefinition)builder;

            // When the builder leaves this unset, the tool counts as hardness limited.
            HardnessLimited = builderToolBehaviorDefinition.HardnessLimited ?? true;

            // Each table is cleared before filling, so a repeated Init replaces old mappings
            // instead of merging with them.
            m_constructionEvents.Clear();
            if (builderToolBehaviorDefinition.ConstructionEvents != null)
            {
                foreach (var materialConstructionEvent in builderToolBehaviorDefinition.ConstructionEvents)
                {
                    // Indexer assignment instead of Add means a material listed twice does not
                    // throw; the later event wins. For example, Stone→A followed by Stone→B leaves
                    // B.
                    m_constructionEvents[MyStringHash.GetOrCompute(materialConstructionEvent.Material)] = materialConstructionEvent.Event;
                }
            }

            m_deconstructionEvents.Clear();
            if (builderToolBehaviorDefinition.DeconstructionEvents != null)
            {
                foreach (var deconstructionEvent in builderToolBehaviorDefinition.DeconstructionEvents)
                {
                    // Same rule as construction: a repeated material keeps its last listed event.
                    m_deconstructionEvents[MyStringHash.GetOrCompute(deconstructionEvent.Material)] = deconstructionEvent.Event;
                }
            }
        }
    }
}
