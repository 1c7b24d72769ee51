/*
 * Picks background music, ambience tracks and audio effects from the environment rules that are
 * currently valid. Each rules update rebuilds the lists of highest-urgency tracks, chooses the
 * top-urgency audio-fx result, and calls CheckMusic and CheckAmbience, which crossfade or fade in
 * a new cue only when the chosen cue changes. Stop callbacks are queued through
 * MySandboxGame.Invoke, and they pick the next track. Volume events from the XAudio2 backend stop
 * a voice or restart it. A fixed update pushes the interpolated filter values for each target
 * voice and blends the ambience volume toward the effect's multiplier.
 */
using Medieval.GameSystems.DynamicEnvironment;
using Medieval.GameSystems.EnvironmentRules;
using Sandbox;
using Sandbox.Game;
using Sandbox.Game.Screens;
using Sandbox.Game.SessionComponents;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Audio;
using VRage.Collections;
using VRage.Components;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Library.Threading;
using VRage.Library.Utils;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Ambience
{
    [MySessionComponent(null), MyDependency(typeof(MyEnvironmentRulesSystem))]
    public class MyAmbienceComponent : MySessionComponent
    {
        /// <summary>
        /// Available music given the current environmental conditions.
        /// </summary>
        public IReadOnlyList<MyPlayableSound> AvailableMusic => m_availableMusic;
        /// <summary>
        /// After each rules update this holds only the music tracks that share the highest urgency;
        /// CheckMusic and PlayNextTrack pick from it at random.
        /// </summary>
        private List<MyPlayableSound> m_availableMusic = new List<MyPlayableSound>();
        /// <summary>
        /// Available ambience given the current environmental conditions.
        /// </summary>
        public IReadOnlyList<MyPlayableSound> AvailableAmbience => m_availableAmbience;
        private List<MyPlayableSound> m_availableAmbience = new List<MyPlayableSound>();
        /// <summary>
        /// Audio snippet which is being played currently
        /// </summary>
        public MyPlayableSound ActiveMusic { get; private set; }
        public MyPlayableSound ActiveAmbience { get; private set; }

        /// <summary>
        /// Start and end points of the ambience volume blend; Update moves from the first to the
        /// second over AmbienceVolumeInterpolationTime.
        /// </summary>
        private float m_originalAmbienceVolume = 1.0f;
        private float m_targetAmbienceVolume = 1.0f;

        /// <summary>
        /// Effect names passed to MyAudio.ApplyEffect for crossfades, fade-ins and the ambience
        /// fade-out.
        /// </summary>
        private MyStringHash m_effectCrossFade = MyStringHash.GetOrCompute("CrossFade");
        private MyStringHash m_effectFadeIn = MyStringHash.GetOrCompute("FadeIn");
        private MyStringHash m_effectFadeOut = MyStringHash.GetOrCompute("FadeOut");

        private MyAmbienceComponentDefinition m_definition;
        /// <summary>
        /// Parsed once; it picks out the rule results that refer to audio-fx definitions.
        /// </summary>
        private MyObjectBuilderType m_audioFxType;
        private MyEnvironmentRulesSystem m_environmentRulesSystem;

        /// <summary>
        /// One interpolator for each MyTargetVoice value, created in OnLoad and read every tick by
        /// Update.
        /// </summary>
        private Dictionary<MyTargetVoice, FilterInterpolation> m_audioFilters = new Dictionary<MyTargetVoice, FilterInterpolation>();
        private IMySourceVoice m_musicSourceVoice;
        private IMySourceVoice m_ambienceSourceVoice;
        /// <summary>
        /// Null when no ambience volume transition is running.
        /// </summary>
        private TimeSpan? m_ambienceVolumeTransitionStartTime;

        protected override void LoadDefinition(MySessionComponentDefinition definition)
        {
            base.LoadDefinition(definition);
            m_definition = definition as MyAmbienceComponentDefinition;
            m_audioFxType = MyObjectBuilderType.Parse("MyObjectBuilder_AudioFxDefinition");
            // Duration is static, so this value is shared by every FilterInterpolation instance.
            FilterInterpolation.Duration = (float)m_definition.AudioFxInterpolationTime.TotalSeconds;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            m_environmentRulesSystem = MySession.Static.Components.Get<MyEnvironmentRulesSystem>();
            // The rules system must already be registered; otherwise loading fails with
            // MyLoadingException.
            if (m_environmentRulesSystem == null)
            {
                throw new MyLoadingException("Ambience component loaded without environment rules system loaded!", null);
            }
            m_environmentRulesSystem.OnValidRulesUpdated += HandleValidRulesUpdated;
            // Volume hooks exist only for the MyXAudio2 backend, so with other backends the voices
            // never react to volume changes.
            if (MyAudio.Static is MyXAudio2 xAudio)
            {
                xAudio.OnSetVolumeMusic += OnSetVolumeMusic;
                xAudio.OnSetVolumeGame += OnSetVolumeSound;
            }
            // Every target voice gets an interpolator that starts with its filter off.
            foreach (MyTargetVoice voice in Enum.GetValues(typeof(MyTargetVoice)))
            {
                m_audioFilters[voice] = new FilterInterpolation(voice);
            }
        }

        protected override void OnUnload()
        {
            m_environmentRulesSystem.OnValidRulesUpdated -= HandleValidRulesUpdated;
            m_environmentRulesSystem = null;
            if (MyAudio.Static is MyXAudio2 xAudio)
            {
                xAudio.OnSetVolumeMusic -= OnSetVolumeMusic;
                xAudio.OnSetVolumeGame -= OnSetVolumeSound;
            }
            // The handler is removed before Stop; otherwise the stop would queue OnMusicStopped,
            // and CheckMusic could start a new track after unload.
            if (m_musicSourceVoice != null)
            {
                m_musicSourceVoice.SetVolume(0f);
                m_musicSourceVoice.StoppedPlaying -= OnMusicStopped;
                m_musicSourceVoice.Stop();
                m_musicSourceVoice = null;
            }
            ActiveMusic = null;
            if (m_ambienceSourceVoice != null)
            {
                m_ambienceSourceVoice.SetVolume(0f);
                m_ambienceSourceVoice.StoppedPlaying -= OnAmbienceStopped;
                m_ambienceSourceVoice.Stop();
                m_ambienceSourceVoice = null;
            }
            ActiveAmbience = null;
            base.OnUnload();
        }

        private void HandleValidRulesUpdated(in SolarObservation observation, IReadOnlyList<MyEnvironmentRuleDefinition> validRules)
        {
            m_availableMusic.Clear();
            m_availableAmbience.Clear();
            // Urgency thresholds start at 0, so music or ambience with negative urgency is never
            // added. The effect threshold starts at -1, so an effect with urgency 0 still counts.
            int highestPrioMusic = 0;
            int highestPrioAmbience = 0;
            int highestPrioEffect = -1;
            MyDefinitionId? effect = null;
            foreach (MyEnvironmentRuleDefinition validRule in validRules)
            {
                foreach (var music in validRule.MusicTracks)
                {
                    // Ties are kept, but earlier, lower-urgency tracks stay in the list until the
                    // pruning below. Example: urgencies 1, 3, 2, 3 add 1, 3 and 3, then pruning
                    // leaves the two 3s.
                    if (music.Urgency < highestPrioMusic)
                    {
                        continue;
                    }
                    highestPrioMusic = music.Urgency;
                    m_availableMusic.Add(music);
                }
                foreach (var ambience in validRule.AmbientTracks)
                {
                    if (ambience.Urgency < highestPrioAmbience)
                    {
                        continue;
                    }
                    highestPrioAmbience = ambience.Urgency;
                    m_availableAmbience.Add(ambience);
                }
                foreach (var result in validRule.Results)
                {
                    if (result.Id.TypeId != m_audioFxType)
                    {
                        continue;
                    }
                    // The strict comparison means that among effects with equal urgency, the first
                    // one found wins.
                    if (result.Urgency <= highestPrioEffect)
                    {
                        continue;
                    }
                    highestPrioEffect = result.Urgency;
                    effect = result.Id;
                }
            }
            m_availableMusic.RemoveAll(x => x.Urgency < highestPrioMusic);
            m_availableAmbience.RemoveAll(x => x.Urgency < highestPrioAmbience);
            // CheckMusic treats the first list entry as the top urgency, which only holds because
            // of the pruning above.
            CheckMusic();
            CheckAmbience();

            // Effects apply only while the dynamic environment is enabled. When no fx result is
            // found, the filters, reverb and volume target keep their previous settings.
            if (effect.HasValue && MyDynamicEnvironmentSystem.Enabled)
            {
                var fx = MyDefinitionManager.Get<MyAudioFxDefinition>(effect.Value);
                if (fx != null)
                {
                    foreach (var filter in fx.Filters)
                    {
                        // Filter entries for voices without an interpolator are ignored.
                        if (!m_audioFilters.TryGetValue(filter.Key, out var interpolation))
                        {
                            continue;
                        }
                        interpolation.TransitionTo(filter.Value);
                    }
                    if (fx.Reverb.HasValue)
                    {
                        MyAudio.Static.EnableReverb = fx.Reverb.Value.Enabled;
                        if (MyAudio.Static.EnableReverb)
                        {
                            // Parameters are pushed only when reverb ends up enabled.
                            MyAudio.Static.SetReverbParameters(fx.Reverb.Value.Parameters);
                        }
                    }

                    // The blend restarts only when the target changes. It starts from the ambience
                    // voice's current multiplier, or from 1 when no voice exists.
                    if (m_targetAmbienceVolume != fx.AmbienceVolumeMultiplier)
                    {
                        m_originalAmbienceVolume = m_ambienceSourceVoice?.VolumeMultiplier ?? 1.0f;
                        m_targetAmbienceVolume = fx.AmbienceVolumeMultiplier;
                        m_ambienceVolumeTransitionStartTime = MySession.Static.ElapsedGameTime;
                    }
                }
            }
        }

        public void PlayNextTrack()
        {
            if (m_availableMusic.Count > 0)
            {
                // The pick is random, and nothing happens if it is the same object that is already
                // active, so a one-track list never restarts here.
                MyPlayableSound nextTrack = MyUtils.GetRandomItemFromList(m_availableMusic);
                if (nextTrack != ActiveMusic)
                {
                    PlayMusicCue(nextTrack);
                    ActiveMusic = nextTrack;
                }
            }
            if (m_availableAmbience.Count > 0)
            {
                MyPlayableSound nextTrack = MyUtils.GetRandomItemFromList(m_availableAmbience);
                if (nextTrack != ActiveAmbience)
                {
                    PlayAmbienceCue(nextTrack);
                    ActiveAmbience = nextTrack;
                }
            }
        }

        #region Music
        private void CheckMusic()
        {
            if (m_availableMusic.Count == 0)
            {
                return;
            }
            MyPlayableSound nextTrack = ActiveMusic;
            // Keeps the current track unless nothing is active or its urgency differs from the new
            // top urgency. A track from an older rule set therefore survives if its urgency
            // matches, even when it is no longer listed.
            if (ActiveMusic == null || ActiveMusic.Urgency != m_availableMusic[ 0 ].Urgency)
            {
                nextTrack = MyUtils.GetRandomItemFromList(m_availableMusic);
            }
            // Compares cues, not objects, so a new pick with the same cue does not restart
            // playback, and ActiveMusic stays the old object.
            if (nextTrack?.Cue != ActiveMusic?.Cue)
            {
                PlayMusicCue(nextTrack);
                ActiveMusic = nextTrack;
            }
        }

        private void PlayMusicCue(MyPlayableSound nextTrack)
        {
            // The whole duration is taken in milliseconds, so 2.5 s gives 2500. The minimum
            // crossfade raises shorter values, and with the default 3 s 2500 becomes 3000.
            int transitionDuration = (int)((TimeSpan)nextTrack.TransitionDuration).TotalMilliseconds;
            if (transitionDuration < m_definition.MinimumCrossfadeDuration.TotalMilliseconds)
            {
                transitionDuration = (int)m_definition.MinimumCrossfadeDuration.TotalMilliseconds;
            }
            // A playing voice is crossfaded into the new cue. The old handler is removed first so
            // that the outgoing voice ending does not trigger OnMusicStopped, and the handler is
            // then attached to the voice returned by the effect.
            if (m_musicSourceVoice != null && m_musicSourceVoice.IsPlaying)
            {
                m_musicSourceVoice.StoppedPlaying -= OnMusicStopped;
                m_musicSourceVoice = MyAudio.Static.ApplyEffect(m_musicSourceVoice, m_effectCrossFade, new[] { nextTrack.Cue }, transitionDuration)?.OutputSound;
                if (m_musicSourceVoice != null)
                {
                    // Each new voice from an effect gets the current music volume.
                    m_musicSourceVoice.VolumeMultiplier = MyAudio.Static.VolumeMusic;
                    m_musicSourceVoice.StoppedPlaying += OnMusicStopped;
                }
            }
            else
            {
                // A voice that exists but is not playing is dropped and replaced by a fresh cue
                // that fades in.
                if (m_musicSourceVoice != null)
                {
                    m_musicSourceVoice.StoppedPlaying -= OnMusicStopped;
                    m_musicSourceVoice = null;
                }
                m_musicSourceVoice = MyAudio.Static.PlayMusicCue(nextTrack.Cue, true);
                if (m_musicSourceVoice != null)
                {
                    m_musicSourceVoice = MyAudio.Static.ApplyEffect(m_musicSourceVoice, m_effectFadeIn, transitionTimeMilliseconds: transitionDuration)?.OutputSound;
                }
                if (m_musicSourceVoice != null)
                {
                    m_musicSourceVoice.VolumeMultiplier = MyAudio.Static.VolumeMusic;
                    m_musicSourceVoice.StoppedPlaying += OnMusicStopped;
                }
            }
        }

        private void OnMusicStopped(IMySourceVoice stoppedVoice)
        {
            // Queued to the game through Invoke instead of running inside the audio callback.
            // Clearing ActiveMusic makes CheckMusic pick a random track, possibly the same one
            // again.
            MySandboxGame.Static.Invoke(() =>
            {
                ActiveMusic = null;
                CheckMusic();
            });
        }

        private void OnSetVolumeMusic(float newVolume)
        {
            // Zero or negative volume stops music and forgets the active track. Raising the volume
            // later with no voice calls CheckMusic, which starts a fresh track.
            if (newVolume <= 0f)
            {
                if (m_musicSourceVoice != null)
                {
                    m_musicSourceVoice.StoppedPlaying -= OnMusicStopped;
                    m_musicSourceVoice.Stop();
                    m_musicSourceVoice = null;
                }
                ActiveMusic = null;
                return;
            }
            if (m_musicSourceVoice != null)
            {
                m_musicSourceVoice.VolumeMultiplier = newVolume;
            }
            else
            {
                CheckMusic();
            }
        }
        #endregion

        #region Ambience

        private void CheckAmbience()
        {
            if (m_availableAmbience.Count == 0)
            {
                // With nothing available, a playing voice fades out over a fixed 2000 ms. Its stop
                // handler is attached again, so when the fade ends OnAmbienceStopped clears
                // ActiveAmbience.
                if (m_ambienceSourceVoice != null && m_ambienceSourceVoice.IsPlaying)
                {
                    m_ambienceSourceVoice.StoppedPlaying -= OnAmbienceStopped;
                    m_ambienceSourceVoice = MyAudio.Static.ApplyEffect(m_ambienceSourceVoice, m_effectFadeOut, transitionTimeMilliseconds: 2000).OutputSound;
                    if (m_ambienceSourceVoice != null)
                    {
                        m_ambienceSourceVoice.StoppedPlaying += OnAmbienceStopped;
                    }
                }
                return;
            }
            MyPlayableSound nextTrack = ActiveAmbience;
            // Unlike music, the current ambience is kept whenever the same object is still in the
            // available list, whatever its urgency.
            if (ActiveAmbience == null || !m_availableAmbience.Contains(ActiveAmbience))
            {
                nextTrack = MyUtils.GetRandomItemFromList(m_availableAmbience);
            }
            if (nextTrack?.Cue != ActiveAmbience?.Cue)
            {
                PlayAmbienceCue(nextTrack);
                ActiveAmbience = nextTrack;
            }
        }

        private void PlayAmbienceCue(MyPlayableSound nextTrack)
        {
            // Same total-millisecond and minimum-duration rule as PlayMusicCue.
            int transitionDuration = (int)((TimeSpan)nextTrack.TransitionDuration).TotalMilliseconds;
            if (transitionDuration < m_definition.MinimumCrossfadeDuration.TotalMilliseconds)
            {
                transitionDuration = (int)m_definition.MinimumCrossfadeDuration.TotalMilliseconds;
            }
            if (m_ambienceSourceVoice != null && m_ambienceSourceVoice.IsPlaying)
            {
                m_ambienceSourceVoice.StoppedPlaying -= OnAmbienceStopped;
                // Ambience voices get no volume multiplier here, because Update sets it every
                // tick.
                m_ambienceSourceVoice = MyAudio.Static.ApplyEffect(m_ambienceSourceVoice, m_effectCrossFade, new[] { nextTrack.Cue }, transitionDuration, false).OutputSound;
                if (m_ambienceSourceVoice != null)
                {
                    m_ambienceSourceVoice.StoppedPlaying += OnAmbienceStopped;
                }
            }
            else
            {
                if (m_ambienceSourceVoice != null)
                {
                    m_ambienceSourceVoice.StoppedPlaying -= OnAmbienceStopped;
                    m_ambienceSourceVoice = null;
                }
                // Ambience starts through PlaySound, while music uses PlayMusicCue.
                m_ambienceSourceVoice = MyAudio.Static.PlaySound(nextTrack.Cue);
                if (m_ambienceSourceVoice != null)
                {
                    m_ambienceSourceVoice = MyAudio.Static.ApplyEffect(m_ambienceSourceVoice, m_effectFadeIn, null, transitionDuration, false)?.OutputSound;
                }
                if (m_ambienceSourceVoice != null)
                {
                    m_ambienceSourceVoice.StoppedPlaying += OnAmbienceStopped;
                }
            }
        }

        private void OnAmbienceStopped(IMySourceVoice stoppedVoice)
        {
            MySandboxGame.Static.Invoke(() =>
            {
                ActiveAmbience = null;
                CheckAmbience();
            });
        }

        private void OnSetVolumeSound(float newVolume)
        {
            if (newVolume <= 0f)
            {
                if (m_ambienceSourceVoice != null)
                {
                    m_ambienceSourceVoice.StoppedPlaying -= OnAmbienceStopped;
                    m_ambienceSourceVoice.Stop();
                    m_ambienceSourceVoice = null;
                }
                ActiveAmbience = null;
                return;
            }
            if (m_ambienceSourceVoice != null)
            {
                m_ambienceSourceVoice.VolumeMultiplier = newVolume;
            }
            else
            {
                CheckAmbience();
            }
        }
        #endregion

        [FixedUpdate(true)]
        private void Update()
        {
            foreach (MyTargetVoice voice in Enum.GetValues(typeof(MyTargetVoice)))
            {
                if (!m_audioFilters.TryGetValue(voice, out var interpolation))
                {
                    continue;
                }
                var data = interpolation.InterpolatedData;
                // The environment filter is applied to the ambience voice itself, and is skipped
                // when no such voice exists. Every other target goes through the global
                // SetAudioFilter.
                if (voice == MyTargetVoice.EnvironmentVoice)
                {
                    m_ambienceSourceVoice?.SetFilter(data.Type, data.Frequency, data.OneOverQ);
                }
                else
                {
                    MyAudio.Static.SetAudioFilter(voice, data.Type, data.Frequency, data.OneOverQ);
                }
            }
            if (m_ambienceSourceVoice != null)
            {
                // Without a running transition the volume is the target itself. This also
                // overwrites any multiplier set by OnSetVolumeSound on the next tick.
                float targetVolume = m_targetAmbienceVolume;
                if (m_ambienceVolumeTransitionStartTime.HasValue)
                {
                    var elapsedTime = (float)(MySession.Static.ElapsedGameTime - m_ambienceVolumeTransitionStartTime.Value).TotalSeconds;
                    if (elapsedTime > (float)m_definition.AmbienceVolumeInterpolationTime.TotalSeconds)
                    {
                        m_ambienceVolumeTransitionStartTime = null;
                    }
                    else
                    {
                        // Example: with a 2 s interpolation time and 0.5 s elapsed, the factor is
                        // 0.25 on a soft curve from the original to the target volume.
                        float interpolationFactor = elapsedTime / (float)m_definition.AmbienceVolumeInterpolationTime.TotalSeconds;
                        targetVolume = InterpolationEquationsF.Interpolate(InterpolationMethod.Soft, m_originalAmbienceVolume, m_targetAmbienceVolume, interpolationFactor);
                    }
                }
                m_ambienceSourceVoice.VolumeMultiplier = targetVolume;
            }
        }

        /// <summary>
        /// Blends one voice's filter from the values it had at the last change to a new target,
        /// over the shared Duration.
        /// </summary>
        private class FilterInterpolation
        {
            internal static float Duration = 2f;
            public MyTargetVoice Target { get; private set; }
            public MyAudioFxDefinition.FilterData OriginalData { get; private set; }
            public MyAudioFxDefinition.FilterData TargetData { get; private set; }
            public MyAudioFxDefinition.FilterData InterpolatedData
            {
                get
                {
                    // This getter has a side effect: reading it after Duration has passed clears
                    // TransitionStartedAt.
                    if (!TransitionStartedAt.HasValue)
                    {
                        return TargetData;
                    }
                    var elapsedTime = (float)(MySession.Static.ElapsedGameTime - TransitionStartedAt.Value).TotalSeconds;
                    if (elapsedTime >= Duration)
                    {
                        TransitionStartedAt = null;
                        return TargetData;
                    }
                    // The filter type switches to the target at once, and only Frequency and
                    // OneOverQ follow the cubic curve. Example: with Duration 2 and 1 s elapsed,
                    // the factor is 0.5.
                    float interpolationFactor = elapsedTime / Duration;
                    return new MyAudioFxDefinition.FilterData()
                    {
                        Type = TargetData.Type,
                        Frequency = InterpolationEquationsF.Interpolate(InterpolationMethod.Cubic, OriginalData.Frequency, TargetData.Frequency, interpolationFactor),
                        OneOverQ = InterpolationEquationsF.Interpolate(InterpolationMethod.Cubic, OriginalData.OneOverQ, TargetData.OneOverQ, interpolationFactor),
                    };
                }
            }
            public TimeSpan? TransitionStartedAt;

            public FilterInterpolation(MyTargetVoice target)
            {
                Target = target;
                // The original and target values start out equal with the filter off, so nothing
                // blends until the first TransitionTo.
                OriginalData = new MyAudioFxDefinition.FilterData()
                {
                    Type = MyFilterType.Off,
                    Frequency = 44100f,
                    OneOverQ = 1f,
                };
                TargetData = new MyAudioFxDefinition.FilterData()
                {
                    Type = MyFilterType.Off,
                    Frequency = 44100f,
                    OneOverQ = 1f,
                };
            }

            public void TransitionTo(MyAudioFxDefinition.FilterData target)
            {
                // Each rules update sends the same target again, and returning early here keeps a
                // running transition from restarting.
                if (target.Type == TargetData.Type && target.Frequency == TargetData.Frequency && target.OneOverQ == TargetData.OneOverQ)
                {
                    return;
                }
                // The current blended values are captured before the start time resets, so a
                // change in the middle of a transition continues without a jump.
                OriginalData = InterpolatedData;
                TransitionStartedAt = MySession.Static.ElapsedGameTime;
                TargetData = target;
            }
        }
    }

    /// <summary>
    /// Holds the ambience timing settings. Each one defaults to 3 s, 2 s or 2 s, and is replaced
    /// when the builder supplies a value.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_AmbienceComponentDefinition), null)]
    public class MyAmbienceComponentDefinition : MySessionComponentDefinition
    {
        public TimeSpan MinimumCrossfadeDuration { get; private set; }

        public TimeSpan AudioFxInterpolationTime { get; private set; }

        public TimeSpan AmbienceVolumeInterpolationTime { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_AmbienceComponentDefinition ob = builder as MyObjectBuilder_AmbienceComponentDefinition;
            MinimumCrossfadeDuration = new TimeSpan(0, 0, 3);
            if (ob.MinimumCrossfadeDuration.HasValue)
            {
                MinimumCrossfadeDuration = (TimeSpan)ob.MinimumCrossfadeDuration.Value;
            }
            AudioFxInterpolationTime = new TimeSpan(0, 0, 2);
            if (ob.AudioFxInterpolationTime.HasValue)
            {
                AudioFxInterpolationTime = (TimeSpan)ob.AudioFxInterpolationTime.Value;
            }
            AmbienceVolumeInterpolationTime = new TimeSpan(0, 0, 2);
            if (ob.AmbienceVolumeInterpolationTime.HasValue)
            {
                AmbienceVolumeInterpolationTime = (TimeSpan)ob.AmbienceVolumeInterpolationTime.Value;
            }
        }
    }
}
