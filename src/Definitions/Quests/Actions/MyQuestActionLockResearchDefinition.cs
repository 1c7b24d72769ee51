/*
 * Describes a quest action that refers to a research definition by id. Init stores the id only
 * when the builder is not empty. GetResearchDefinition resolves that id through the definition
 * manager, and SerializedTypeId names the runtime object builder type.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using Sandbox.Definitions;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionLockResearchDefinition))]
    public class MyQuestActionLockResearchDefinition : MyQuestActionBaseDefinition
    {
        public MyDefinitionId? ResearchDefinitionId { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_QuestActionLockResearchDefinition;
            // An empty builder leaves ResearchDefinitionId null, and GetResearchDefinition then
            // returns null without querying the definition manager.
            if (!ob.IsEmpty)
            {
                ResearchDefinitionId = ob.DefinitionId;
            }
        }

        public override MyObjectBuilderType SerializedTypeId { get { return new MyObjectBuilderType(typeof(MyObjectBuilder_QuestActionLockResearch)); } }

        public MyResearchDefinition GetResearchDefinition()
        {
            if (!ResearchDefinitionId.HasValue)
                return null;

            return VRage.Game.MyDefinitionManager.Get<MyResearchDefinition>(ResearchDefinitionId.Value);
        }
    }
}
