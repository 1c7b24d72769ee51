/*
 * Describes a quest action that carries a quest subtype hash and a Boolean Enabled value, both
 * copied from the builder in Init. SerializedTypeId names the matching runtime object builder
 * type.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using System;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionSetFailConditionEnabledDefinition))]
    public class MyQuestActionSetFailConditionEnabledDefinition : MyQuestActionBaseDefinition
    {
        public MyStringHash QuestSubtypeId { get; private set; }
        /// <summary>
        /// Taken directly from the builder, with no default applied here.
        /// </summary>
        public Boolean Enabled { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_QuestActionSetFailConditionEnabledDefinition;
            this.QuestSubtypeId = MyStringHash.GetOrCompute(ob.QuestSubtypeId);
            this.Enabled = ob.Enabled;
        }

        public override MyObjectBuilderType SerializedTypeId { get { return new MyObjectBuilderType(typeof(MyObjectBuilder_QuestActionSetFailConditionEnabled)); } }
    }
}
