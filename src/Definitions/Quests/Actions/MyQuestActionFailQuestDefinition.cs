/*
 * Describes a quest action that fails a quest identified by subtype. Init hashes that subtype, and
 * SerializedTypeId names the runtime object builder type for the action. GetQuestDefinition turns
 * the stored hash back into a quest definition through the definition manager.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionFailQuestDefinition))]
    public class MyQuestActionFailQuestDefinition : MyQuestActionBaseDefinition
    {
        public MyStringHash QuestSubtypeId { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_QuestActionFailQuestDefinition;
            this.QuestSubtypeId = MyStringHash.GetOrCompute(ob.QuestSubtypeId);
        }

        public override MyObjectBuilderType SerializedTypeId { get { return new MyObjectBuilderType(typeof(MyObjectBuilder_QuestActionFailQuest)); } }

        /// <summary>
        /// Looks the quest up on every call, so the result reflects whatever quest definitions are
        /// loaded at that moment.
        /// </summary>
        public MyQuestDefinition GetQuestDefinition()
        {
            return MyDefinitionManager.Get<MyQuestDefinition>(QuestSubtypeId);
        }
    }
}
