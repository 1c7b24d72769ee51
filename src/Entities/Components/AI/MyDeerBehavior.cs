/*
 * Defines the sensing settings for AI behavior definitions and a deer behavior driven by
 * coroutines. DeerBrain runs once per frame. When neither a flee override nor eating is in
 * progress, it looks for the nearest detectable enemy and starts fleeing; otherwise, when no
 * routine is running, it starts SelectAction. Damage from a known attacker enters the same flee
 * path, and the alert event is throttled to once per three seconds of game time. Idle actions come
 * from a weighted roll over wait, wander and bark. FindFood scans environment items and floating
 * objects within 50 units, walks to the best one by value over squared distance, eats it, and
 * repeats until hunger reaches the definition's sated threshold.
 */
using Medieval.WorldEnvironment.Modules;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.WorldEnvironment;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Interfaces;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using VRage.Serialization.Xml;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.AI
{
    [MyDefinitionType(typeof(MyObjectBuilder_BaseAIBehaviorDefinition), null)]
    public class MyBaseAIBehaviorDefinition : MyEntityComponentDefinition
    {
        public float SightRange { get; private set; }
        public float HearingRange { get; private set; }

        public MyDefinitionId PathfindingLayerId { get; protected set; }
        public float VisionCone { get; private set; }

        /// <summary>
        /// The larger of the two ranges, e.g. sight 25 and hearing 40 give 40.
        /// </summary>
        public float DetectionRange => Math.Max(SightRange, HearingRange);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var attributes = (MyObjectBuilder_BaseAIBehaviorDefinition)builder;

            VisionCone = 0.0f;
            if (attributes.VisionCone.HasValue)
            {
                // Stored as the cosine of half the configured angle, e.g. 120 degrees becomes
                // cos(60°) = 0.5. An unset cone stays 0, the same value a 180-degree cone would
                // give.
                VisionCone = (float)Math.Cos(MathHelper.ToRadians(attributes.VisionCone.Value / 2f));
            }

            // Both ranges default to 25 when the object builder leaves them unset.
            SightRange = attributes.SightRange ?? 25;
            HearingRange = attributes.HearingRange ?? 25;

            // Without an explicit layer, the RD pathfinding layer named "Common" is used.
            PathfindingLayerId = attributes.PathfindingLayerId ?? new MyDefinitionId(typeof(MyObjectBuilder_RDPathfindingLayerDefinition), "Common");
        }
    }

    [MyXmlSerializable, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DeerBehavior : MyObjectBuilder_AnimalBehavior
    {
    }

    [MyComponent(typeof(MyObjectBuilder_DeerBehavior))]
    public class MyDeerBehavior : MyAnimalBehavior
    {
        /// <summary>
        /// One food candidate found by FindFood. Entity is either an environment sector, with
        /// ItemIndex as the sector item index, or a floating object.
        /// </summary>
        protected struct EdibleInfo 
        {
            public MyEntity Entity;
            public int ItemIndex;
            public Vector3D WorldPosition;
            public double DistanceSq;
            public float FoodValue;

            /// <summary>
            /// Value per squared distance, so nearness dominates: value 10 at 5 units gives 10/25 =
            /// 0.4, which beats value 20 at 10 units, 20/100 = 0.2.
            /// </summary>
            public float FoodPriority => (float)(FoodValue / DistanceSq);

            public void Gather()
            {
                // Environment items are gathered through their storage, which needs the
                // storage-local index that GetStorage returns for ItemIndex. A sector without a
                // DataView is left untouched.
                if (Entity is MyEnvironmentSector sector)
                {
                    if (sector.DataView == null)
                        return;

                    sector.DataView.GetStorage(ItemIndex, out var storageIndex, out var storage);
                    storage.InvokeAction(0, storageIndex, MyGatherableEnvironmentModule.GatherAction);
                }

                if (Entity is MyFloatingObject floatingObject)
                    floatingObject.Close();
            }
        }

        /// <summary>
        /// Game time after which the alert event may fire again; both flee entry points push it
        /// three seconds ahead.
        /// </summary>
        private TimeSpan m_alertTime;
        /// <summary>
        /// The flee coroutine. While it is set, DeerBrain skips enemy checks and idle selection,
        /// and HandleTakeDamage ignores hits until it finishes.
        /// </summary>
        private MyCoroutine m_overrideRoutine;

        protected override IEnumerator InitialState => DeerBrain();

        public override MyAnimalBehavior.FoodTypes FoodPreference => MyAnimalBehavior.FoodTypes.Herbivore;

        protected MyDeerBehaviorDefinition Definition => AIDefinition as MyDeerBehaviorDefinition;

        protected override MyCharacterMovementModifier MovementSpeed => base.m_movementSpeed;

        protected override double MinimumMoveDistance => 0.08;

        protected override TimeSpan StuckTime => TimeSpan.FromSeconds(1.2);

        protected bool IsEating { get; private set; }

        /// <summary>
        /// Each entry pairs a routine starter with its roll weight; StartNextIdleRoutine picks from
        /// this list.
        /// </summary>
        private List<Tuple<Func<MyCoroutine>, int>> m_weightedActions = new List<Tuple<Func<MyCoroutine>, int>>();

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            // Weights 4, 5 and 1 give wait 40%, wander 50% and bark 10%.
            m_weightedActions.Add(new Tuple<Func<MyCoroutine>, int>(() => this.StartCoroutine(Wait()), 4));
            m_weightedActions.Add(new Tuple<Func<MyCoroutine>, int>(() => this.StartCoroutine(Wander(30f, true)), 5));
            m_weightedActions.Add(new Tuple<Func<MyCoroutine>, int>(() => this.StartCoroutine(Bark()), 1));
        }

        protected IEnumerator DeerBrain()
        {
            while (true)
            {
                // If we are not in a critical builtin behavior... 
                if (m_overrideRoutine == null && !IsEating)
                {
                    // If we see an enemy nearby, we slam on the brakes and freak out!
                    var enemy = GetNearestDetectableEnemy(true, true);

                    if (enemy != null)
                    {
                        double distance = Vector3D.DistanceSquared(Entity.PositionComp.GetPosition(), enemy.PositionComp.GetPosition());

                        // The idle routine is stopped and cleared first, so only the flee routine
                        // moves the deer.
                        this.StopCoroutine(m_activeRoutine);
                        m_activeRoutine = null;

                        // Throttles the alert event, so an enemy seen on every frame fires it at
                        // most every three seconds.
                        if (m_alertTime < MySession.Static.ElapsedGameTime)
                        {
                            m_eventBus?.Invoke(Definition.AlertEvent, true);
                            m_alertTime = MySession.Static.ElapsedGameTime + TimeSpan.FromSeconds(3);
                        }
                        m_overrideRoutine = this.StartCoroutine(FleeFromEnemy(enemy, 30f, true));
                    }
                }

                // If the coroutine has not ended... 
                if (m_overrideRoutine != null || (m_activeRoutine != null && !m_activeRoutine.Finished))
                {
                    // Sleep; we don't want to slam the CPU
                }
                // If it has ended, we default back to default behaviors
                else
                {
                    // Restores stride speed before each new action is chosen.
                    m_movementSpeed = MyCharacterMovementModifier.Stride;

                    m_activeRoutine = this.StartCoroutine(SelectAction());
                }

                // Cleared only here, after the selection step. On the frame the flee ends,
                // selection is still skipped, and the next frame starts SelectAction.
                if (m_overrideRoutine != null)
                {
                    if (m_overrideRoutine.Finished)
                    {
                        m_overrideRoutine = null;
                    }
                }

                // Yields once per frame; the loop never exits by itself.
                yield return null;
            }
        }

        protected override void HandleTakeDamage(MyDamageInformation damageInformation)
        {
            // A hit while fleeing does not restart the flee or move the alert timer.
            if (m_overrideRoutine != null && !m_overrideRoutine.Finished)
                return; // If we are running away, DONT!

            if (damageInformation.Attacker == null)
                return; // Unable to determine attacker! So ignore for now.

            this.StopCoroutine(m_activeRoutine);
            m_activeRoutine = null;

            if (m_alertTime < MySession.Static.ElapsedGameTime)
            {
                m_eventBus?.Invoke(Definition.AlertEvent, true);
                m_alertTime = MySession.Static.ElapsedGameTime + TimeSpan.FromSeconds(3);
            }
            m_overrideRoutine = this.StartCoroutine(FleeFromEnemy(damageInformation.Attacker, 30f, true));
        }

        /// <summary>
        /// A null entity is neutral. Another animal whose food preference is not Carnivore is
        /// friendly. Carnivores and any entity without an animal behavior are hostile.
        /// </summary>
        public override MyBaseAIBehavior.AIAlignment GetAlignment(MyEntity otherEntity)
        {
            if (otherEntity == null)
                return AIAlignment.Neutral;

            var behavior = otherEntity?.Components?.Get<MyAnimalBehavior>();

            if (behavior != null)
            {
                if (behavior.FoodPreference != FoodTypes.Carnivore)
                    return AIAlignment.Friendly;
            }

            return AIAlignment.Hostile;
        }

        public override bool HasEvent(string eventName)
        {
            if (eventName == Definition.AlertEvent) return true;
            if (eventName == Definition.EatEvent) return true;
            if (eventName == Definition.BarkEvent) return true;

            return base.HasEvent(eventName);
        }

        /// <summary>
        /// Worked roll with weights 4, 5, 1: total 10 and roll 0–9. A roll of 6 minus 4 leaves 2,
        /// still not below zero; minus 5 gives -3, so Wander runs. Rolls 0–3 give Wait and 9 gives
        /// Bark.
        /// </summary>
        protected override MyCoroutine StartNextIdleRoutine()
        {
            // Do roll
            int total = 0;
            foreach(var item in m_weightedActions)
            {
                total += item.Item2;
            }

            int roll = MyRandom.Instance.Next(total);
            
            foreach (var item in m_weightedActions)
            {
                roll -= item.Item2;

                if (roll < 0)
                {
                    return item.Item1();
                }
            }

            // Gift fallback wait
            return this.StartCoroutine(Wait());
        }

        protected IEnumerator Wait()
        {
            yield return new WaitForGameTime(TimeSpan.FromSeconds(4));
        }

        protected IEnumerator Bark()
        {
            m_eventBus?.Invoke(Definition.BarkEvent, true);
            yield return new WaitForGameTime(TimeSpan.FromSeconds(4));
        }

        protected override IEnumerator FindFood()
        {
            // The deer sprints for the whole food search.
            OnMovementStateChanged(MyAIMovementState.Sprinting);

            var position = Entity.GetPosition();
            // Without a planet, or on a planet without an environment component, the entity is
            // closed and the search stops.
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position) as MyPlanet;

            if (planet == null)
            {
                var logger = this.GetLogger(AIDefinition);
                logger.Error($"Animal {AIDefinition.Id} found itself in space. Closing!");
                Entity.Close();
                yield break;
            }

            var environment = planet.Components.Get<MyPlanetEnvironmentComponent>();
            if (environment == null)
            {
                var logger = this.GetLogger(AIDefinition);
                logger.Error($"Animal {AIDefinition.Id} found itself on a barren planet. Closing!");
                Entity.Close();
                yield break;
            }

            // Each pass rescans from the current position, so food eaten or moved since the last
            // pass is not reused.
            while (Hunger < Definition.SatedThreshold)
            {
                // Find food and navigate to it
                position = Entity.GetPosition();

                var sphere = new MyShapeSphere(position, 50);

                var environmentSectors = environment.GetSectorsInRange(sphere);
                var possibleFood = PoolManager.Get<List<EdibleInfo>>();

                foreach (var sector in environmentSectors)
                {
                    if (sector.DataView == null)
                        continue;

                    for (int i = 0; i < sector.DataView.Items.Count; ++i)
                    {
                        var item = sector.DataView.Items[i];

                        // Items with ModelIndex -1 are skipped before any storage lookup.
                        if (item.ModelIndex == -1)
                            continue;

                        // GetStorage is given the sector item index and returns a storage-local
                        // index. The support and data checks below pass that storage-local index.
                        sector.DataView.GetStorage(i, out int index, out var storage);

                        if (!storage.SupportsAction(index, MyGatherableEnvironmentModule.GatherAction))
                            continue;

                        var growableModule = storage.GetModule<MyGrowableEnvironmentStorageModule>();

                        // The growable module supplies the gather data whose Id is looked up in
                        // the food table.
                        if (!growableModule.TryGetActionData(index, MyGatherableEnvironmentModule.GatherAction, out var data))
                            continue;

                        float value = GetFoodValue(data.Id);

                        // Items missing from the food table get value 0 and are not added.
                        if (value > 0)
                        {
                            possibleFood.Add(new EdibleInfo()
                            {
                                Entity = sector,
                                ItemIndex = i,
                                WorldPosition = item.Position + sector.SectorCenter,
                                DistanceSq = Vector3D.DistanceSquared(item.Position + sector.SectorCenter, position),
                                FoodValue = value
                            });
                        }
                    }
                }

                // Floating objects are searched in the same 50-unit radius as the environment
                // sectors.
                var sphereD = new BoundingSphereD(position, 50);

                var entities = PoolManager.Get<List<MyEntity>>();
                MyGamePruningStructure.GetAllEntitiesInSphere(ref sphereD, entities);

                foreach (var entity in entities)
                {
                    if (entity is MyFloatingObject item)
                    {
                        var value = GetFoodValue(item.Item.DefinitionId);

                        if (value > 0)
                        {
                            // ItemIndex keeps its default here because Gather closes a floating
                            // object directly.
                            possibleFood.Add(new EdibleInfo()
                            {
                                Entity = item,
                                WorldPosition = item.PositionComp.WorldAABB.Center,
                                DistanceSq = Vector3D.DistanceSquared(item.PositionComp.WorldAABB.Center, position),
                                FoodValue = value
                            });
                        }
                    }
                }

                PoolManager.Return(ref entities);

                EdibleInfo? target = null;

                if (possibleFood.Count > 0)
                {
                    // Sorted in descending priority, so index 0 is the best candidate. EdibleInfo
                    // is a struct, so target keeps its copy after the list returns to the pool.
                    possibleFood.Sort((x, y) => y.FoodPriority.CompareTo(x.FoodPriority));
                    target = possibleFood[0];
                }

                PoolManager.Return(ref possibleFood);

                if (target == null)
                {
                    // With nothing edible nearby, the deer wanders up to 30 units and then scans
                    // again.
                    yield return this.StartCoroutine(Wander(30, true));
                    continue;
                }

                var result = new NavigationResult();

                yield return this.StartCoroutine(ComputePath(target.Value.WorldPosition, result));

                // An invalid path, or stopping more than 2 units from the food, drops this target
                // and the loop scans again.
                if (result.ComputedPath.IsValid)
                {
                    yield return this.StartCoroutine(TraversePath(result.ComputedPath, 0.5f));

                    position = Entity.GetPosition();
                    double distanceFromTarget = (position - target.Value.WorldPosition).LengthSquared();

                    // The value 2 * 2 is the squared form of a 2-unit reach.
                    if (distanceFromTarget <= 2 * 2)
                    {
                        // IsEating keeps DeerBrain from starting a flee during the eat sequence:
                        // 0.5 s wait, animation, 2.5 s, gather, then 1.5 s.
                        IsEating = true;
                        yield return new WaitForGameTime(TimeSpan.FromSeconds(0.5));

                        m_animationController?.TriggerAction(MyStringId.GetOrCompute("deer_action_eat"));

                        yield return new WaitForGameTime(TimeSpan.FromSeconds(2.5));

                        m_eventBus?.Invoke(Definition.EatEvent, true);
                        target.Value.Gather();

                        // Hunger rises by the target's table value, e.g. 30 plus food value 15
                        // gives 45, and the loop exits once it reaches SatedThreshold.
                        Hunger.SetCurrent(Hunger + target.Value.FoodValue);
                        IsEating = false;

                        yield return new WaitForGameTime(TimeSpan.FromSeconds(1.5));

                        target = null;
                        result = null;
                    }
                }
            }

            // Return to the next action
            m_activeRoutine = this.StartCoroutine(SelectAction());
            yield break;
        }

        /// <summary>
        /// A missing id or one absent from the food table yields 0, which callers treat as
        /// inedible.
        /// </summary>
        private float GetFoodValue(MyDefinitionId? id)
        {
            if (!id.HasValue)
                return 0;

            if (Definition.FoodTable.TryGetValue(id.Value, out float foodValue))
                return foodValue;

            return 0;
        }
    }
}
