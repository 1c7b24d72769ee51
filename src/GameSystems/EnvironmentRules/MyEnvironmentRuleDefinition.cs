/*
 * Describes a single environment rule: optional filters on location, time, combat and shelter,
 * plus the music tracks, ambient tracks and typed results that apply while those filters hold.
 * Init copies an XML-loaded object builder into typed properties and notes whether any filter was
 * set. IsValidRule then tests a solar observation and the current combat state against each filter
 * that is set, and rejects on the first mismatch. A rule with no filters at all matches every
 * observation.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Factions;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using VRage.Audio;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions;
using VRageMath;
using TimeDefinition = VRage.ObjectBuilders.Definitions.TimeDefinition;

namespace Medieval.GameSystems.EnvironmentRules
{    
    [MyDefinitionType(typeof(MyObjectBuilder_EnvironmentRuleDefinition), null)]
    public class MyEnvironmentRuleDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Bit flags, so a rule can accept several states at once. Unknown is zero and is the
        /// starting value before any combat state has been worked out.
        /// </summary>
        [Flags]
        public enum CombatState
        {
            Unknown = 0,
            None = 1,
            Light = 2,
            Heavy = 4,
            Siege = 8,
        }

        /// <summary>
        /// One typed definition id with an urgency, built from the builder's Type and Subtype
        /// strings.
        /// </summary>
        public class Result
        {
            public MyDefinitionId Id { get; private set; }
            public int Urgency { get; private set; }

            /// <summary>
            /// Returns false and leaves Id and Urgency unset when the Type string does not parse as
            /// an object builder type.
            /// </summary>
            public bool Init(MyObjectBuilder_EnvironmentRuleDefinition.Result builder)
            {
                MyObjectBuilderType type;
                if (!MyObjectBuilderType.TryParse(builder.Type, out type))
                    return false;

                Id = new MyDefinitionId(type, builder.Subtype);
                Urgency = builder.Urgency;
                return true;
            }

            public override string ToString() => $"[{Urgency}] {Id}";
        }
        
        /// <summary>
        /// A null filter is not checked; a set value must equal the observation's planet generator
        /// id or biome.
        /// </summary>
        public MyDefinitionId? Planet { get; private set; }
        public MyDefinitionId? Biome { get; private set; }

        /// <summary>
        /// Ranges are tested inclusively through ValueBetween against the observation's values,
        /// cast to float.
        /// </summary>
        public SerializableRange? Latitude { get; private set; }
        public SerializableRange? Longitude { get; private set; }
        public SerializableRange? Altitude { get; private set; }
        public SerializableRange? HeightRatio { get; private set; }
        public SerializableRange? DistanceToSurface;

        /// <summary>
        /// Flag sets; an observation passes when every bit of its own value is also set here.
        /// </summary>
        public TimesOfDay? TimeOfDay { get; private set; }
        public Season? Season { get; private set; }
        public CombatState? Combat { get; private set; }
        public bool? ClaimedArea;

        public bool? Underground { get; private set; }
        public bool? Inside { get; private set; }

        public IReadOnlyList<MyPlayableSound> MusicTracks => m_musicTracks;
        public IReadOnlyList<MyPlayableSound> AmbientTracks => m_ambientTracks;
        public IReadOnlyList<Result> Results => m_results;

        private List<MyPlayableSound> m_musicTracks = new List<MyPlayableSound>();
        private List<MyPlayableSound> m_ambientTracks = new List<MyPlayableSound>();
        private List<Result> m_results = new List<Result>();

        /// <summary>
        /// Set by Init as soon as any filter is present, and lets IsValidRule accept everything
        /// when none is.
        /// </summary>
        private bool m_hasAnyFilter;

        /// <summary>
        /// Every filter is reset to null before it is read, so a re-initialised definition keeps no
        /// filter left over from an earlier builder.
        /// </summary>
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var b = builder as MyObjectBuilder_EnvironmentRuleDefinition;

            Planet = null;
            if (b.Planet != null)
            {
                m_hasAnyFilter = true;
                Planet = b.Planet.Value;
            }

            Biome = null;
            if (b.Biome != null)
            {
                m_hasAnyFilter = true;
                Biome = b.Biome.Value;
            }

            Latitude = null;
            if (b.Latitude != null)
            {
                m_hasAnyFilter = true;
                Latitude = b.Latitude.Value;
            }

            Longitude = null;
            if (b.Longitude != null)
            {
                m_hasAnyFilter = true;
                Longitude = b.Longitude.Value;
            }

            Altitude = null;
            if (b.Altitude != null)
            {
                m_hasAnyFilter = true;
                Altitude = b.Altitude.Value;
            }

            HeightRatio = null;
            if (b.HeightRatio != null)
            {
                m_hasAnyFilter = true;
                HeightRatio = b.HeightRatio.Value;
            }

            DistanceToSurface = null;
            if (b.DistanceToSurface != null)
            {
                m_hasAnyFilter = true;
                DistanceToSurface = b.DistanceToSurface.Value;
            }

            TimeOfDay = null;
            if (b.TimeOfDay != null)
            {
                m_hasAnyFilter = true;
                TimeOfDay = b.TimeOfDay.Value;
            }

            Season = null;
            if(b.Season != null)
            {
                m_hasAnyFilter = true;
                Season = b.Season.Value;
            }

            Combat = null;
            // The Combat string holds CombatState names joined by '|'. For example, "Light|Heavy"
            // gives 2 | 4 = 6, and tokens that do not parse are skipped.
            if (!string.IsNullOrWhiteSpace(b.Combat))
            {
                var value = CombatState.Unknown;
                foreach(var str in b.Combat.Split('|'))
                {
                    CombatState single;
                    if (Enum.TryParse(str, out single))
                    {
                        m_hasAnyFilter = true;
                        value |= single;
                    }
                }

                if(m_hasAnyFilter)
                    Combat = value;
            }

            ClaimedArea = null;
            if(b.ClaimedArea != null)
            {
                m_hasAnyFilter = true;
                ClaimedArea = b.ClaimedArea.Value;
            }

            Underground = null;
            if (b.Underground != null)
            {
                m_hasAnyFilter = true;
                Underground = b.Underground.Value;
            }

            Inside = null;
            if (b.Inside != null)
            {
                m_hasAnyFilter = true;
                Inside = b.Inside.Value;
            }

            m_musicTracks.Clear();
            if(b.MusicTracks != null)
            {
                foreach(var track in b.MusicTracks)
                {
                    var s = track;
                    var res = new MyPlayableSound();
                    res.Urgency = s.Urgency;
                    res.Cue = new MyCueId(s.Track);
                    // A track with no TransitionDuration in the builder gets a two-second
                    // transition; the same default is used for ambience.
                    res.TransitionDuration = new TimeSpan(0, 0, 2);
                    if (s.TransitionDuration != null)
                        res.TransitionDuration = s.TransitionDuration.Value;

                    m_musicTracks.Add(res);
                }
            }

            m_ambientTracks.Clear();
            if (b.AmbienceTracks != null)
            {
                foreach (var track in b.AmbienceTracks)
                {
                    var s = track;
                    var res = new MyPlayableSound();
                    res.Urgency = s.Urgency;
                    res.Cue = new MyCueId(s.Track);
                    res.TransitionDuration = new TimeSpan(0, 0, 2);
                    if (s.TransitionDuration != null)
                        res.TransitionDuration = s.TransitionDuration.Value;

                    m_ambientTracks.Add(res);
                }
            }

            // Each builder result becomes a Result in the order it appears in the XML.
            m_results.Clear();
            if (b.Results != null)
            {
                foreach (var result in b.Results)
                {
                    var res = new Result();
                    res.Init(result);
                    m_results.Add(res);
                }
            }
        }

        /// <summary>
        /// Filters are checked in a fixed order and the first failing one returns false, so a later
        /// filter such as ClaimedArea, which queries the ownership system, only runs once the
        /// cheaper checks have passed.
        /// </summary>
        public virtual bool IsValidRule(in Sandbox.Game.SessionComponents.SolarObservation observation, CombatState combatState)
        {
            if (!m_hasAnyFilter)
                return true;

            if (Planet != null)
            {
                if (observation.Planet == null || observation.Planet.Generator.Id != Planet.Value)
                    return false;
            }

            if (Biome != null)
            {
                if (!observation.Biome.HasValue || observation.Biome.Value != Biome.Value)
                    return false;
            }

            if (Altitude != null)
            {
                if (!Altitude.Value.ValueBetween((float)observation.Altitude))
                    return false;
            }

            if (HeightRatio != null)
            {
                // A height ratio can only be worked out against a planet's shape, so when there is
                // no planet this filter fails.
                if (observation.Planet == null)
                    return false;

                var ratio = observation.Planet.Provider.Shape.AltitudeToRatio((float)observation.Altitude);
                if (!HeightRatio.Value.ValueBetween(ratio))
                    return false;
            }

            if (DistanceToSurface != null)
            {
                if (!DistanceToSurface.Value.ValueBetween((float)observation.DistanceToSurface))
                    return false;
            }

            if (Latitude != null)
            {
                if (!Latitude.Value.ValueBetween((float)observation.Latitude))
                    return false;
            }

            if (Longitude != null)
            {
                if (!Longitude.Value.ValueBetween((float)observation.Longitude))
                    return false;
            }

            // HasFlag(x) is true when (Season & x) == x. A rule that lists two seasons therefore
            // matches either one.
            if (Season.HasValue)
            {
                if (!Season.Value.HasFlag(observation.Season))
                    return false;
            }

            if (TimeOfDay.HasValue)
            {
                if (!TimeOfDay.Value.HasFlag(observation.TimeOfDay))
                    return false;
            }

            if(Combat != null)
            {
                // The combat state is tested with HasFlag, so an observed Unknown (zero) passes
                // any combat filter.
                if (!Combat.Value.HasFlag(combatState))
                    return false;
            }

            // When ClaimedArea is true, the area must have ownership info that is not Unowned.
            // When it is false, a missing area or an Unowned area passes.
            if(ClaimedArea != null)
            {
                var info = MyAreaOwnershipSystem.Instance.GetAreaInfo(observation.Location);
                if (ClaimedArea.Value)
                {
                    if (info == null || info.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unowned)
                        return false;
                }

                if (!ClaimedArea.Value)
                {
                    if (info != null && info.State != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unowned)
                        return false;
                }
            }

            // These compare exactly with the observation, so false requires open ground or the
            // outdoors rather than acting as "don't care".
            if (Underground != null)
            {
                if (Underground.Value != observation.IsUnderground)
                    return false;
            }

            if (Inside != null)
            {
                if (Inside.Value != observation.IsInside)
                    return false;
            }

            return true;
        }
    }
}
