/*
 * Quest condition definition for interacting with an entity, identified by an optional definition
 * id. Init keeps the id only for a non-empty builder. GetCompletedDescription looks the id up as a
 * block definition to get a display name for its one localized line.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Conditions
{
    [MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionEntityInteractionDefinition))]
    public class MyQuestConditionEntityInteractionDefinition : MyQuestConditionBaseDefinition
    {
        public MyDefinitionId? Target { get; private set; }

        public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
        {
            base.Init(builder);

            var definitionBuilder = builder as MyObjectBuilder_QuestConditionEntityInteractionDefinition;
            // An empty builder leaves Target null, and no description line is added for it.
            if (!definitionBuilder.IsEmpty)
                Target = definitionBuilder.DefinitionId;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionEntityInteraction);

        public override List<string> GetCompletedDescription()
        {
            List<string> list = base.GetCompletedDescription();

            if (Target.HasValue)
            {
                string subtypeName = Target.Value.ToString();
                // Only MyBlockDefinition is tried. For any id that does not resolve as a block
                // definition, the raw id string is shown instead of a display name.
                MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(Target.Value);
                if (blockDefinition != null)
                {
                    subtypeName = blockDefinition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Interact_Completed), subtypeName));
            }

            return list;
        }
    }
}
