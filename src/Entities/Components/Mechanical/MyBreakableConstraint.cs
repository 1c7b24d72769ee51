/*
 * Tracks how long a Havok constraint has carried an impulse at or above a threshold from its
 * definition, and breaks it once that has lasted longer than the definition's break time. On each
 * update, Update compares the last absolute impulse squared with the squared threshold. Below it,
 * the stable timestamp is refreshed and Tensioned falls back to Loose. At or above it, Loose turns
 * Tensioned, and on the server BreakConstraint runs once the elapsed time exceeds BreakTime.
 * BreakConstraint marks the state Broken and leaves Disconnect to a scheduled callback.
 * RemainingTime and BreakRatio count from the same stable timestamp and feed the debug overlay.
 */
using System;
using Havok;
using Medieval.Definitions.Physics;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Physics;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Mechanical
{
    public abstract class MyBreakableConstraint<TConstraintData> : MyHavokConstraint<TConstraintData>, IMyBreakableConstraint where TConstraintData : HkConstraintData
    {
        public new MyBreakableConstraintDefinition Definition => (MyBreakableConstraintDefinition) base.Definition;

        /// <summary>
        /// The square root of the squared impulse, so it is in the same units as the threshold
        /// printed by the debug text.
        /// </summary>
        public float Tension => (float)Math.Sqrt(LastAbsoluteImpulseSquared);

        private TensionState m_state;

        /// <summary>
        /// Scheduler time of the last update whose impulse was below the threshold; every
        /// time-based value in this class counts from here.
        /// </summary>
        private TimeSpan m_lastStableTime;

        /// <summary>
        /// While not Loose, this is BreakTime minus the time since the last stable update; for
        /// example, a 5 s break time with 2 s under tension leaves 3 s.
        /// </summary>
        public TimeSpan RemainingTime => State == TensionState.Loose ? TimeSpan.MaxValue : (Definition.BreakTime - (Scene.Scheduler.CurrentUpdateTime - m_lastStableTime));

        public TensionState State
        {
            get => m_state;
            protected set
            {
                // The handler runs before m_state is assigned, so State still returns the old
                // value while the new one arrives as the argument; it fires even when the value
                // does not change.
                TensionStateChange?.Invoke(this, value);  
                m_state = value;
            }
        }

        /// <summary>
        /// Fraction of the break time already spent under tension, clamped to 0..1; for example,
        /// 2.5 s of a 5 s break time gives 0.5.
        /// </summary>
        public float BreakRatio => MathHelper.Saturate((Scene.Scheduler.CurrentUpdateTime - m_lastStableTime).Ticks / (float)Definition.BreakTime.Ticks);

        public override bool NeedsUpdate => Constraint != null;

        protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
        {
            base.OnActivate(left, right);
            // Resets the timer so that time before activation never counts toward breaking.
            m_lastStableTime = Scene.Scheduler.CurrentUpdateTime;
        }

        public override void Update()
        {
            base.Update();

            if (Constraint == null)
                return;
            
            // Comparing squared values avoids a square root on every update.
            if (LastAbsoluteImpulseSquared < Definition.BreakImpulseThresholdSquared)
            {
                m_lastStableTime = Scene.Scheduler.CurrentUpdateTime;
                // Only Tensioned returns to Loose here; Broken is left as it is.
                if (m_state == TensionState.Tensioned)
                    State = TensionState.Loose;
            }
            else
            {
                if (State == TensionState.Loose)
                    State = TensionState.Tensioned;
                // Only the server breaks the constraint on this path; clients keep updating state
                // but never call BreakConstraint from here.
                if (Sync.IsServer && Scene.Scheduler.CurrentUpdateTime - m_lastStableTime > Definition.BreakTime)
                    BreakConstraint();
            }
        }

        public event Action<MyConstraint, TensionState> TensionStateChange;

        protected void BreakConstraint()
        {
            State = TensionState.Broken;
            // Disconnect runs later from the scheduler rather than inside Update, and the callback
            // skips it when Scene has become null by then.
            Scene.Scheduler.AddScheduledCallback(x =>
            {
                if (Scene != null)
                    Disconnect();
            }, 0);
        }

        protected override void DebugDrawInternal(Vector3D position)
        {
            base.DebugDrawInternal(position);

            if (Constraint == null)
                return;

            string text;
            Color color;

            if (State == TensionState.Loose)
            {
                text = "Loose\n" +
                       $"Tension: {Tension} Kg.m/s\n" +
                       $"Threshold: {Math.Sqrt(Definition.BreakImpulseThresholdSquared)} Kg.m/s\n" +
                       $"Break Time: {Definition.BreakTime.TotalSeconds} s";
                color = Color.Lime;
            }
            else
            {
                text = $"Tight, break in {RemainingTime.TotalSeconds} s\n" +
                       $"Tension: {Tension} Kg.m/s\n" +
                       $"Threshold: {Math.Sqrt(Definition.BreakImpulseThresholdSquared)} Kg.m/s\n" +
                       $"Break Time: {Definition.BreakTime.TotalSeconds} s";
                // Blends from lime toward red by BreakRatio, so a constraint halfway to breaking
                // is drawn halfway between them.
                color = Color.Lerp(Color.Lime,Color.Red,BreakRatio);
            }
            
            MyRenderProxy.DebugDrawText3D(position, text, color, 0.6f, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP);
        }
    }
}
