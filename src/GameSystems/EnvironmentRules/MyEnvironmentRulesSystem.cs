/*
 * Chooses which environment rules apply around the active camera at a fixed interval. The scan is
 * scheduled only while a camera is active. Each scan builds a solar observation at the camera
 * position and updates a combat state that rises at once but falls only after a timeout. It then
 * filters every loaded rule definition against these and raises OnValidRulesUpdated with the
 * matching list. The latest observation and combat state are kept in static properties so other
 * code can read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.GameSystems.Factions;
using Sandbox.Game.AI;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Engine;
using VRage.Game.Entity;
using VRage.Game.Components.Session;
using VRage.Session;
using VRage.Game;
using VRage.Profiler;
using VRageMath;
using Medieval.GameSystems;

namespace Medieval.GameSystems.EnvironmentRules
{
    [MySessionComponent]
    public class MyEnvironmentRulesSystem : MySessionComponent
    {
        /// <summary>
        /// Subscribers get the observation and the live list of valid rules; that list is cleared
        /// and refilled on each scan.
        /// </summary>
        public delegate void ValidRulesUpdatedDelegate(in SolarObservation observation, IReadOnlyList<MyEnvironmentRuleDefinition> validRules);

        private MyEnvironmentRulesSystemDefinition m_definition;
        private MySectorWeatherComponent m_sectorWeatherComponent;
        private MyCameraComponent m_trackedCamera;
        /// <summary>
        /// Game time of the last rise in combat state, or of the last timed drop; the timeout is
        /// measured from it.
        /// </summary>
        private TimeSpan m_lastCombatStateChange;

        private List<MyEnvironmentRuleDefinition> m_allRules = new List<MyEnvironmentRuleDefinition>();
        private List<MyEnvironmentRuleDefinition> m_validRules = new List<MyEnvironmentRuleDefinition>();

        public static SolarObservation? LatestObservation { get; private set; }

        /// <summary>
        /// Starts at Unknown, the zero value, so the first scan always takes whatever state it
        /// computes.
        /// </summary>
        public static MyEnvironmentRuleDefinition.CombatState CombatState { get; private set; }

        public event ValidRulesUpdatedDelegate OnValidRulesUpdated;

        public float ObservationInterval => (float)m_definition.ObservationInterval.TotalSeconds;

        public IReadOnlyList<MyEnvironmentRuleDefinition> ValidRules => m_validRules;

        protected override void LoadDefinition(MySessionComponentDefinition definition)
        {
            base.LoadDefinition(definition);

            m_definition = definition as MyEnvironmentRulesSystemDefinition;
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            // Scans are scheduled from camera changes, so the handler must be attached before any
            // camera becomes active.
            MyCameraComponent.OnActiveCameraChanged += OnActiveCameraChanged;
            LatestObservation = null;
        }

        protected override void OnUnload()
        {
            MyCameraComponent.OnActiveCameraChanged -= OnActiveCameraChanged;
            LatestObservation = null;
            base.OnUnload();
        }

        protected override void OnSessionReady()
        {
            base.OnSessionReady();

            m_sectorWeatherComponent = MySession.Static.Components.Get<MySectorWeatherComponent>();

            // Rules are gathered once the session is ready, after all definitions have loaded.
            var allDefinitions = MyDefinitionManager.GetOfType<MyEnvironmentRuleDefinition>();
            if(allDefinitions != null)
                m_allRules.AddRange(allDefinitions);
        }

        /// <summary>
        /// The scan is scheduled only when going from no camera to a camera, and removed only when
        /// going back to none. Switching between two cameras keeps the existing schedule.
        /// </summary>
        private void OnActiveCameraChanged(MyCameraComponent oldCamera, MyCameraComponent newCamera)
        {
            if (m_trackedCamera != null && newCamera == null)
                RemoveScheduledUpdate(ScanCameraEnvironment);

            // The definition's observation interval is passed in milliseconds.
            if (m_trackedCamera == null && newCamera != null)
                AddScheduledUpdate(ScanCameraEnvironment, (int)m_definition.ObservationInterval.TotalMilliseconds);

            m_trackedCamera = newCamera;
        }

        [Update(false)]
        private void ScanCameraEnvironment(long deltaFrames)
        {
            ProfilerShort.Begin("EnvironmentRulesSystem: Compute Results");

            // Reads the active camera at scan time rather than the tracked field.
            var cameraPos = MyCameraComponent.ActiveCamera.GetPosition();
            LatestObservation = m_sectorWeatherComponent.CreateSolarObservation(m_sectorWeatherComponent.CurrentTime, cameraPos);

            var newCombatState = ComputeCombatState(cameraPos, m_definition.CombatRange);
            // Combat rises or holds at once but drops only after CombatTimeout. For example, with
            // a timeout of 10 s, going from Heavy to None takes effect on the first scan at least
            // 10 s after the last rise.
            if (newCombatState >= CombatState)
            {
                m_lastCombatStateChange = MySession.Static.ElapsedGameTime;
                CombatState = newCombatState;
            }
            else if (MySession.Static.ElapsedGameTime - m_lastCombatStateChange >= m_definition.CombatTimeout)
            {
                m_lastCombatStateChange = MySession.Static.ElapsedGameTime;
                CombatState = newCombatState;
            }

            // Each rule is tested against a local copy of the observation, which the in-parameter
            // needs.
            m_validRules.Clear();
            var observation = LatestObservation.Value;
            m_validRules.AddRange(m_allRules.Where(x => x.IsValidRule(in observation, CombatState)));

            ProfilerShort.BeginNextBlock("EnvironmentRulesSystem: Invoke rules updated");
            OnValidRulesUpdated?.Invoke(in observation, m_validRules);
            ProfilerShort.End();
        }

        /// <summary>
        /// Looks at controlled entities within maxRange of the camera, skipping bots whose
        /// alignment is not Evil. It returns None when one or no such entity is found. Evil bots or
        /// hostile diplomatic relations give Light, and any recorded attacker on a nearby entity
        /// gives Heavy. Only None, Light or Heavy are returned.
        /// </summary>
        protected virtual MyEnvironmentRuleDefinition.CombatState ComputeCombatState(Vector3D cameraPos, double maxRange)
        {
            //Compute nearby entities
            MyEnvironmentRuleDefinition.CombatState state = MyEnvironmentRuleDefinition.CombatState.None;
            double maxRangeSq = maxRange * maxRange;
            bool anyBotEnemies = false;
            // Each entry holds the identity, its controlled entity and its agent bot, or null for
            // an entity that is not a bot.
            var nearby = new HashSet<Tuple<MyIdentity, MyEntity, MyAgentBot>>();

            foreach (var identity in MyIdentities.Static.GetAllIdentities())
            {
                var entity = identity.Value.ControlledEntity;
                if (entity == null || entity.MarkedForClose)
                    continue;

                if ((cameraPos - entity.PositionComp.WorldAABB.Center).LengthSquared() > maxRangeSq)
                    continue;

                var bot = MyAIComponent.Static?.Bots?.GetBotFromEntity<MyAgentBot>(entity);
                if (bot != null)
                {
                    if (bot.AgentDefinition.Alignment != BotAlignment.Evil)
                        continue;

                    anyBotEnemies = true;
                }

                nearby.Add(new Tuple<MyIdentity, MyEntity, MyAgentBot>(identity.Value, entity, bot));
            }

            // A lone entity, such as the viewer alone, cannot be in combat.
            if (nearby.Count <= 1)
                return state;

            if (anyBotEnemies)
                state = MyEnvironmentRuleDefinition.CombatState.Light;

            var diplomacyMgr = MyDiplomacyManager.Instance;
            foreach (var item in nearby)
            {
                // Relation checks are skipped once Light or more is reached. A non-bot entity
                // raises the state when any other nearby party is hostile to it.
                if (state < MyEnvironmentRuleDefinition.CombatState.Light)
                {
                    //Bots start on 'Light' combat
                    if (item.Item3 != null)
                        state = MyEnvironmentRuleDefinition.CombatState.Light;

                    //Faction relations
                    if (item.Item3 == null && diplomacyMgr != null)
                    {
                        var myParty = new MyDiplomaticParty(item.Item1.Id);
                        foreach (var check in nearby)
                        {
                            if (check == item)
                                continue;

                            var otherParty = new MyDiplomaticParty(check.Item1.Id);
                            var relationship = diplomacyMgr.GetRelationshipBetweenParties(myParty, otherParty);
                            if (relationship != null && relationship.StatusDefinition != null)
                            {
                                if (relationship.StatusDefinition.IsHostile)
                                    state = MyEnvironmentRuleDefinition.CombatState.Light;
                            }
                        }
                    }
                }

                //Damage from an attacker on anyone in the group means heavy combat
                if (state < MyEnvironmentRuleDefinition.CombatState.Heavy)
                {
                    // The loop stops early once Heavy is reached, since no higher state is
                    // computed here.
                    var damageComponent = item.Item2.Get<MyCharacterDamageComponent>();
                    if (damageComponent.LastDamage.Attacker != null)
                    {
                        if(state < MyEnvironmentRuleDefinition.CombatState.Heavy)
                            state = MyEnvironmentRuleDefinition.CombatState.Heavy;
                    }
                }

                //Found max state already
                if (state == MyEnvironmentRuleDefinition.CombatState.Heavy)
                    break;
            }

            return state;
        }
    }
}
