/*
 * Completes when the owner's quest component finishes the quest named by the definition, for any
 * cause except abandonment. On the server, activation checks whether that quest is already
 * completed; otherwise it subscribes to the static MyQuestEntityComponent.OnQuestCompleted event
 * until deactivation. An empty quest subtype id lets any qualifying completion by the owner count.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Game;
using VRage.Logging;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions
{
    /// <summary>
    /// Quest condition that ends when the player completes another quest.
    /// </summary>
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionQuestCompleted))]
    public class MyQuestConditionQuestCompleted : MyQuestConditionBase
    {
        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);
        }

        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            return base.Serialize();
        }

        /// <summary>
        /// Only the server evaluates the condition. A quest already completed finishes it at once,
        /// so no handler is attached in that case.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            if (Sync.IsServer == false)
                return;

            var conditionDefinition = m_definition as MyQuestConditionQuestCompletedDefinition;

            if (Owner.IsQuestCompleted(conditionDefinition.QuestSubtypeId))
            {
                MarkAsCompleted();

            }
            else
            {
                MyQuestEntityComponent.OnQuestCompleted += MyQuestEntityComponent_OnQuestCompleted;
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (Sync.IsServer == false)
                return;

            MyQuestEntityComponent.OnQuestCompleted -= MyQuestEntityComponent_OnQuestCompleted;
        }

        /// <summary>
        /// An empty quest subtype id adds no active line. An id with no matching quest definition
        /// shows the unspecified-quest text instead of a name.
        /// </summary>
        public override List<string> GetDescription()
        {
            var list = base.GetDescription();

            if (IsCompleted)
            {
                list.AddRange(m_definition.GetCompletedDescription());
            }
            else
            {
                var conditionDefinition = m_definition as MyQuestConditionQuestCompletedDefinition;

                if (conditionDefinition.QuestSubtypeId != MyStringHash.NullOrEmpty)
                {
                    var questDefinition = MyDefinitionManager.Get<MyQuestDefinition>(conditionDefinition.QuestSubtypeId, throwOnNotFound: false);
                    string questDefinitionName = MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest);
                    
                    if (questDefinition != null)
                    {
                        questDefinitionName = questDefinition.DisplayNameText;
                    }

                    list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestCompleted_Active), questDefinitionName));
                }
            }

            return list;
        }

        #region Event Handlers
        /// <summary>
        /// The event is static, so every active instance hears every component's completions. The
        /// first check drops other owners and abandonments. Example: with an empty id, the owner
        /// completing any quest normally completes this condition.
        /// </summary>
        private void MyQuestEntityComponent_OnQuestCompleted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, CompletionCause completionCause)
        {
            // check it's our component
            if (questComponent != Owner || completionCause == CompletionCause.Abandoned)
                return;

            // check it's our definition
            var conditionDefinition = m_definition as MyQuestConditionQuestCompletedDefinition;
            // A definition of the wrong type, or none at all, is logged and ignored rather than
            // completing the condition.
            if (conditionDefinition == null)
            {
                MyLog.Default.Error($"A {nameof(MyQuestConditionQuestCompleted)} has a definition of an incorrect type, or no definition at all.");
                return;
            }

            // complete
            if (conditionDefinition.QuestSubtypeId == questSubtypeId || conditionDefinition.QuestSubtypeId == MyStringHash.NullOrEmpty)
            {
                MarkAsCompleted();
            }
        }
        #endregion
    }
}
