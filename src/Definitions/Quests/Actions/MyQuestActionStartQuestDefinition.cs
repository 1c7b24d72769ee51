/*
 * Quest action definition naming another quest to start. Init stores the quest subtype as a
 * MyStringHash after the base copies Weight. GetQuestDefinition resolves it through
 * MyDefinitionManager on demand.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionStartQuestDefinition))]
    public class MyQuestActionStartQuestDefinition : MyQuestActionBaseDefinition
    {
        public MyStringHash QuestSubtypeId { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var actionBuilder = builder as MyObjectBuilder_QuestActionStartQuestDefinition;
            QuestSubtypeId = MyStringHash.GetOrCompute(actionBuilder.QuestSubtypeId);
        }

        /// <summary>
        /// No result is cached, so each call repeats the lookup against the definitions loaded at
        /// that moment.
        /// </summary>
        public MyQuestDefinition GetQuestDefinition() =>
            MyDefinitionManager.Get<MyQuestDefinition>(QuestSubtypeId, false);

        public override MyObjectBuilderType SerializedTypeId =>
                typeof(MyObjectBuilder_QuestActionStartQuest);
    }
}
