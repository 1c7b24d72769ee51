/*
 * Tracks one running quest: it builds fail, success and per-step conditions from a quest
 * definition, steps through the definition's step list, and runs the configured actions when a
 * step, the quest's success or its failure is reached. Conditions are created through a factory
 * keyed by their serialized type id and then initialised from their definitions. Activate must
 * follow construction and any Deserialize, and Deactivate detaches them again. On the server,
 * condition completion events drive HandleStepCompleted, HandleQuestSucceeded and
 * HandleQuestFailed, while other peers only activate the conditions. Progress, flags and condition
 * state round-trip through MyObjectBuilder_Quest.
 */
#region Using

using System;
using Medieval.Definitions.Quests;
using Medieval.ObjectBuilders.Components.Quests;
using Medieval.Entities.Components.Quests.Conditions;
using Medieval.Entities.Components.Quests.Actions;
using Sandbox.Game.Multiplayer;
using VRage.Core;
using VRage.Game;
using VRage.ObjectBuilders;
using Medieval.Definitions.Quests.Actions;

#endregion

namespace Medieval.Entities.Components.Quests
{
    public class MyQuest : IMyObject
    {
        #region Fields

        /// <summary>
        /// Each condition stays null when its definition is absent, and all three are cleared once
        /// the quest finishes, so every use is null-checked.
        /// </summary>
        private MyQuestConditionBase m_failCondition;
        private MyQuestConditionBase m_successCondition;
        private MyQuestConditionBase m_currentStepCondition;
        /// <summary>
        /// Index into Definition.Steps of the step in progress; after the last step completes it
        /// equals Steps.Count, for example 3 for a three-step quest.
        /// </summary>
        private int m_currentStepIndex;

        public MyQuestDefinition Definition { get; private set; }
        public MyQuestEntityComponent Owner { get; private set; }

        public MyQuestConditionBase CurrentStepCondition { get { return m_currentStepCondition; } }

        /// <summary>
        /// Starts as true in the constructor and is overwritten by Deserialize.
        /// </summary>
        public bool IsTracked { get; internal set; }
        public int CurrentStepIndex { get { return m_currentStepIndex; } }

        public bool IsCompleted { get; private set; }
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Fail and success conditions are only activated and listened to while their matching flag
        /// is true.
        /// </summary>
        public bool FailConditionsEnabled { get; private set; }
        public bool SuccessConditionsEnabled { get; private set; }

        #endregion

        public delegate void QuestUpdatedDelegate(MyQuest quest);
        public delegate void QuestCompletedDelegate(MyQuest quest, CompletionCause completionCause);

        /// <summary>
        /// Raised when a step advances and through HandleConditionUpdate, so listeners can refresh
        /// without knowing which condition changed.
        /// </summary>
        public event QuestUpdatedDelegate OnQuestUpdated;
        /// <summary>
        /// The cause tells a met success condition, a finished last step, a forced completion and a
        /// failure apart.
        /// </summary>
        public event QuestCompletedDelegate OnQuestCompleted;

        public MyQuest(MyQuestDefinition definition, MyQuestEntityComponent owner)
        {
            Definition = definition;
            Owner = owner;

            IsTracked = true;

            if (Definition.FailCondition != null)
            {
                m_failCondition = MyQuestConditionBase.Factory.CreateInstance(Definition.FailCondition.SerializedTypeId);
                m_failCondition.Init(Definition.FailCondition);
            }

            // The flag is copied even when no fail condition exists, so it can still be toggled
            // and saved.
            FailConditionsEnabled = Definition.FailConditionsEnabled;
                
            if (Definition.SuccessCondition != null)
            {
                m_successCondition = MyQuestConditionBase.Factory.CreateInstance(Definition.SuccessCondition.SerializedTypeId);
                m_successCondition.Init(Definition.SuccessCondition);
            }

            SuccessConditionsEnabled = Definition.SuccessConditionsEnabled;

            // A quest with no steps, or whose first step has no Condition, leaves
            // m_currentStepCondition null.
            if (Definition.Steps != null && Definition.Steps.Count != 0 && Definition.Steps[0].Condition != null)
            {
                m_currentStepCondition = MyQuestConditionBase.Factory.CreateInstance(Definition.Steps[0].Condition.SerializedTypeId);
                m_currentStepCondition.Init(Definition.Steps[0].Condition);
            }
        }

        #region IMyObject Implementation

        /// <summary>
        /// Returns no identifier; the quest is identified by DefinitionId.
        /// </summary>
        VRage.Scene.IMyObjectIdentifier IMyObject.Id { get { return null; } }
        public MyDefinitionId DefinitionId { get { return Definition.Id; } }

        #endregion

        #region Serialization

        public bool NeedsSerialize { get { return true; } }

        public void Deserialize(MyObjectBuilder_Base builder)
        {
            var questBuilder = builder as MyObjectBuilder_Quest;

            IsTracked = questBuilder.IsTracked;
            m_currentStepIndex = questBuilder.CurrentStepIndex;
            // A saved index outside the step list falls back to the first step, so with three
            // steps a stored 3 (left by a finished quest) or -1 becomes 0; with no step list no
            // clamping is done.
            if(m_currentStepIndex < 0 || (Definition.Steps != null && m_currentStepIndex >= Definition.Steps.Count))
                m_currentStepIndex = 0;

            // Saved condition state is applied only when its type matches the condition built from
            // the current definition, so state saved for another condition type is ignored.
            if (questBuilder.FailCondition != null &&
                m_failCondition != null &&
                questBuilder.FailCondition.TypeId == m_failCondition.TypeId)
            {
                m_failCondition.Deserialize(questBuilder.FailCondition);
            }

            FailConditionsEnabled = questBuilder.FailConditionsEnabled;

            if(questBuilder.SuccessCondition != null &&
                m_successCondition != null &&
                questBuilder.SuccessCondition.TypeId == m_successCondition.TypeId)
            {
                m_successCondition.Deserialize(questBuilder.SuccessCondition);
            }

            SuccessConditionsEnabled = questBuilder.SuccessConditionsEnabled;

            // The step condition is rebuilt from the step at the restored index, because the
            // constructor always built it for step 0; this happens only when both a saved and a
            // constructed step condition exist.
            if (questBuilder.CurrentStepCondition != null && m_currentStepCondition != null)
            {
                var stepDefinition = Definition.Steps[m_currentStepIndex];
                m_currentStepCondition = MyQuestConditionBase.Factory.CreateInstance(stepDefinition.Condition.SerializedTypeId);
                m_currentStepCondition.Init(stepDefinition.Condition);

                if (questBuilder.CurrentStepCondition != null && m_currentStepCondition != null &&
                    questBuilder.CurrentStepCondition.TypeId == m_currentStepCondition.TypeId)
                {
                    m_currentStepCondition.Deserialize(questBuilder.CurrentStepCondition);
                }
            }
        }

        public MyObjectBuilder_Base Serialize()
        {
            var questBuilder = new MyObjectBuilder_Quest();

            // Only the subtype name identifies the definition in the saved data.
            questBuilder.SubtypeName = Definition.Id.SubtypeName;

            questBuilder.IsTracked = IsTracked;
            questBuilder.CurrentStepIndex = m_currentStepIndex;

            if( m_failCondition != null )
                questBuilder.FailCondition = m_failCondition.Serialize();

            questBuilder.FailConditionsEnabled = FailConditionsEnabled;

            if (m_successCondition != null)
                questBuilder.SuccessCondition = m_successCondition.Serialize();

            questBuilder.SuccessConditionsEnabled = SuccessConditionsEnabled;


            // After the quest completes all conditions are null, so the builder then carries only
            // the index and flags.
            if (m_currentStepCondition != null)
                questBuilder.CurrentStepCondition = m_currentStepCondition.Serialize();

            return questBuilder;
         }

        #endregion

        #region Pubblic API Methods

        /// <summary>
        /// Activates fail, then success, then step condition; on the server one that is already
        /// completed at activation ends the quest or the step at once, and the return skips the
        /// conditions after it.
        /// </summary>
        public void Activate()
        {
            if( m_failCondition != null && FailConditionsEnabled )
            {
                m_failCondition.Activate(Owner, this);

                // Only the server subscribes to completion, so clients activate conditions but
                // never advance the quest from them.
                if (Sync.IsServer)
                {
                    if (m_failCondition.IsCompleted)
                    {
                        HandleQuestFailed();
                        return;
                    }

                    // Subscribed after the IsCompleted check, so an already-met condition is
                    // handled exactly once, through the direct call above.
                    m_failCondition.OnCompleted += OnFailConditionMet;
                }
            }

            if (m_successCondition != null && SuccessConditionsEnabled)
            {
                m_successCondition.Activate(Owner, this);

                if (Sync.IsServer)
                {
                    if (m_successCondition.IsCompleted)
                    {
                        HandleQuestSucceeded(CompletionCause.SuccessConditionMet);
                        return;
                    }

                    m_successCondition.OnCompleted += OnSuccessConditionMet;
                }
            }

            if( m_currentStepCondition != null )
            {
                m_currentStepCondition.Activate(Owner, this);

                if (Sync.IsServer)
                {
                    if (m_currentStepCondition.IsCompleted)
                    {
                        HandleStepCompleted();
                        return;
                    }

                    m_currentStepCondition.OnCompleted += OnCurrentStepConditionMet;
                }
            }
        }

        private void OnCurrentStepConditionMet(MyQuestConditionBase condition)
        {
            HandleStepCompleted();
        }

        private void OnSuccessConditionMet(MyQuestConditionBase condition)
        {
            HandleQuestSucceeded(CompletionCause.SuccessConditionMet);
        }

        private void OnFailConditionMet(MyQuestConditionBase condition)
        {
            HandleQuestFailed();
        }

        /// <summary>
        /// Mirrors Activate: unsubscription happens only on the server, where the handlers were
        /// added, and each existing condition is deactivated whether or not its enabled flag is
        /// set.
        /// </summary>
        public void Deactivate()
        {
            if( m_failCondition != null )
            {
                if(Sync.IsServer)
                    m_failCondition.OnCompleted -= OnFailConditionMet;

                m_failCondition.Deactivate();
            }

            if (m_successCondition != null)
            {
                if (Sync.IsServer)
                    m_successCondition.OnCompleted -= OnSuccessConditionMet;

                m_successCondition.Deactivate();
            }

            if (m_currentStepCondition != null)
            {
                if (Sync.IsServer)
                    m_currentStepCondition.OnCompleted -= OnCurrentStepConditionMet;

                m_currentStepCondition.Deactivate();
            }
        }

        #endregion

        #region Private Event Handling

        /// <summary>
        /// Deactivate runs before the conditions are nulled so their handlers are removed first;
        /// nulling them makes later Activate, Deactivate and Serialize calls skip them.
        /// </summary>
        internal void HandleQuestFailed()
        {
            Deactivate();

            m_failCondition = null;
            m_successCondition = null;
            m_currentStepCondition = null;

            if (Definition.FailActions != null)
            {
                foreach (var actionDef in Definition.FailActions)
                {
                    // A fresh action is created and initialised from its definition for each run.
                    var action = MyQuestActionBase.Factory.CreateInstance(actionDef.SerializedTypeId);
                    action.Init(actionDef);
                    action.PerformAction(Owner, this);
                }
            }

            // The completion flags are set after the fail actions run and before listeners are
            // notified.
            IsCompleted = true;
            IsSuccessful = false;

            if (OnQuestCompleted != null)
            {
                OnQuestCompleted(this, CompletionCause.Failed);
            }
        }

        /// <summary>
        /// Same sequence as HandleQuestFailed, but with success actions, IsSuccessful true and the
        /// caller's completion cause passed to listeners.
        /// </summary>
        internal void HandleQuestSucceeded(CompletionCause completionCause)
        {
            Deactivate();

            m_failCondition = null;
            m_successCondition = null;
            m_currentStepCondition = null;

            if (Definition.SuccessActions != null)
            {
                foreach (var actionDef in Definition.SuccessActions)
                {
                    var action = MyQuestActionBase.Factory.CreateInstance(actionDef.SerializedTypeId);
                    action.Init(actionDef);
                    action.PerformAction(Owner, this);
                }
            }


            IsCompleted = true;
            IsSuccessful = true;

            if (OnQuestCompleted != null)
            {
                OnQuestCompleted(this, completionCause);
            }
        }

        /// <summary>
        /// Runs the finished step's actions, advances the index and sets up the next step's
        /// condition. With three steps and index 0, it runs step 0's actions, moves to 1 and
        /// activates step 1's condition; at index 2 the increment reaches 3 and the quest succeeds
        /// with LastStepCompleted.
        /// </summary>
        internal void HandleStepCompleted()
        {
            if (m_currentStepCondition != null)
            {
                // Unsubscribed on every peer; removing a handler that was never added is harmless.
                m_currentStepCondition.OnCompleted -= OnCurrentStepConditionMet;
                m_currentStepCondition.Deactivate();
                m_currentStepCondition = null;

            }

            // Guards an index already past the end, for example a definition with zero steps,
            // where Count 0 <= index 0 ends the quest before any step is read.
            if (Definition.Steps.Count <= m_currentStepIndex)
            {
                HandleQuestSucceeded(CompletionCause.LastStepCompleted);
                return;
            }

            var definition = Definition.Steps[m_currentStepIndex];
            if (definition.Actions != null)
            {
                foreach (var actionDef in definition.Actions)
                {
                    var action = MyQuestActionBase.Factory.CreateInstance(actionDef.SerializedTypeId);
                    action.Init(actionDef);
                    action.PerformAction(Owner, this);
                }
            }

            m_currentStepIndex++;
            if( m_currentStepIndex >= Definition.Steps.Count )
            {
                HandleQuestSucceeded(CompletionCause.LastStepCompleted);
                return;
            }

            definition = Definition.Steps[m_currentStepIndex];
            // Unlike in Activate, the handler is attached before activation and IsCompleted is not
            // checked afterwards.
            if (definition.Condition != null)
            {
                m_currentStepCondition = MyQuestConditionBase.Factory.CreateInstance(definition.Condition.SerializedTypeId);
                m_currentStepCondition.Init(definition.Condition);
                // Only the server subscribes, but every peer activates the new condition.
                if(Sync.IsServer)
                    m_currentStepCondition.OnCompleted += OnCurrentStepConditionMet;

                m_currentStepCondition.Activate(Owner, this);
            }

            // Listeners hear about the new step before a condition-less step is skipped below.
            if (OnQuestUpdated != null)
            {
                OnQuestUpdated(this);
            }

            // A step without a condition completes at once by recursion, so consecutive
            // condition-less steps run their actions one after another until a step with a
            // condition or the end of the list.
            if( definition.Condition == null )
            {
                HandleStepCompleted();
            }
        }

        /// <summary>
        /// Performs actions without any events, does not set m_currentStepIndex to 0.
        /// </summary>
        internal void PerformStartActions()
        {
            // Start actions run only on the server.
            if (!Sync.IsServer)
                return;

            if (Definition.StartActions != null)
            {
                foreach (var actionDef in Definition.StartActions)
                {
                    var action = MyQuestActionBase.Factory.CreateInstance(actionDef.SerializedTypeId);
                    action.Init(actionDef);
                    action.PerformAction(Owner, this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Forcibly succeeds the quest - calls the quest success event and activates the quest's success actions.
        /// </summary>
        public void ForceComplete()
        {
            // We use the forced completion enum, so any listeners can distinguish the two forced completion types.
            HandleQuestSucceeded(CompletionCause.ForcedCompletion);
        }

        /// <summary>
        /// Forcibly fails the quest - calls the quest fail event and activates the quest's failure actions.
        /// </summary>
        public void ForceFailure()
        {
            // No server check is made here, unlike the enable setters; it runs on whichever peer
            // calls it.
            HandleQuestFailed();
        }

        /// <summary>
        /// Passes updates/notifications from the conditions onto the main event for items to listen to. Catch-all helper to avoid lots of event firing
        /// </summary>
        public void HandleConditionUpdate()
        {
            if(OnQuestUpdated != null )
            {
                OnQuestUpdated(this);
            }
        }

        /// <summary>
        /// Server only; setting the value it already has does nothing.
        /// </summary>
        public void SetFailConditionsEnabled(bool enabled)
        {
            if (!Sync.IsServer)
                return;

            if (FailConditionsEnabled == enabled)
                return;

            // The flag is stored even when there is no fail condition, so it is still saved by
            // Serialize.
            FailConditionsEnabled = enabled;
            if (m_failCondition == null)
                return;

            if (FailConditionsEnabled)
            {
                // Enabling activates the condition and fails the quest immediately if it is
                // already met, without subscribing in that case.
                m_failCondition.Activate(Owner, this);

                if (m_failCondition.IsCompleted)
                {
                    HandleQuestFailed();
                    return;
                }

                m_failCondition.OnCompleted += OnFailConditionMet;
            }
            else
            {
                // Disabling unsubscribes and deactivates while keeping the condition object, so
                // re-enabling can activate it again.
                m_failCondition.OnCompleted -= OnFailConditionMet;
                m_failCondition.Deactivate();
            }
        }

        /// <summary>
        /// Server only; a no-op when the flag already matches.
        /// </summary>
        public void SetSuccessConditionsEnabled(bool enabled)
        {
            if (!Sync.IsServer)
                return;

            if (SuccessConditionsEnabled == enabled)
                return;

            // Stored even without a success condition, as with the fail flag.
            SuccessConditionsEnabled = enabled;
            if (m_successCondition == null)
                return;

            if (SuccessConditionsEnabled)
            {
                // Enabling can complete the quest at once with SuccessConditionMet when the
                // condition is already satisfied.
                m_successCondition.Activate(Owner, this);

                if (m_successCondition.IsCompleted)
                {
                    HandleQuestSucceeded(CompletionCause.SuccessConditionMet);
                    return;
                }

                m_successCondition.OnCompleted += OnSuccessConditionMet;
            }
            else
            {
                // Disabling keeps the condition object so it can be re-enabled later.
                m_successCondition.OnCompleted -= OnSuccessConditionMet;
                m_successCondition.Deactivate();
            }
        }

        /// <summary>
        /// Falls back to the short text when the full text is null or whitespace.
        /// </summary>
        public string CurrentStepDescriptionFull
        {
            get
            {
                // An index outside the step list, such as Steps.Count after the last step, yields
                // an empty string rather than throwing.
                if(Definition == null || Definition.Steps == null ||
                   Definition.Steps.Count <= m_currentStepIndex || m_currentStepIndex < 0)
                {
                    return string.Empty;
                }

                var stepDef = Definition.Steps[m_currentStepIndex];
                if (string.IsNullOrWhiteSpace(stepDef.FullDescriptionText))
                    return stepDef.ShortDescriptionText;

                return stepDef.FullDescriptionText;
            }
        }

        /// <summary>
        /// The reverse of CurrentStepDescriptionFull: the full text is returned when the short one
        /// is null or whitespace.
        /// </summary>
        public string CurrentStepDescriptionShort
        {
            get
            {
                // Same bounds check as the full description, giving an empty string outside the
                // step list.
                if (Definition == null || Definition.Steps == null ||
                    Definition.Steps.Count <= m_currentStepIndex || m_currentStepIndex < 0)
                {
                    return string.Empty;
                }

                var stepDef = Definition.Steps[m_currentStepIndex];
                if (string.IsNullOrWhiteSpace(stepDef.ShortDescriptionText))
                    return stepDef.FullDescriptionText;

                return stepDef.ShortDescriptionText;
            }
        }
    }
}
