/*
 * Quest action definition that reads a target quest subtype and an enabled flag from its builder.
 * Init lets the base copy Weight, then casts the builder, turns the quest subtype string into a
 * MyStringHash and copies Enabled. SerializedTypeId names the matching runtime action builder.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionSetSuccessConditionEnabledDefinition))]
    public class MyQuestActionSetSuccessConditionEnabledDefinition : MyQuestActionBaseDefinition
    {
        public MyStringHash QuestSubtypeId { get; private set; }
        public bool Enabled { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            // The builder must be of the matching type; any other type makes the as-cast yield
            // null, and the next line throws NullReferenceException.
            var actionBuilder = builder as MyObjectBuilder_QuestActionSetSuccessConditionEnabledDefinition;
            QuestSubtypeId = MyStringHash.GetOrCompute(actionBuilder.QuestSubtypeId);
            Enabled = actionBuilder.Enabled;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestActionSetSuccessConditionEnabled);
    }
}
