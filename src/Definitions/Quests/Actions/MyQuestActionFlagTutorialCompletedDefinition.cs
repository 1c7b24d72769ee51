/*
 * Describes a quest action that has no settings of its own. Init only runs the base
 * initialization, and SerializedTypeId links this definition to
 * MyObjectBuilder_QuestActionFlagTutorialCompleted.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionFlagTutorialCompletedDefinition))]
    public class MyQuestActionFlagTutorialCompletedDefinition : MyQuestActionBaseDefinition
    {
        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
        }

        public override MyObjectBuilderType SerializedTypeId { get { return new MyObjectBuilderType(typeof(MyObjectBuilder_QuestActionFlagTutorialCompleted)); } }
    }
}
