/*
 * Keeps fog, sun, bloom, tonemapping, sepia and atmosphere properties following the environment
 * rules that currently hold. Each time the rules system reports valid rules, the handler picks one
 * definition per property kind by highest urgency. It starts a five-second crossfade wherever the
 * pick changed, and snapshots the last applied value. On every fixed update, each kind samples its
 * definitions at time of day or solar elevation, blends the crossfade, eases from the snapshot
 * over one observation interval, and applies the result.
 */
using System;
using System.Collections.Generic;
using Medieval;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Atmosphere;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Bloom;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Fog;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Sepia;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Sun;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Tonemapping;
using Medieval.GameSystems.EnvironmentRules;
using Sandbox.Game.Screens;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.Session;
using VRageMath;

namespace Medieval.GameSystems.DynamicEnvironment
{
    [MySessionComponent]
    [MyDependency(typeof(MyEnvironmentRulesSystem))]
    [MyDependency(typeof(MySector))]
    public class MyDynamicEnvironmentSystem : MySessionComponent
    {
        /// <summary>
        /// Transition state for one property kind. It holds the definition fading out, the
        /// definition fading in (with its urgency in Item1), the game time the fade began, and the
        /// values used for smoothing between rule updates.
        /// </summary>
        private class DynamicPropertyData
        {
            public Tuple<int, MyDynamicPropertyDefinitionBase> OldDefinition { get; private set; }

            public Tuple<int, MyDynamicPropertyDefinitionBase> CurrentDefinition { get; private set; }

            public TimeSpan TransitionStartAt { get; private set; }

            /// <summary>
            /// m_lastData is the value that was applied when the latest rule update arrived.
            /// m_recentData is the value applied most recently. UpdateLastData copies the second
            /// into the first.
            /// </summary>
            public MyKeyedData m_lastData;
            public MyKeyedData m_recentData;

            public bool WantsTimeOfDay { get; }

            public MyKeyedData Default { get; }

            public Action<MyKeyedData> Applicator { get; }

            /// <summary>
            /// Gives the incoming definition if there is one, otherwise the outgoing one, and null
            /// once both are gone.
            /// </summary>
            public MyDynamicPropertyDefinitionBase ActiveDefinition
            {
                get
                {
                    MyDynamicPropertyDefinitionBase result = CurrentDefinition?.Item2;
                    Tuple<int, MyDynamicPropertyDefinitionBase> oldDefinition;

                    if (result == null)
                    {
                        oldDefinition = OldDefinition;
                        return (oldDefinition != null) ? oldDefinition.Item2 : null;
                    }

                    return result;
                }
            }

            public DynamicPropertyData(bool wantsTimeOfDay, MyKeyedData defaultValue, Action<MyKeyedData> applyMethod)
            {
                WantsTimeOfDay = wantsTimeOfDay;
                Default = defaultValue;
                Applicator = applyMethod;
            }

            /// <summary>
            /// Only the previous target becomes the outgoing definition. A change that arrives
            /// mid-fade therefore drops the older outgoing definition and restarts the clock from
            /// now.
            /// </summary>
            public void StartTransition(Tuple<int, MyDynamicPropertyDefinitionBase> target)
            {
                OldDefinition = CurrentDefinition;
                CurrentDefinition = target;
                TransitionStartAt = MySession.Static.ElapsedGameTime;
            }

            /// <summary>
            /// value is the sample key, either time of day or solar elevation. interpolationTime is
            /// the 0 to 1 progress through the current observation interval.
            /// </summary>
            public void Update(float value, float interpolationTime)
            {
                MyDynamicPropertyDefinitionBase definition = ActiveDefinition;
                MyKeyedData blendedData = Default;

                if (OldDefinition != null)
                {
                    TimeSpan elapsedGameTime = MySession.Static.ElapsedGameTime;
                    TimeSpan transitionStartAt = TransitionStartAt;
                    // Fade progress over a fixed five seconds of game time. For example, 2 seconds
                    // after the change gives 0.4, and the clamp holds it at 1 from then on.
                    float transitionProgress = (float)((elapsedGameTime - transitionStartAt).TotalSeconds / 5d);
                    transitionProgress = MathHelper.Clamp(transitionProgress, 0f, 1f);

                    if (CurrentDefinition != null)
                    {
                        definition = CurrentDefinition.Item2;
                        MyKeyedData oldData = OldDefinition.Item2.GetValue(value);
                        MyKeyedData newData = CurrentDefinition.Item2.GetValue(value);
                        // Both definitions are sampled at the same key and blended with the
                        // outgoing one's Lerp. This works because both share one builder type, the
                        // key of this entry.
                        blendedData = OldDefinition.Item2.Lerp(oldData, newData, transitionProgress);
                    }
                    else
                    {
                        definition = OldDefinition.Item2;
                        MyKeyedData fadingData = OldDefinition.Item2.GetValue(value);
                        // With no incoming definition, the outgoing values fade toward this kind's
                        // Default.
                        blendedData = OldDefinition.Item2.Lerp(fadingData, Default, transitionProgress);
                    }

                    // Once the fade is complete, the outgoing definition is dropped. Later ticks
                    // then take the branch below, where progress stays at 1.
                    if (transitionProgress >= 1f) OldDefinition = null;
                }
                else if (CurrentDefinition != null)
                {
                    definition = CurrentDefinition.Item2;
                    TimeSpan elapsedGameTime = MySession.Static.ElapsedGameTime;
                    TimeSpan transitionStartAt = TransitionStartAt;
                    float transitionProgress = (float)((elapsedGameTime - transitionStartAt).TotalSeconds / 5d);
                    transitionProgress = MathHelper.Clamp(transitionProgress, 0f, 1f);
                    MyKeyedData newData = CurrentDefinition.Item2.GetValue(value);
                    // Fades in from Default when nothing was active before. For example, 1 second
                    // after the change this is 0.2 of the way toward the sampled values.
                    blendedData = CurrentDefinition.Item2.Lerp(blendedData, newData, transitionProgress);
                }

                // A second, slower smoothing eases from the value applied at the last rule update
                // toward this tick's target. For example, it is 0.3 of the way there when 30% of
                // the observation interval has passed. It is skipped until a rule update has set
                // m_lastData, and when no definition is active, Default is applied as is.
                if (m_lastData != null && definition != null)
                    blendedData = definition.Lerp(m_lastData, blendedData, interpolationTime);

                Applicator(blendedData);
                // Kept so that the next rule update can snapshot exactly what was applied.
                m_recentData = blendedData;
            }

            public void UpdateLastData()
            {
                m_lastData = m_recentData;
            }
        }


        /// <summary>
        /// Static switch checked by FixedUpdate. While it is false, no property is applied. OnLoad
        /// sets it back to true.
        /// </summary>
        public static bool Enabled = true;

        /// <summary>
        /// One entry per property kind, keyed by the builder type that rule results carry in
        /// Id.TypeId. Results of any other type are ignored by the handler.
        /// </summary>
        private Dictionary<MyObjectBuilderType, DynamicPropertyData> m_data = new Dictionary<MyObjectBuilderType, DynamicPropertyData>();

        private MyEnvironmentRulesSystem m_environmentRulesSystem;

        /// <summary>
        /// Game time of the latest rule update. It stays null until the first update, and while
        /// null FixedUpdate uses a progress of 1.
        /// </summary>
        private TimeSpan? LastRuleUpdateTime;

        protected override void OnLoad()
        {
            base.OnLoad();
            Enabled = true;
            m_environmentRulesSystem = MySession.Static.Components.Get<MyEnvironmentRulesSystem>();

            if (m_environmentRulesSystem == null)
            {
                // Without the rules system no rule update would ever arrive to choose definitions,
                // so loading stops here.
                throw new MyLoadingException("Ambience component loaded without environment rules system loaded!", null);
            }

            m_environmentRulesSystem.OnValidRulesUpdated += HandleValidRulesUpdated;

            MyObjectBuilderType fogKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicFogDefinition");
            // Only fog is sampled by time of day. The other five kinds pass solar elevation, which
            // sun entries use as their Key.
            m_data[fogKey] = new DynamicPropertyData(true, MyDynamicFogDefinition.FogData.Default, MyDynamicFogDefinition.Apply);

            MyObjectBuilderType sunKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicSunDefinition");
            m_data[sunKey] = new DynamicPropertyData(false, MyDynamicSunDefinition.SunData.Default, MyDynamicSunDefinition.Apply);

            MyObjectBuilderType bloomKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicBloomDefinition");
            m_data[bloomKey] = new DynamicPropertyData(false, MyDynamicBloomDefinition.BloomData.Default, MyDynamicBloomDefinition.Apply);

            MyObjectBuilderType tonemappingKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicTonemappingDefinition");
            m_data[tonemappingKey] = new DynamicPropertyData(false, MyDynamicTonemappingDefinition.TonemapData.Default, MyDynamicTonemappingDefinition.Apply);

            MyObjectBuilderType sepiaKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicSepiaDefinition");
            m_data[sepiaKey] = new DynamicPropertyData(false, MyDynamicSepiaDefinition.SepiaData.Default, MyDynamicSepiaDefinition.Apply);

            MyObjectBuilderType atmosphereKey = MyObjectBuilderType.Parse("MyObjectBuilder_DynamicAtmosphereDefinition");
            m_data[atmosphereKey] = new DynamicPropertyData(false, MyDynamicAtmosphereDefinition.AtmosphereData.Default, MyDynamicAtmosphereDefinition.Apply);
        }

        protected override void OnUnload()
        {
            // Unsubscribing first ensures that no later rule update reaches the table cleared
            // below.
            m_environmentRulesSystem.OnValidRulesUpdated -= HandleValidRulesUpdated;
            m_environmentRulesSystem = null;
            m_data.Clear();
            base.OnUnload();
        }

        private void HandleValidRulesUpdated(in SolarObservation observation, IReadOnlyList<MyEnvironmentRuleDefinition> validRules)
        {
            // Set first, so that the interval progress in FixedUpdate restarts from 0 for the
            // snapshots taken at the end of this handler.
            LastRuleUpdateTime = MySession.Static.ElapsedGameTime;
            // Holds the winning definition and its urgency for each kind in this update. A kind
            // left out of this map ends up with no definition.
            Dictionary<MyObjectBuilderType, Tuple<int, MyDynamicPropertyDefinitionBase>> newDefinitions = new Dictionary<MyObjectBuilderType, Tuple<int, MyDynamicPropertyDefinitionBase>>();

            foreach (MyEnvironmentRuleDefinition validRule in validRules)
            {
                foreach (MyEnvironmentRuleDefinition.Result result in validRule.Results)
                {
                    DynamicPropertyData propertyData;

                    if (!m_data.TryGetValue(result.Id.TypeId, out propertyData))
                    {
                        continue;
                    }

                    Tuple<int, MyDynamicPropertyDefinitionBase> decidedDefinition = null;

                    // Get Currently decided one, or null
                    if (!newDefinitions.TryGetValue(result.Id.TypeId, out decidedDefinition))
                    {
                        decidedDefinition = null;
                    }

                    bool isSameAsCurrent = false;
                    if (decidedDefinition != null && propertyData.CurrentDefinition != null && result.Urgency == decidedDefinition.Item1 && propertyData.CurrentDefinition != null && result.Id == propertyData.CurrentDefinition.Item2.Id)
                    {
                        isSameAsCurrent = true;
                    }

                    // If we have no decided definition, or current result has higher urgency, try to update
                    // We do the same if urgency is the same but the decided type is the current type
                    if (decidedDefinition == null || result.Urgency > decidedDefinition.Item1 || isSameAsCurrent)
                    {
                        // If same type just select the better definition, this skips reloading a definition
                        if (isSameAsCurrent)
                        {
                            decidedDefinition = propertyData.CurrentDefinition;
                            continue;
                        }

                        MyDefinitionId id = result.Id;
                        MyDynamicPropertyDefinitionBase def = MyDefinitionManager.Get<MyDynamicPropertyDefinitionBase>(id);

                        if (def != null)
                        {
                            decidedDefinition = new Tuple<int, MyDynamicPropertyDefinitionBase>(result.Urgency, def);
                        }
                    }

                    // Update decided definition if not null
                    if (decidedDefinition != null)
                    {
                        newDefinitions[result.Id.TypeId] = decidedDefinition;
                    }
                }
            }

            // Every registered kind is visited. A kind that had a definition but that no valid
            // rule mentions now starts fading toward Default.
            foreach (KeyValuePair<MyObjectBuilderType, DynamicPropertyData> item in m_data)
            {
                Tuple<int, MyDynamicPropertyDefinitionBase> newDefinition;

                if (!newDefinitions.TryGetValue(item.Key, out newDefinition))
                {
                    newDefinition = null;
                }

                // Definitions are compared by reference, so the same definition object kept under
                // a different urgency does not restart the fade.
                if (item.Value.CurrentDefinition?.Item2 != newDefinition?.Item2) item.Value.StartTransition(newDefinition);
                // The snapshot is taken for every kind, changed or not, so each one eases from its
                // current value over the next interval.
                item.Value.UpdateLastData();
            }
        }

        [FixedUpdate(true)]
        private void FixedUpdate()
        {
            if (!Enabled) return;

            float inTimeOfDay, inSolar, inTransition;
            // With no observation yet, both keys fall back to 0.
            inTimeOfDay = MyEnvironmentRulesSystem.LatestObservation?.InterpolatedTimeOfDay ?? 0.0f;
            inSolar = (float)(MyEnvironmentRulesSystem.LatestObservation?.SolarElevation ?? 0.0);
            inTransition = 1f;

            if (LastRuleUpdateTime.HasValue)
            {
                // For example, with an interval of 10, 3 seconds after the last rule update gives
                // 0.3. The clamp then holds the progress at 1 until the next update.
                inTransition = (float)(MySession.Static.ElapsedGameTime - LastRuleUpdateTime.Value).TotalSeconds / m_environmentRulesSystem.ObservationInterval;
                inTransition = MathHelper.Clamp(inTransition, 0.0f, 1.0f);
            }

            foreach (DynamicPropertyData item in m_data.Values)
            {
                // Each kind gets the key it chose when it was registered in OnLoad.
                item.Update(item.WantsTimeOfDay ? inTimeOfDay : inSolar, inTransition);
            }
        }
    }
}
