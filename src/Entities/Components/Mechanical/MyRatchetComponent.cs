/*
 * Lets a user toggle the lock of a ratchet constraint and reports lock, unlock and pawl-click
 * events on the entity's event bus. On entering the scene it finds the pawl sub-part by the name
 * in the definition. It tracks the active MyRatchetConstraint through the constraint activate and
 * deactivate callbacks and forwards its Click event as PawlLatch. Use sends the event matching the
 * new state, then flips the constraint's Locked flag. GetActionInfo builds the interaction hint
 * from the lock state, the use key and the block's display name. HasEvent advertises exactly the
 * three event names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Components.Mechanics;
using Medieval.Entities.UseObject;
using Medieval.ObjectBuilders.Components.Mechanical;
using Sandbox.Graphics;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;
using VRage.Physics;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Mechanical
{
    [MyDefinitionRequired(typeof(MyRatchetComponentDefinition))]
    [MyDependency(typeof(MyModelAttachmentComponent), Critical = true)]
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    [MyComponent(typeof(MyObjectBuilder_RatchetComponent))]
    public class MyRatchetComponent : MyMechanicalSubBlockComponent, IMyGenericUseObjectInterface, IMyComponentEventProvider
    {
        internal const string LockEvent = "Lock";
        public const string UnlockEvent = "Unlock";
        public const string ClickEvent = "PawlLatch";

        /// <summary>
        /// The set HasEvent checks against.
        /// </summary>
        private static readonly HashSet<string> Events = new HashSet<string> { LockEvent, UnlockEvent, ClickEvent };

        private MyRatchetComponentDefinition m_definition;

        /// <summary>
        /// Pawl sub-part found by name; when none is attached it stays null and an error is logged.
        /// </summary>
        private MyEntity m_pawl;
        /// <summary>
        /// The active ratchet constraint; while null, Use does nothing and the hint offers Lock.
        /// </summary>
        private MyRatchetConstraint m_constraint;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyRatchetComponentDefinition) definition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            var attachmentComponent = Container.Get<MyModelAttachmentComponent>();

            // Takes the first entity attached under the pawl name.
            m_pawl = attachmentComponent.GetAttachedEntities(m_definition.PawlName).FirstOrDefault();
            if (m_pawl == null)
            {
                this.GetLogger().Error($"Cannot find pawl sub-part with name {m_definition.PawlName} in attachment component {attachmentComponent}.");
            }
        }

        protected override void OnConstraintActivate(MyConstraint constraint)
        {
            base.OnConstraintActivate(constraint);

            if (constraint is MyRatchetConstraint ratchetConstraint)
            {
                // The ratchet constraint is remembered and its Click is forwarded to the event bus
                // as PawlLatch.
                m_constraint = ratchetConstraint;

                m_constraint.Click += ConstraintOnClick;
            }
        }

        protected override void OnConstraintDeactivate(MyConstraint constraint)
        {
            base.OnConstraintDeactivate(constraint);
            // Unsubscribes only when the tracked constraint itself deactivates; other constraints
            // pass through untouched.
            if (constraint == m_constraint)
            {
                m_constraint.Click -= ConstraintOnClick;
                m_constraint = null;
            }
        }

        private void ConstraintOnClick(MyRatchetConstraint obj)
        {
            m_eventBus.Invoke(ClickEvent);
        }
        
        [Automatic]
        private readonly MyComponentEventBus m_eventBus;

        [Automatic]
        private readonly MyBlockComponent m_blockComponent;

        /// <summary>
        /// Manipulate is the only supported action.
        /// </summary>
        public UseActionEnum SupportedActions => PrimaryAction;

        public UseActionEnum PrimaryAction => UseActionEnum.Manipulate;
        public UseActionEnum SecondaryAction => UseActionEnum.None;
        public bool ContinuousUsage => false;

        public void Use(string dummyName, UseActionEnum actionEnum, MyEntity user)
        {
            if (m_constraint != null)
            {
                // send event based on previous state
                if (m_constraint.Locked)
                {
                    m_eventBus.Invoke(UnlockEvent);
                }
                else
                {
                    m_eventBus.Invoke(LockEvent);
                }
                // The flag is toggled after the event is sent, so Lock and Unlock handlers still
                // see the old Locked value.
                m_constraint.Locked = !m_constraint.Locked;
            }
        }

        private string GetDisplayName()
        {
            var displayName = Entity?.DisplayName;

            // Falls back to the block definition's display name when the entity has none.
            if (string.IsNullOrEmpty(displayName) && m_blockComponent != null)
            {
                displayName = m_blockComponent.Block?.Definition?.DisplayNameText;
            }

            return displayName;
        }

        public MyActionDescription GetActionInfo(string dummyName, UseActionEnum actionEnum)
        {
            // Without an active ratchet constraint the hint shows the lock action.
            var textLockUnlock = MyTexts.GetString(m_constraint?.Locked == true ? MyMedievalTexts.Action_Unlock : MyMedievalTexts.Action_Lock);
            var displayName = GetDisplayName();

            // The key currently bound to the CharacterUse control, localized for display.
            var controlName = MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"));
            // The format parameters go in this order: key, lock or unlock word, display name.
            var formatParams = new object[3] { controlName, textLockUnlock, displayName };

            return new MyActionDescription()
            {
                Text = MyMedievalTexts.UseObject_DynamicPress,
                FormatParams = formatParams,
                IsTextControlHint = false,
                IsPrimary = false,
                Icon = string.Empty
            };
        }

        public bool HasEvent(string eventName)
        {
            return Events.Contains(eventName);
        }
    }
}
