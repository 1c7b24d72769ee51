/*
 * On the server, entities with a stat component get the definition's enter effects when they come
 * into the phantom volume and its exit effects when they leave, but only while the owner counts as
 * powered. Power is judged from the owner's power providers and its entity state. Each power or
 * state change calls HandlePowerUp, which sends every contained entity through enter or exit when
 * that result flips. The delayed operations that enter and exit start are kept in two lists, so
 * each side can cancel what the other started for the same stat component.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Crafting;
using Medieval.ObjectBuilders.Components;
using Sandbox.Definitions.Components;
using Sandbox.Definitions.Components.Entity;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Entity.EntityComponents;
using VRage.Game.Entity;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components
{
    /// <summary>
    /// Component used in addition with MyPhantomComponent to allow applying effects on entities.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_PhantomEffectComponent))]
    public class MyPhantomEffectComponent : MyPhantomComponent
    {
        /// <summary>
        /// Delayed operations started by enter effects, matched later by their StatComponent so
        /// that exit can cancel them for that one entity.
        /// </summary>
        private readonly CachingList<MyEntityStatComponent.DelayedEffect> m_registeredOnEnterEffects = new CachingList<MyEntityStatComponent.DelayedEffect>();
        /// <summary>
        /// Delayed operations started by exit effects, cancelled for an entity when it enters
        /// again.
        /// </summary>
        private readonly CachingList<MyEntityStatComponent.DelayedEffect> m_registeredOnExitEffects = new CachingList<MyEntityStatComponent.DelayedEffect>();
        /// <summary>
        /// Power result recorded at the last flip; HandlePhantomExited gates on this field instead
        /// of calling IsPowered.
        /// </summary>
        private bool m_lastPowered;

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Read after the base has built the trigger body, so the first power or state change
            // is compared against the result at scene entry.
            m_lastPowered = IsPowered();

            var definition = (Definition as MyPhantomEffectComponentDefinition);
            // Providers are only listened to when the definition asks for power; with None, a
            // provider change cannot alter what IsPowered returns.
            if(definition.NeedsPower != MyPhantomEffectComponentDefinition.MyPowerProviderRequired.None)
            {
                //react to power changes
                var powerProviders = Entity.Components.GetComponents<IMyPowerProvider>();
                foreach(var provider in powerProviders)
                {
                    provider.PowerStateChanged += OnPowerStateChanged;
                }
            }
            
            // State changes are listened to only when the definition restricts the active states,
            // which is the only case where IsPowered reads the state.
            if(definition.ActiveStates.Count > 0)
            {
                //react to state changes
                var state = base.Entity.Components.Get<MyEntityStateComponent>();
                state.StateChanged += OnStateChanged;
            }
        }
        public override void OnRemovedFromScene()
        {
            // Unsubscribes in the same two cases that OnAddedToScene subscribed, before the base
            // deactivates the trigger body.
            var definition = (Definition as MyPhantomEffectComponentDefinition);
            if(definition.NeedsPower != MyPhantomEffectComponentDefinition.MyPowerProviderRequired.None)
            {
                //stop reacting to power changes
                var powerProviders = Entity.Components.GetComponents<IMyPowerProvider>();
                foreach(var provider in powerProviders)
                {
                    provider.PowerStateChanged -= OnPowerStateChanged;
                }
            }

            if(definition.ActiveStates.Count > 0)
            {
                //stop reacting to state changes
                var state = base.Entity.Components.Get<MyEntityStateComponent>();
                state.StateChanged -= OnStateChanged;
            }
            base.OnRemovedFromScene();
        }

        /// <summary>
        /// Returns false as soon as the power rule fails or the current state is not one of
        /// ActiveStates, and true otherwise.
        /// </summary>
        private bool IsPowered()
        {
            var definition = (Definition as MyPhantomEffectComponentDefinition);
            if(definition.NeedsPower != MyPhantomEffectComponentDefinition.MyPowerProviderRequired.None)
            {
                var powerProviders = base.Entity.Components.GetComponents<IMyPowerProvider>();
                // Any means at least one provider must be powered, so an entity with no providers
                // at all counts as unpowered here.
                if(definition.NeedsPower == MyPhantomEffectComponentDefinition.MyPowerProviderRequired.Any)
                {
                    bool foundValid = false;
                    foreach(var provider in powerProviders)
                    {
                        if(provider.IsPowered)
                        {
                            foundValid = true;
                            break;
                        }
                    }

                    if(foundValid == false)
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other non-None value needs every provider powered; with no providers
                    // this loop never returns false, so the power check passes.
                    foreach(var provider in powerProviders)
                    {
                        if(provider.IsPowered == false)
                        {
                            return false;
                        }
                    }
                }
            }
            
            if(definition.ActiveStates.Count > 0)
            {
                //first check if this entity has the state component
                var state = base.Entity.Components.Get<MyEntityStateComponent>();
                // An entity without a state component passes this check. For example, with
                // ActiveStates holding only a lit state and the current state unlit, this returns
                // false.
                if(state != null && definition.ActiveStates.Contains(state.CurrentState) == false)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// When a power or state change flips whether the zone is powered, every contained entity
        /// is sent through enter or exit. Calling enter twice cancels the entity's pending exit effects before adding the
        /// enter effects again.
        /// </summary>
        private void HandlePowerUp()
        {
            // Nothing happens unless the result differs from the recorded one, so a notification
            // that changes nothing sends no entity through enter or exit.
            bool powered = IsPowered();
            if(powered == m_lastPowered)
                return;
            // Set before the loop on power up, but on power down left true until after the loop,
            // because HandlePhantomExited returns early when m_lastPowered is false and would skip
            // the exit effects.
            if(powered)
                m_lastPowered = true;
            foreach(var entity in base.ContainedEntities)
            {
                if(powered)
                {
                    HandlePhantomEntered(entity);
                }
                else
                {
                    HandlePhantomExited(entity);
                }
            }
            m_lastPowered = powered;
        }
        protected override void HandlePhantomEntered(MyEntity enteredEntity)
        {
            if(Sync.IsServer == false) //effects should only be dealt on the server
                return;

            var definition = (Definition as MyPhantomEffectComponentDefinition);
            // Uses the live result rather than m_lastPowered; during a power-up pass IsPowered
            // already returns true.
            if(IsPowered() == false)
                return;

            var stats = enteredEntity.Components.Get<MyEntityStatComponent>();
            // Entities without stats, or already dead, get no effects and nothing is recorded for
            // them.
            if(stats == null || stats.IsDead())
                return;

            m_registeredOnExitEffects.ApplyChanges();
            foreach(var registered in m_registeredOnExitEffects)
            {
                if(registered.StatComponent == stats)
                {
                    stats.CancelOperation(registered);
                    m_registeredOnExitEffects.Remove(registered);
                }
            }

            foreach(var operation in definition.EnterEffects)
            {
                // The owner's EntityId goes with each operation, and only non-null delayed results
                // are stored so they can be cancelled on exit.
                var delayed = stats.AddOperation(operation, base.Entity.EntityId);
                if(delayed != null)
                {
                    m_registeredOnEnterEffects.Add(delayed);
                }
            }
        }
        protected override void HandlePhantomExited(MyEntity exitedEntity)
        {
            if(Sync.IsServer == false) //effects should only be dealt on the server
                return;

            // When the zone was last recorded as unpowered, an entity leaving it gets no exit
            // effects and its entries are left in place.
            if(m_lastPowered == false)
                return;

            var stats = exitedEntity.Components.Get<MyEntityStatComponent>();
            if(stats == null || stats.IsDead())
                return;

            var definition = (Definition as MyPhantomEffectComponentDefinition);
            // This is the mirror of enter: cancel what entering started, then start the exit
            // effects. Exit effects are gated on the last recorded power state rather than IsPowered,
            // so a power loss still runs them.
            m_registeredOnEnterEffects.ApplyChanges();
            foreach(var registered in m_registeredOnEnterEffects)
            {
                if(registered.StatComponent == stats)
                {
                    stats.CancelOperation(registered);
                    m_registeredOnEnterEffects.Remove(registered);
                }
            }
            foreach(var operation in definition.ExitEffects)
            {
                var delayed = stats.AddOperation(operation, base.Entity.EntityId);
                if(delayed != null)
                {
                    m_registeredOnExitEffects.Add(delayed);
                }
            }
        }

        /// <summary>
        /// Both power and state notifications ignore their arguments and re-evaluate everything
        /// through HandlePowerUp.
        /// </summary>
        private void OnStateChanged(MyStringHash oldState, MyStringHash newState)
        {
            HandlePowerUp();
        }
        private void OnPowerStateChanged(IMyPowerProvider arg1, bool arg2)
        {
            HandlePowerUp();
        }
    }
}
