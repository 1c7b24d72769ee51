/*
 * Builds a debug screen of combat tuning controls: checkboxes and sliders that write straight into
 * static debug-draw and target tracking settings, plus a camera shake tester. The constructor
 * builds the controls through RecreateControls, and each slider takes its starting value from the
 * static field at that moment.
 */
using Medieval.Entities.Components.Combat;
using Sandbox;
using Sandbox.Game;
using Sandbox.Game.Gui;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components.Entity.Camera;
using VRage.Utils;
using VRageMath;


namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Character combat properties")]
    public class MyGuiScreenDebugDamage : MyGuiScreenDebugBase
    {
        /// <summary>
        /// Shake parameters held only by this screen. Both start at zero and change only through
        /// the two sliders below, so pressing the test button before moving them passes zeros to
        /// the shake.
        /// </summary>
        private float ShakeSeverity;
        private float ShakeDuration;

        public MyGuiScreenDebugDamage() : base(null, false)
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugDamage";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            // The layout cursor goes half the screen size back from the origin, then 0.02 right
            // and 0.13 down, which leaves room for the caption above the first control.
            m_currentPosition = -m_size.Value / 2f + new Vector2(0.02f, 0.13f);

            // Docks the screen 0.16 inside the right edge of the mouse coordinate range, at
            // vertical position 0.5.
            m_position = new Vector2(MyGuiManager.GetMaxMouseCoord().X - 0.16f, 0.5f);

            AddCaption("Combat Settings", new Vector4?(Color.Yellow.ToVector4()), null, 1f);
            AddShareFocusHint();

            // Show damage
            AddCheckBox("Debugdraw show damage", null, MemberHelper.GetMember(() => MyDebugDrawSettings.DEBUG_DRAW_SHOW_DAMAGE));

            // Threat table
            AddCheckBox("Threat Table", null, MemberHelper.GetMember(() => MyTargetTrackingComponent.UseThreatTablePrioritization));


            // Locking
            AddLabel("Unlocking Distance", Color.Yellow, 0.7f);
            // Each slider writes back on every change, so edits take effect for all users of the
            // static field at once and persist after the screen closes. The 0 to 10 bounds limit
            // only the slider, not the field.
            AddSlider("", MyTargetTrackingComponent.UnlockingDistance, 0.0f, 10.0f, (s) =>
            {
                MyTargetTrackingComponent.UnlockingDistance = s.Value;
            });

            AddLabel("Unlocking Angle", Color.Yellow, 0.7f);
            AddSlider("", MyTargetTrackingComponent.UnlockingAngle, 0.0f, 180.0f, (s) =>
            {
                MyTargetTrackingComponent.UnlockingAngle = s.Value;
            });

            AddLabel("Unlocking Height", Color.Yellow, 0.7f);
            AddSlider("", MyTargetTrackingComponent.UnlockingHeight, 0.0f, 5.0f, (s) =>
            {
                MyTargetTrackingComponent.UnlockingHeight = s.Value;
            });

            AddLabel("Matrix Interpolation Rate", Color.Yellow, 0.7f);
            AddSlider("", MyTargetTrackingComponent.InterpolateRate, 0.0f, 1.0f, (s) =>
            {
                MyTargetTrackingComponent.InterpolateRate = s.Value;
            });

            AddLabel("Priority: Combat Stance", Color.Yellow, 0.7f);
            AddSlider("", MyTargetTrackingComponent.NonCombatantPriorityMultiplier, 0.0f, 2.0f, (s) =>
            {
                MyTargetTrackingComponent.NonCombatantPriorityMultiplier = s.Value;
            });

            AddLabel("Priority: Hostile AI", Color.Yellow, 0.7f);
            // This multiplier gets a much wider slider range (0 to 1500) than the other priority
            // multiplier (0 to 2).
            AddSlider("", MyTargetTrackingComponent.HostileAIPriorityMultiplier, 0.0f, 1500.0f, (s) =>
            {
                MyTargetTrackingComponent.HostileAIPriorityMultiplier = s.Value;
            });

            AddCaption("Camera Shakes", new Vector4?(Color.Yellow.ToVector4()), null, 1f);
            AddLabel("Shake Severity", Color.Yellow, 0.7f);
            AddSlider("", ShakeSeverity, 0.0f, 2.0f, (s) => { ShakeSeverity = s.Value; });

            AddLabel("Shake Duration", Color.Yellow, 0.7f);
            AddSlider("", ShakeDuration, 0.0f, 2.0f, (s) => { ShakeDuration = s.Value; });
            AddButton("Test shake", TestShake);
        }

        private void TestShake(MyGuiControlButton obj)
        {
            // Duration goes first and severity second; swapping the arguments would swap what the
            // two sliders control.
            MyCameraComponent.ActiveCamera.Shake.Start(ShakeDuration, ShakeSeverity);
        }
    }
}
