/*
 * Completes when the owner abandons the quest named by the definition, or any quest if that id is
 * empty. Only the server listens: it subscribes to the static
 * MyQuestEntityComponent.OnQuestAbandoned event on activation and unsubscribes on deactivation.
 * Nothing is checked at activation, so only abandonments raised while the condition is active
 * count.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Game;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions
{
    /// <summary>
    /// Quest condition that ends when the player fails a particular quest.
    /// </summary>
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionQuestFailed))]
    public class MyQuestConditionQuestFailed : MyQuestConditionBase
    {
        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);
        }

        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            return base.Serialize();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Clients run only the base activation and never attach the handler.
            if (Sync.IsServer == false)
                return;

            MyQuestEntityComponent.OnQuestAbandoned += MyQuestEntityComponent_OnQuestAbandoned;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (Sync.IsServer == false)
                return;

            MyQuestEntityComponent.OnQuestAbandoned -= MyQuestEntityComponent_OnQuestAbandoned;
        }

        /// <summary>
        /// An empty quest subtype id adds no active line. An id with no matching quest definition
        /// shows the unspecified-quest text.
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
                var conditionDefinition = m_definition as MyQuestConditionQuestFailedDefinition;

                if (conditionDefinition.QuestSubtypeId != MyStringHash.NullOrEmpty)
                {
                    var questDefinition = MyDefinitionManager.Get<MyQuestDefinition>(conditionDefinition.QuestSubtypeId, throwOnNotFound: false);
                    string questDefinitionName = MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest);

                    if (questDefinition != null)
                    {
                        questDefinitionName = questDefinition.DisplayNameText;
                    }

                    list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestFailed_Active), questDefinitionName));
                }
            }

            return list;
        }

        #region Event Handlers
        /// <summary>
        /// The static event reaches every instance, so other owners are filtered out first. An
        /// empty QuestSubtypeId matches any abandoned quest. The definition must be a
        /// MyQuestConditionQuestFailedDefinition, because the cast result is used directly.
        /// </summary>
        private void MyQuestEntityComponent_OnQuestAbandoned(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId)
        {
            // check it's our component
            if (questComponent != Owner)
                return;

            // check it's our definition
            var conditionDefinition = m_definition as MyQuestConditionQuestFailedDefinition;

            // complete
            if (conditionDefinition.QuestSubtypeId == questSubtypeId || conditionDefinition.QuestSubtypeId == MyStringHash.NullOrEmpty)
            {
                MarkAsCompleted();
            }
        }
        #endregion
    }
}
