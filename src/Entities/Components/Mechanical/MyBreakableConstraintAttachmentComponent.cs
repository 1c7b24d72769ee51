using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Mechanical;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Physics;
using VRage.Game.Components;

namespace Medieval.Entities.Components.Mechanical
{
    /// <inheritdoc cref="MyConstraintAttachmentComponent" />
    /// <inheritdoc cref="IMyComponentEventProvider" />
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    [MyComponent(typeof(MyObjectBuilder_BreakableConstraintAttachmentComponent))]
    public abstract class MyBreakableConstraintAttachmentComponent : MyConstraintAttachmentComponent, IMyComponentEventProvider
    {
        /// <summary>
        /// Event identifier.<br />
        /// Occurs when the constraint is active and the change of the difference between the constraint anchor points appear.
        /// </summary>
        public const string BecomeTensionedEvent = "BreakableConstraint_BecomeTensioned";

        /// <summary>
        /// Event identifier.<br />
        /// Occurs when the constraint is active and was lost of the difference between the constraint anchor points.
        /// </summary>
        public const string BecomeLooseEvent = "BreakableConstraint_BecomeLoose";

        /// <summary>
        /// Event identifier.<br />
        /// Occurs when the constraint is active and was break.
        /// </summary>
        public const string BreakEvent = "BreakableConstraint_Break";

        /// <summary>
        /// Only these three names count as events for HasEvent; a listener asking for any other
        /// name is told it cannot listen.
        /// </summary>
        private static readonly HashSet<string> Events = new HashSet<string>
        {
            BecomeTensionedEvent,
            BecomeLooseEvent,
            BreakEvent
        };

        [Automatic]
        private readonly MyComponentEventBus m_eventBus;

        protected override void OnConstraintActivate(MyConstraint constraint)
        {
            base.OnConstraintActivate(constraint);

            if (constraint is IMyBreakableConstraint breakable)
            {
                // The handler is added on activate and removed on deactivate with the same method,
                // so each active period holds exactly one subscription.
                breakable.TensionStateChange += BreakableOnTensionStateChange;
            }
        }

        protected override void OnConstraintDeactivate(MyConstraint constraint)
        {
            base.OnConstraintDeactivate(constraint);

            if (constraint is IMyBreakableConstraint breakable)
            {
                breakable.TensionStateChange -= BreakableOnTensionStateChange;
            }

            // Deactivating always reports the link as loose, even when no tension change came from
            // the constraint, so listeners never stay in a tensioned state after the link goes
            // away.
            m_eventBus?.Invoke(BecomeLooseEvent);
        }

        private void BreakableOnTensionStateChange(MyConstraint arg1, TensionState state)
        {
            switch (state)
            {
                case TensionState.Loose:
                    m_eventBus?.Invoke(BecomeLooseEvent);
                    break;

                case TensionState.Tensioned:
                    m_eventBus?.Invoke(BecomeTensionedEvent);
                    break;

                case TensionState.Broken:
                    m_eventBus?.Invoke(BreakEvent);

                    // Every peer raises the break event, but only the server removes the block;
                    // clients learn of the removal from the server.
                    if (!Sync.IsServer)
                    {
                        break;
                    }

                    MyBlockComponent block = Entity.Get<MyBlockComponent>();
                    // The block is removed through its grid data; an entity without a block
                    // component simply raises the event and stays.
                    block?.GridData.RemoveBlock(block.Block, true);
                    break;

                default:
                    // A tension state outside the three known values is treated as a programming
                    // error rather than ignored.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Determines whether this instance has event with the specified name.
        /// </summary>
        /// <param name="eventName">Name of the event to test.</param>
        /// <returns><see langword="true" /> if event can be listened, <see langword="false" /> if no.</returns>
        public bool HasEvent(string eventName)
        {
            return Events.Contains(eventName);
        }
    }
}
