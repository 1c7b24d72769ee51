/*
 * Reads a vigor stat effect's settings: the stat it tracks, the stats used for gain and loss, the
 * minimum and maximum tick interval and the largest change per tick. It also reads optional gain
 * and loss effects and sounds, the sets of max stats, tools and regenerations it affects, and a
 * tool speed multiplier. Each optional value gets a default first and is overwritten only when the
 * builder provides it, so a partial builder still gives a complete definition.
 */
using System;
using System.Collections.Generic;
using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Stats;
using VRage.Utils;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.Definitions.Stats
{
    [MyDefinitionType(typeof(MyObjectBuilder_VigorEffectDefinition), null)]
    public class MyVigorEffectDefinition : MyEntityStatEffectDefinition
    {
        public MyStringHash Stat { get; private set; }

        public MyStringHash GainStat { get; private set; }

        public MyStringHash LossStat { get; private set; }

        public TimeSpan VigorTickMin { get; private set; }

        public TimeSpan VigorTickMax { get; private set; }

        public float MaxAmountPerTick { get; private set; }

        public MyDefinitionId? VigorGainEffect { get; private set; }

        public MyDefinitionId? VigorLossEffect { get; private set; }

        public MyCueId VigorGainedSound { get; private set; }

        public MyCueId VigorLostSound { get; private set; }

        /// <summary>
        /// These collection properties return the internal hash sets themselves as read-only
        /// collections.
        /// </summary>
        public IReadOnlyCollection<MyStringHash> AffectedMaxStats
        {
            get
            {
                return m_affectedMaxStats;
            }
        }

        public IReadOnlyCollection<MyStringHash> AffectedTools
        {
            get
            {
                return m_affectedTools;
            }
        }

        public IReadOnlyCollection<MyDefinitionId> AffectedRegens
        {
            get
            {
                return m_affectedRegens;
            }
        }

        public MultiplierValue ToolSpeedMultiplier { get; private set; }

        HashSet<MyStringHash> m_affectedMaxStats = new HashSet<MyStringHash>();
        HashSet<MyStringHash> m_affectedTools = new HashSet<MyStringHash>();
        HashSet<MyDefinitionId> m_affectedRegens = new HashSet<MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var vigorBuilder = builder as MyObjectBuilder_VigorEffectDefinition;

            // Stat names are turned into string hashes, which are the form the properties expose.
            Stat = MyStringHash.GetOrCompute(vigorBuilder.Stat);
            GainStat = MyStringHash.GetOrCompute(vigorBuilder.GainStat);
            LossStat = MyStringHash.GetOrCompute(vigorBuilder.LossStat);

            // VigorTickMin defaults to 10 minutes and VigorTickMax to 1 minute, and each is
            // replaced only when the builder value is present.
            VigorTickMin = new TimeSpan(0, 10, 0);
            if (vigorBuilder.VigorTickMin.HasValue)
                VigorTickMin = vigorBuilder.VigorTickMin.Value;

            VigorTickMax = new TimeSpan(0, 1, 0);
            if (vigorBuilder.VigorTickMax.HasValue)
                VigorTickMax = vigorBuilder.VigorTickMax.Value;

            // Caps the change per tick at 1 unless the builder sets another cap.
            MaxAmountPerTick = 1f;
            if (vigorBuilder.MaxAmountPerTick.HasValue)
                MaxAmountPerTick = vigorBuilder.MaxAmountPerTick.Value;

            // Both effect ids stay null when the builder does not name them, so anything that
            // reads them must allow for null.
            VigorGainEffect = null;
            if (vigorBuilder.VigorGainEffect.HasValue)
                VigorGainEffect = vigorBuilder.VigorGainEffect.Value;

            VigorLossEffect = null;
            if (vigorBuilder.VigorLossEffect.HasValue)
                VigorLossEffect = vigorBuilder.VigorLossEffect.Value;

            // A blank or whitespace-only sound name gives a cue id built from the empty hash
            // rather than a null value, and the lost sound below works the same way.
            VigorGainedSound = new MyCueId(MyStringHash.NullOrEmpty);
            if(!string.IsNullOrWhiteSpace(vigorBuilder.VigorGainedSound))
                VigorGainedSound = new MyCueId(vigorBuilder.VigorGainedSound);

            VigorLostSound = new MyCueId(MyStringHash.NullOrEmpty);
            if (!string.IsNullOrWhiteSpace(vigorBuilder.VigorLostSound))
                VigorLostSound = new MyCueId(vigorBuilder.VigorLostSound);

            // Each set is cleared before it is filled, so calling Init again replaces the entries
            // instead of adding to them. Because these are hash sets, a stat or tool listed twice
            // is stored once.
            m_affectedMaxStats.Clear();
            if(vigorBuilder.AffectedMaxStats != null)
            {
                foreach(var statName in vigorBuilder.AffectedMaxStats)
                {
                    m_affectedMaxStats.Add(MyStringHash.GetOrCompute(statName));
                }
            }

            m_affectedTools.Clear();
            if (vigorBuilder.AffectedTools != null)
            {
                foreach (var statName in vigorBuilder.AffectedTools)
                {
                    m_affectedTools.Add(MyStringHash.GetOrCompute(statName));
                }
            }

            // Regeneration ids are added as the builder lists them, and duplicates collapse to one
            // entry.
            m_affectedRegens.Clear();
            if (vigorBuilder.AffectedRegens != null)
            {
                foreach (var regenId in vigorBuilder.AffectedRegens)
                {
                    m_affectedRegens.Add(regenId);
                }
            }

            // The tool speed multiplier starts as a new default value and is replaced when the
            // builder supplies one, so it is never null after Init.
            ToolSpeedMultiplier = new MultiplierValue();
            if (vigorBuilder.ToolSpeedMultiplier != null)
                ToolSpeedMultiplier = vigorBuilder.ToolSpeedMultiplier;
        }
    }
}
