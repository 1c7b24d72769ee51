/*
 * Quest action definition naming a research definition to unlock. Init keeps the builder's
 * definition id only when the builder is not empty, otherwise ResearchDefinitionId stays null.
 * GetResearchDefinition turns that optional id into a MyResearchDefinition through
 * MyDefinitionManager.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using Sandbox.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionUnlockResearchDefinition))]
    public class MyQuestActionUnlockResearchDefinition : MyQuestActionBaseDefinition
    {
        public MyDefinitionId? ResearchDefinitionId { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var actionBuilder = builder as MyObjectBuilder_QuestActionUnlockResearchDefinition;
            // An empty builder leaves the nullable id unset rather than storing a default id.
            if (!actionBuilder.IsEmpty)
            {
                ResearchDefinitionId = actionBuilder.DefinitionId;
            }
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestActionUnlockResearch);

        public MyResearchDefinition GetResearchDefinition()
        {
            // With no id stored, no lookup is made and callers get null, so they must handle a
            // null result.
            if (!ResearchDefinitionId.HasValue)
                return null;

            return MyDefinitionManager.Get<MyResearchDefinition>(ResearchDefinitionId.Value);
        }
    }
}
