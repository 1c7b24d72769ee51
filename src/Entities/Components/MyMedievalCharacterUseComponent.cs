/*
 * Splits a character's Use input into a tap and a hold, based on whether the press is released
 * within the tap window. Use records a tap deadline and the detected entity. UseContinues is
 * called repeatedly while the button is held. Once the deadline passes, it latches the detector's
 * use object, rechecks range and line of sight on each call, and runs the continuous action or a
 * pickup. UseFinished runs the tap action or a finish notification, then resets the shared fields.
 * For each press, Use must come before UseContinues and UseFinished. Interactions go to the use
 * object and are announced through the static OnEntityInteracted event; clients also raise
 * HandleEntityInteraction on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions;
using Medieval.Entities.UseObject;
using ObjectBuilders.Components;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.EntityComponents.Character.Components;
using Sandbox.Game.Gui;
using Sandbox.Game.Localization;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input.Devices.Mouse;
using VRage.Library;
using VRage.Library.Collections;
using VRage.Network;
using VRageMath;

namespace Medieval.Entities.Components
{
    [ReplicatedComponent]
    [MyComponent(typeof(MyObjectBuilder_MedievalCharacterUseComponent))]
    [MyDependency (typeof (MyEntityStatComponent))]
    [MyDependency(typeof(MyCharacterDetectorComponent))]
    [MyDependency(typeof (MyCharacterPickupComponent))]
    public class MyMedievalCharacterUseComponent : MyCharacterUseComponent, IMyEventOwner, IMyEventProxy
    {
        public delegate void EntityInteractedDelegate(MyEntity user, MyEntity target, UseActionEnum action);

        /// <summary>
        /// Raised with the acting character, the target entity and the action. Interact raises it
        /// locally, and HandleEntityInteraction raises it after the server checks the target.
        /// </summary>
        public static event EntityInteractedDelegate OnEntityInteracted;

        private MyCharacterDetectorComponent m_detector;
        private MyCharacterPickupComponent m_pickupComp;
        private MyEntityStatComponent m_statComponent;

        /// <summary>
        /// Default tap window; Init replaces it only when the definition is the medieval use
        /// definition.
        /// </summary>
        int m_tapDuration = 125; // ms
        /// <summary>
        /// Tick count at which a press stops counting as a tap; UseFinished sets it back to 0.
        /// </summary>
        int m_tapTimeoutAt;

        /// <summary>
        /// Entity detected at press time; pickups run only while it is non-null, and HoldAction
        /// updates it when the aim moves to another entity.
        /// </summary>
        protected MyEntity m_lastInteractedEntity;

        /// <summary>
        /// The entity and use object latched on the first hold tick past the deadline; they stay
        /// fixed until UseFinished or the next Use, even if the detector's target changes.
        /// </summary>
        MyEntity m_continuousEntity;
        IMyUseObject m_continuousUseObject;

        public MyEntity InteractedEntity
        {
            get { return m_lastInteractedEntity; }
            protected set { m_lastInteractedEntity = value; }
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            if (!(definition is MyMedievalCharacterUseComponentDefinition medDef))
                return;

            m_tapDuration = medDef.TapDurationInMs;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Fetched at scene add and possibly null, so every input path checks them before use.
            m_detector = Container.Get<MyCharacterDetectorComponent>();  
            m_pickupComp = Container.Get<MyCharacterPickupComponent>();

            m_statComponent = Container.Get<MyEntityStatComponent>();
        }

        // Invoked by the input component, indicates that the player has hit the tapping action
        public override void Use()
        {
            // If the entity is dead, don't do anything
            if ((m_statComponent != null && m_statComponent.IsDead()) || m_detector == null)
                return;

            // For example, a press at tick 10000 with a 125 ms window gives a deadline of 10125.
            m_tapTimeoutAt = MyEnvironment.TickCount + m_tapDuration;

            m_lastInteractedEntity = m_detector.DetectedEntity;
            m_continuousEntity = null;
            m_continuousUseObject = null;
        }

        // Invoked by input component, while the player holds the "Use" action down (either the tapping or hold)
        public override void UseContinues()
        {
            // If the entity is dead, don't do anything
            if ((m_statComponent != null && m_statComponent.IsDead()) || m_detector == null)
                return;

            // With a deadline of 10125, a call at tick 10100 gives -25 and returns because the
            // press is still a tap; at 10130 it gives 5 and the hold logic runs.
            if (MyEnvironment.TickCount - m_tapTimeoutAt <= 0)
                return;

            // The tap timeout is passed, now checking to see the "use type", then do it

            if (m_continuousUseObject == null)
            {
                // With no use object, nothing is latched and control falls through to the pickup
                // branch.
                if (m_detector.UseObject != null)
                {
                    m_continuousEntity = m_detector.DetectedEntity;
                    m_continuousUseObject = m_detector.UseObject;
                }
            }

            // If the continuously used object is a proxy, use the entity that owns it
            if (m_continuousUseObject is MyUseObjectProxy useProxy)
            {
                    // Proxies are redirected to the parent of their owner, so range and ray checks
                    // measure against that entity.
                    m_continuousEntity = useProxy.Owner.Parent;
            }

            if ((m_continuousEntity != null) && !m_continuousEntity.MarkedForClose && (m_continuousUseObject != null) && (m_detector != null))
            {
                var targetHelperPosition = m_continuousEntity.PositionComp.GetPosition();
                var toHelper = m_detector.AimTransform.Position - targetHelperPosition;
                var distToHelper2 = toHelper.LengthSquared();
                var maxDistance = m_detector.GetDetectionDistance();

                 // Double check there is nothing solid between the helper and player
                var hasIntersectionWithEntity = false;
                // Casts a ray from the aim point to the target's position. Hits on this character,
                // the target, the target's grid or the target's parent are ignored; any other hit
                // counts as a blocker.
                var physicsHits = new List<MyPhysicsSandbox.HitInfo>();
                MyPhysicsSandbox.CastRay(m_detector.AimTransform.Position, targetHelperPosition, physicsHits);
                foreach (var hit in physicsHits)
                {
                    var hitEntity = hit.HkHitInfo.GetHitEntity();
                    if (hitEntity == Entity)
                        continue;
                    if (hitEntity == m_continuousEntity)
                        continue;

                    // Special case, if the hit entity is part of the same grid component as our target, also ignore
                    var hitGridData = hitEntity.Get<MyGridDataComponent>();
                    var wantedGridData = m_continuousEntity.Get<MyBlockComponent>();
                    if (wantedGridData != null && wantedGridData.GridData == hitGridData)
                        continue;

                    if (m_continuousEntity.Parent == hitEntity)
                        continue;

                    hasIntersectionWithEntity = true;                   
                    break;
                }

                // Out of range or blocked, unless the use object allows forcing the use
                if ((distToHelper2 > maxDistance * maxDistance) || hasIntersectionWithEntity)
                {
                    if (!m_continuousUseObject.SupportedActions.HasFlag(UseActionEnum.ForceUse))
                    {
                        // The structure hit was out of range, so reset away
                            UseFinished();
                        return;
                    }
                }

                // A true result means a continuous action ran. For anything except Manipulate,
                // Use() resets the deadline and clears the latch. Later calls then return early
                // for another tap window before re-latching, so the action repeats roughly once
                // per window. Manipulate stays latched and runs on every call.
                if (HoldAction())
                {
                    {
                        if (m_continuousUseObject.GetContinuousAction() != UseActionEnum.Manipulate)
                            Use();
                    }

                    return;
                }
            }

            // Do the pickup
            if (m_pickupComp != null && m_lastInteractedEntity != null)
                m_pickupComp.PickUpContinues();
            else
                InterruptPickup();
        }

        // Invoked by the input component when the player releases the "Use" action from timeout or tap
        public override void UseFinished()
        {
            bool pickedUp = false;
            // A missing stat component counts as alive.
            bool isAlive = m_statComponent == null || !m_statComponent.IsDead();

            // Prefers the object the detector currently sees and falls back to the latched one.
            var useObject = m_detector != null && m_detector.UseObject != null ? m_detector.UseObject : m_continuousUseObject;

            if (isAlive)
            {
                if (useObject != null)
                {
                    // Do the tap if the tap timeout is not passed yet
                    if (MyEnvironment.TickCount - m_tapTimeoutAt <= 0)
                        TapAction();
                    else if (useObject.IsActionSupported(UseActionEnum.UseFinished))
                        useObject.Use(UseActionEnum.UseFinished, Entity);                    
                }
                else if (MyEnvironment.TickCount - m_tapTimeoutAt <= 0 && m_pickupComp != null && m_lastInteractedEntity != null)
                {
                    m_pickupComp.PickUp();
                    pickedUp = true;
                }
            }

            // Clears all press state so the next Use starts fresh; this runs even when the
            // character is dead.
            m_continuousEntity = null;
            m_continuousUseObject = null;

            if (m_pickupComp != null)
                m_pickupComp.PickUpFinished(pickedUp);

            m_lastInteractedEntity = null;
            m_tapTimeoutAt = 0;

        }

        // -------------------------------------------- PERFORM ACTIONS --------------------------------------------

        bool TapAction()
        {
            // Returns whether a primary action or a pickup was started. It tries the detected
            // object's primary action first and falls back to a pickup.
            m_continuousEntity = null;
            m_continuousUseObject = null;

            if (m_detector == null)
                return false;

            if (m_detector.UseObject != null)
            {
                // Primary action
                var usageType = m_detector.UseObject.GetPrimaryAction();
                if (usageType != UseActionEnum.None)
                {
                    Interact(m_detector.DetectedEntity, m_detector.UseObject, usageType, true);
                    return true;
                }
            }

            if (m_pickupComp != null && m_lastInteractedEntity != null)
            {
                m_pickupComp.PickUp();
                return true;
            }

            return false;
        }

        bool HoldAction()
        {
            // Captured before the latched action runs; it is compared against the recorded press
            // target further down.
            var detectedEntity = m_continuousEntity ?? m_detector.DetectedEntity;
      
           
            // Runs the latched object's continuous action if it has one.
            if (m_continuousUseObject != null)
            {
                
                var useType = m_continuousUseObject.GetContinuousAction();
                if (useType != UseActionEnum.None)
                {
                    Interact(m_continuousEntity, m_continuousUseObject, useType, true);
                    return true;
                }
            }

            if (m_detector == null)
                return false;

            // When the aim has moved to a different entity, the pending pickup is cancelled and
            // the new entity becomes the press target.
            if (detectedEntity != m_lastInteractedEntity)
            {
                if (m_lastInteractedEntity != null)
                    InterruptPickup();

                m_lastInteractedEntity = detectedEntity;
            }

            return false;
        }

        /// <summary>
        /// Cancels any pickup first when interrupt is set, then applies the action to the object.
        /// </summary>
        void Interact(MyEntity entity, IMyUseObject useObject, UseActionEnum action, bool interrupt = false)
        {
            if (interrupt)
                InterruptPickup();

            if (entity == null || useObject == null)
                return;

            useObject.Use(action, Entity);

            // Raises the event only when the target differs from the last one raised, so repeated
            // continuous uses of the same entity produce one event.
            if (m_lastSynchronizedEntity != entity)
            {
                m_lastSynchronizedEntity = entity;

                // Sending event on server does nothing; server uses another way to set proper data in event.
                // If we dont set m_lastSynchronizedEntity to not send event on server, we would have repeating events for two characters: one after use on server, anoher one received by component
                OnEntityInteracted?.Invoke(Entity, entity, action);
                
                // Clients tell the server by entity id; the server raises its own event through
                // HandleEntityInteraction.
                if (!Sync.IsServer)
                    MyMultiplayer.RaiseEvent(this, x => x.HandleEntityInteraction, entity.EntityId, action);
            }
        }

        MyEntity m_lastSynchronizedEntity;

        /// <summary>
        /// Server handler: resolves the id and raises the event only if the server-side detector
        /// sees that entity or one of its children.
        /// </summary>
        [Event, Reliable, Server]
        public void HandleEntityInteraction(long interacteeId, UseActionEnum action)
        {
            if (!MyEntities.TryGetEntityById(interacteeId, out MyEntity interactee))
                return;

            var detector = Entity.Components.Get<MyCharacterDetectorComponent>();
            if (detector == null || (detector.DetectedEntity != interactee && detector.DetectedEntity?.Parent != interactee))
                return;

            OnEntityInteracted?.Invoke(Entity, interactee, action);
        }

        /// <summary>
        /// Ends the current pickup without a successful pickup.
        /// </summary>
        void InterruptPickup()
        {
            if (m_pickupComp != null)
                m_pickupComp.PickUpFinished(false);
        }
    }
}
