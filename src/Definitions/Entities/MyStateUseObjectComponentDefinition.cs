/*
 * Reads how a stateful use object reacts to interaction. It holds a tooltip, primary and secondary
 * use actions, access settings, and a list of transitions. Each transition ties a dummy name and a
 * current state to a target state and action names. Init rebuilds the transition list and the
 * dummy set. It uses GetTransitionForDummy to drop a second entry for the same dummy and state.
 * The lookups scan the list in order and return the first match. The state lookup compares dummy
 * names case-insensitively, while the two action lookups compare them exactly.
 */
using System.Collections.Generic;
using ObjectBuilders.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity.UseObject;
using VRage.Logging;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_StateUseObjectComponentDefinition))]
    public class MyStateUseObjectComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// One trigger entry; the states and action names are hashed once here so lookups compare
        /// ids, not strings.
        /// </summary>
        private class Transition
        {
            public string DummyName = string.Empty;
            public MyStringHash FromState;
            public MyStringHash ToState;
            public MyStringId ActionName = MyStringId.NullOrEmpty;
            public MyStringId SecondaryActionName = MyStringId.NullOrEmpty;

            public Transition(string name, string from, string to, string actionName, string secondaryActionName)
            {
                DummyName = name;
                FromState = MyStringHash.GetOrCompute(from);
                ToState = MyStringHash.GetOrCompute(to);
                ActionName = MyStringId.GetOrCompute(actionName);
                SecondaryActionName = MyStringId.GetOrCompute(secondaryActionName);
            }
        }

        /// <summary>
        /// Kept in builder order; lookups return the first matching entry.
        /// </summary>
        private List<Transition> m_transitions;
        /// <summary>
        /// Names of every dummy with at least one transition. It uses the default string comparer,
        /// so HasDummy is case-sensitive.
        /// </summary>
        private HashSet<string> m_dummies;

        public MyStringId Tooltip { get; private set; }
        public UseActionEnum PrimaryAction { get; private set; }
        public UseActionEnum SecondaryAction { get; private set; }

        public bool ContinuousUsage { get; private set; }

        public bool SupportsAccessSettings { get; private set; }
        public string PermissionDeniedEffect { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objBuilder = (MyObjectBuilder_StateUseObjectComponentDefinition)builder;

            Tooltip = MyStringId.GetOrCompute(objBuilder.Tooltip);
            // Unset actions become UseActionEnum.None, and the two flags below become false.
            PrimaryAction = objBuilder.PrimaryAction.HasValue ? objBuilder.PrimaryAction.Value : UseActionEnum.None;
            SecondaryAction = objBuilder.SecondaryAction.HasValue ? objBuilder.SecondaryAction.Value : UseActionEnum.None;
            ContinuousUsage = objBuilder.ContinuousUsage.HasValue ? objBuilder.ContinuousUsage.Value : false;
            SupportsAccessSettings = objBuilder.SupportsAccessSettings.HasValue ? objBuilder.SupportsAccessSettings.Value : false;
            PermissionDeniedEffect = objBuilder.PermissionDeniedEffect;

            // New collections on each Init, so earlier entries do not carry over.
            m_transitions = new List<Transition>();
            m_dummies = new HashSet<string>();

            foreach (global::ObjectBuilders.Components
                .MyObjectBuilder_StateUseObjectComponentDefinition.TriggerDefinition trigger in
                objBuilder.UseObjectTransitionTriggers)
            {
                // Duplicates are found through the case-insensitive lookup. Example: "Door" from
                // Closed followed by "door" from Closed skips the second and keeps the first.
                if(GetTransitionForDummy(trigger.Dummy, MyStringHash.GetOrCompute(trigger.From)) != MyStringHash.NullOrEmpty)
                {
                    MyLog.Default.Error(
                        "Duplicate entry for dummy transition! Type: {0}, Dummy: {1}, FromState: {2}",
                        objBuilder.Id.ToString(),
                        trigger.Dummy,
                        trigger.From);
                    continue;
                }

                m_transitions.Add(new Transition(trigger.Dummy, trigger.From, trigger.To, trigger.ActionName, trigger.SecondaryActionName));
                // A dummy with transitions from several states is added to the set once.
                m_dummies.Add(trigger.Dummy);
            }
        }

        public bool HasDummy(string dummy) => m_dummies.Contains(dummy);

        /// <summary>
        /// Returns the target state for a dummy in the given state, or MyStringHash.NullOrEmpty
        /// when none matches. Example: ("DOOR", Closed) finds an entry named "Door" with From
        /// Closed.
        /// </summary>
        public MyStringHash GetTransitionForDummy(string dummy, MyStringHash state)
        {
            foreach (var item in m_transitions)
            {
                if (string.Compare(item.DummyName, dummy, ignoreCase: true) == 0 && item.FromState == state)
                    return item.ToState;
            }

            return MyStringHash.NullOrEmpty;
        }

        /// <summary>
        /// Uses exact string equality, so ("DOOR", Closed) finds no action for an entry named
        /// "Door" even though GetTransitionForDummy matches it.
        /// </summary>
        public MyStringId GetActionForDummy(string dummy, MyStringHash state)
        {
            foreach (var item in m_transitions)
            {
                if (item.DummyName == dummy && item.FromState == state)
                    return item.ActionName;
            }

            return MyStringId.NullOrEmpty;
        }

        public MyStringId GetSecondaryActionForDummy(string dummy, MyStringHash state)
        {
            foreach (var item in m_transitions)
            {
                if (item.DummyName == dummy && item.FromState == state)
                    return item.SecondaryActionName;
            }

            // When nothing matches, this returns a fixed placeholder id, not NullOrEmpty as
            // GetActionForDummy does.
            return MyStringId.GetOrCompute("<<undefined action name>>");
        }
    }
}
