/*
 * Completes when the owner's identity has unlocked the research definition named by the condition.
 * On the server, activation completes at once when no definition id is set or the owner's
 * MyResearchComponent already reports it unlocked. Otherwise it subscribes to the static
 * MyResearchComponent.OnResearchUnlocked event. Every unlock event for the owner triggers a fresh
 * IsUnlocked check on the target id.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions
{
    /// <summary>
    /// Quest condition that ends when the player unlocks a particular research project.
    /// </summary>
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionResearchUnlocked))]
    public class MyQuestConditionResearchUnlocked : MyQuestConditionBase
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

            var conditionDefinition = m_definition as MyQuestConditionResearchUnlockedDefinition;
            // A definition without a DefinitionId names no target, so the condition counts as met
            // immediately.
            if (conditionDefinition.DefinitionId.HasValue == false)
            {
                MarkAsCompleted();
                return;
            }

            var researchComponent = Owner.Entity.Get<MyResearchComponent>();
            if (researchComponent != null)
            {
                if (researchComponent.IsUnlocked(conditionDefinition.DefinitionId.Value))
                {
                    MarkAsCompleted();
                }
                else
                {
                    MyResearchComponent.OnResearchUnlocked += OnResearchUnlocked;
                }
            } else {
                // An owner without a research component still gets the handler, which reads the
                // component again whenever an event arrives.
                MyResearchComponent.OnResearchUnlocked += OnResearchUnlocked;
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (Sync.IsServer == false)
                return;

            MyResearchComponent.OnResearchUnlocked -= OnResearchUnlocked;
        }

        /// <summary>
        /// The display name falls back to the id's string form when Get returns no visual
        /// definition. DefinitionId must have a value here, because .Value is read unconditionally.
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
                var conditionDefinition = m_definition as MyQuestConditionResearchUnlockedDefinition;
                var definition = MyDefinitionManager.Get<MyVisualDefinitionBase>(conditionDefinition.DefinitionId.Value);

                var displayName = conditionDefinition.DefinitionId.Value.ToString();
                if (definition != null)
                {
                    displayName = definition.DisplayNameText;
                }

                list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_ResearchUnlocked_Active), displayName));
            }

            return list;
        }

        #region Event Handlers
        /// <summary>
        /// Unsubscribes itself once the owner or its entity is gone, since the static event would
        /// otherwise keep calling this instance. researchName and the count are not compared;
        /// completion rests only on IsUnlocked for the definition's id.
        /// </summary>
        private void OnResearchUnlocked(long identityId, string researchName, int researchesUnlocked)
        {
            if (Owner == null || Owner.Entity == null)
            {
                MyResearchComponent.OnResearchUnlocked -= OnResearchUnlocked;
                return;
            }

            // get identity from owner to compare
            MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
            // The identity check ties the global event to this owner. An owner entity without an
            // identity never matches.
            if (identity == null || identity.Id != identityId)
            {
                // this event was not about us, do not care
                return;
            }

            // check definition
            var conditionDefinition = m_definition as MyQuestConditionResearchUnlockedDefinition;

            // get owner research component
            var researchComponent = Owner.Entity.Get<MyResearchComponent>();
            if (researchComponent != null && researchComponent.IsUnlocked(conditionDefinition.DefinitionId.Value))
            {
                MarkAsCompleted();
            }
        }
        #endregion
    }
}
