/*
 * Drives an animal's AI between idling and a food-seeking loop, using the entity's "Food" stat as
 * its measure. When the entity is added to the scene, the behavior checks that this stat exists
 * and otherwise logs an error and stops. SelectAction compares the stat with the definition's
 * thresholds and starts either FindFood or an idle routine. FindFood raises the stat step by step
 * and then hands control back to SelectAction. m_activeRoutine holds whichever coroutine was
 * started last.
 */
namespace Medieval.Entities.Components.AI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Sandbox.Game.Entities.Entity.Stats;
    using VRage.Components;
    using VRage.Components.Entity;
    using VRage.Game;
    using VRage.Game.Components;
    using VRage.Utils;

    [MyComponent(typeof(MyObjectBuilder_AnimalBehavior))]
    public class MyAnimalBehavior : MyBaseAIBehavior
    {
        /// <summary>
        /// Replaced each time SelectAction or FindFood starts a new coroutine.
        /// </summary>
        protected MyCoroutine m_activeRoutine;

        protected override IEnumerator InitialState => SelectAction();

        public virtual FoodTypes FoodPreference => FoodTypes.Omnivore;

        private MyAnimalBehaviorDefinition Definition => (MyAnimalBehaviorDefinition)AIDefinition;
        /// <summary>
        /// Looks the "Food" stat up again on every access and yields null when either the stat
        /// component or the stat is missing.
        /// </summary>
        protected MyEntityStat Hunger =>
            (m_statComponent?.TryGetStat(MyStringHash.GetOrCompute("Food"), out var stat) ?? false) ? stat : null;

        protected override void OnAddedToSceneInternal()
        {
            if (Hunger == null)
            {
                // base.OnAddedToSceneInternal is skipped on this path.
                this.GetLogger(Definition).Error($"Animal {Definition.Id} is missing hunger stat! Behavior disabled.");
                return;
            }

            base.OnAddedToSceneInternal();
        }

        protected virtual IEnumerator SelectAction()
        {
            if (Hunger < Definition.HungerThreshold)
                m_activeRoutine = this.StartCoroutine(FindFood());
            else
            {
                // Each idle pass lowers the stat by 5, so repeated idling eventually pushes it
                // below HungerThreshold and starts FindFood.
                Hunger.SetCurrent(Hunger - 5, true);
                m_activeRoutine = StartNextIdleRoutine();
            }

            // The work runs on the first step; this routine itself ends at once.
            yield break;
        }

        protected virtual IEnumerator FindFood()
        {
            // Hunger grows by 10% every three seconds of game time until it reaches the sated
            // threshold, e.g. 10 becomes 11, then 12.1. A value of zero or below instead rises
            // by 5 each step until it is positive.
            while (Hunger < Definition.SatedThreshold)
            {
                Hunger.SetCurrent(Hunger > 0 ? Hunger * 1.1f : Hunger + 5, true);
                yield return new VRage.Components.Entity.WaitForGameTime(TimeSpan.FromSeconds(3));
            }

            // Restarts the decision loop once the stat has reached SatedThreshold.
            m_activeRoutine = this.StartCoroutine(SelectAction());
        }

        public enum FoodTypes
        {
            Herbivore,
            Carnivore,
            Omnivore
        }
    }
}
