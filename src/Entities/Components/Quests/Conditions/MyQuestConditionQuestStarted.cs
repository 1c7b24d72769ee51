/*
 * Completes when the owner's quest component starts the quest named by the definition, or any
 * quest if that id is empty. On the server, activation completes at once when the quest is already
 * active or the session is in creative mode. Otherwise it subscribes to the static
 * MyQuestEntityComponent.OnQuestStarted event until deactivation.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions
{
    /// <summary>
    /// Quest condition that ends when the player starts a particular quest.
    /// </summary>
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionQuestStarted))]
    public class MyQuestConditionQuestStarted : MyQuestConditionBase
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

            if (Sync.IsServer == false)
                return;

            var conditionDefinition = m_definition as MyQuestConditionQuestStartedDefinition;

            // Creative mode completes the condition regardless of quest state, and no handler is
            // attached in that case.
            if (Owner.IsQuestActive(conditionDefinition.QuestSubtypeId) || MySession.Static.CreativeMode)
            {
                MarkAsCompleted();

            }
            else
            {
                MyQuestEntityComponent.OnQuestStarted += MyQuestEntityComponent_OnQuestStarted;
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (Sync.IsServer == false)
                return;

            MyQuestEntityComponent.OnQuestStarted -= MyQuestEntityComponent_OnQuestStarted;
        }

        /// <summary>
        /// An empty quest subtype id adds no active line. An unknown id falls back to the
        /// unspecified-quest text.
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
                var conditionDefinition = m_definition as MyQuestConditionQuestStartedDefinition;

                if (conditionDefinition.QuestSubtypeId != MyStringHash.NullOrEmpty)
                {
                    var questDefinition = MyDefinitionManager.Get<MyQuestDefinition>(conditionDefinition.QuestSubtypeId, throwOnNotFound: false);
                    string questDefinitionName = MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest);
                    
                    if (questDefinition != null)
                    {
                        questDefinitionName = questDefinition.DisplayNameText;
                    }

                    list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestStarted_Active), questDefinitionName));
                }
            }

            return list;
        }

        #region Event Handlers
        /// <summary>
        /// The static event reaches every instance, so starts by other components are ignored. An
        /// empty QuestSubtypeId accepts any quest the owner starts. The definition must be a
        /// MyQuestConditionQuestStartedDefinition, because the cast result is used directly.
        /// </summary>
        private void MyQuestEntityComponent_OnQuestStarted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId)
        {
            // check it's our component
            if (questComponent != Owner)
                return;

            // check it's our definition
            var conditionDefinition = m_definition as MyQuestConditionQuestStartedDefinition;

            // complete
            if (conditionDefinition.QuestSubtypeId == questSubtypeId || conditionDefinition.QuestSubtypeId == MyStringHash.NullOrEmpty)
            {
                MarkAsCompleted();
            }
        }
        #endregion
    }
}
