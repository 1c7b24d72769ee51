/*
 * Turns the hunger effect builder's trigger list into Trigger objects, each holding a threshold, a
 * sound cue and an optional effect id. The list is then sorted by ascending threshold, so
 * consumers walking Triggers meet lower thresholds first.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyDefinitionType(typeof(MyObjectBuilder_HungerEffectDefinition))]
    public class MyHungerEffectDefinition : MyEntityStatEffectDefinition
    {
        /// <summary>
        /// One threshold-keyed reaction; Effect is null when the builder gives none.
        /// </summary>
        public class Trigger
        {
            public int Threshold;
            public MyCueId CueId;
            public MyDefinitionId? Effect;
        }
        private List<Trigger> m_triggers = new List<Trigger>();
        public IReadOnlyList<Trigger> Triggers => m_triggers;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var hungerEffectDefinition = builder as MyObjectBuilder_HungerEffectDefinition;

            m_triggers.Clear();
            if (hungerEffectDefinition.Triggers != null)
            {
                foreach (var trigger in hungerEffectDefinition.Triggers)
                {
                    m_triggers.Add(new Trigger
                    {
                        Threshold = trigger.Threshold,
                        CueId = new MyCueId(trigger.CueId),
                        Effect = trigger.Effect
                    });
                }
            }
            // Thresholds 50, 10, 25 end up ordered 10, 25, 50. List.Sort is not stable, so
            // triggers that share a threshold may land in any relative order.
            m_triggers.Sort((x, y) => x.Threshold.CompareTo(y.Threshold));
        }
    }
}
