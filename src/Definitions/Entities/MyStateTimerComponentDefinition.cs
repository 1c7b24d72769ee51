/*
 * Reads timed state changes: after the delay spent in From, the entity moves to To. Timers are
 * keyed by their From state, so each state has at most one timer. The map is cleared on each Init.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_StateTimerComponentDefinition))]
    public class MyStateTimerComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Internal setters mean only code in this assembly can fill a timer; outside code only
        /// reads it.
        /// </summary>
        public struct StateTimer
        {
            public MyStringHash From { get; internal set; }
            public MyStringHash To { get; internal set; }
            public TimeSpan Delay { get; internal set; }
        }

        public IReadOnlyDictionary<MyStringHash, StateTimer> StateTimers => m_stateTimers;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var def = builder as MyObjectBuilder_StateTimerComponentDefinition;
            m_stateTimers.Clear();

            if (def.StateTimers != null)
            {
                foreach (var e in def.StateTimers)
                {
                    StateTimer s = default(StateTimer);
                    s.From = MyStringHash.GetOrCompute(e.From);
                    s.To = MyStringHash.GetOrCompute(e.To);
                    // The delay is given in seconds, e.g. 2.5 becomes a TimeSpan of 2.5 seconds.
                    s.Delay = TimeSpan.FromSeconds(e.Delay);

                    // A second entry with the same From replaces the first.
                    m_stateTimers[s.From] = s;
                }
            }
        }

        private Dictionary<MyStringHash, StateTimer> m_stateTimers = new Dictionary<MyStringHash, StateTimer>();
    }
}
