/*
 * Builds a developer debug screen for grid and structural-integrity drawing, registered under the
 * "Medieval" category as "Cube Grid". Each control is bound to a static flag or value elsewhere in
 * the game. Most checkboxes use MemberHelper.GetMember to bind straight to the member. A few use
 * getter and setter lambdas so that one toggle can change several flags at once. All controls are
 * created in RecreateControls, which the constructor calls right away.
 */
using Medieval.Entities.Components.Grid;
using Medieval.Entities.Components.Grid.StructuralIntegrityClassic;
using Medieval.GameSystems.StructuralIntegrity;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Cube Grid")]
    public class MyGuiScreenDebugCubeGridME : MyGuiScreenDebugBase
    {
        public override string GetFriendlyName()
        {
            return "Cube Grid - Medieval";
        }

        public MyGuiScreenDebugCubeGridME() : base()
        {
            // Controls are built immediately with constructor set to true, so the screen is
            // populated as soon as it is created.
            RecreateControls(true);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Layout starts near the top-left corner of the screen area (minus half its size),
            // plus a small margin. The extra Y increments below only add gaps between groups of
            // controls.
            m_currentPosition = -m_size.Value / 2f + new Vector2(0.02f, 0.1f);
            m_currentPosition.Y += 0.01f;
            m_scale = 0.7f;

            AddCaption("Cube Grid - Medieval", new Vector4(1, 1, 1, 1));
            AddShareFocusHint();

            // Structural integrity ME
            AddLabel("Small to Large", Color.White.ToVector4(), 1f);
            // GetMember takes a lambda naming a static member, and the checkbox reads and writes
            // that member directly. DebugDraw<T>.Enabled is a separate flag for each type, so each
            // component type is toggled independently.
            AddCheckBox("Show", null, MemberHelper.GetMember(() => DebugDraw<MyGridSmallLargeComponent>.Enabled), isEnabled: true);

            m_currentPosition.Y += 0.005f;
            AddLabel("Building Component", Color.White.ToVector4(), 1f);
            AddCheckBox("Show", null, MemberHelper.GetMember(() => DebugDraw<MyGridBuildingComponent>.Enabled), isEnabled: true);

            m_currentPosition.Y += 0.001f;
            // These two follow the Building Component "Show" box with only a tiny gap, so they lay
            // out as its sub-options.
            AddCheckBox("Mountpoints", null, MemberHelper.GetMember(() => MyGridBuildingComponent.DebugDrawMountpoints), isEnabled: true);
            AddCheckBox("Block Hp", null, MemberHelper.GetMember(() => MyGridBuildingComponent.DebugDrawBlockHp), isEnabled: true);

            // Structural integrity physics
            m_currentPosition.Y += 0.005f;
            AddLabel("Structural Integrity", Color.White.ToVector4(), 1f);

            // The checked state comes from the global settings flag only. The setter writes that
            // flag and both DebugDraw flags together, which keeps the system and the per-grid
            // component drawing in step with the setting.
            AddCheckBox("Show", () => MyDebugDrawSettings.DEBUG_DRAW_STRUCTURAL_INTEGRITY, x =>
            {
                bool enabled = x;
                DebugDraw<MyStructuralIntegritySystem>.Enabled = enabled;
                DebugDraw<MyGridSIComponent>.Enabled = enabled;
                MyDebugDrawSettings.DEBUG_DRAW_STRUCTURAL_INTEGRITY = enabled;
            }, isEnabled: true);

            m_currentPosition.Y += 0.005f;
            AddCheckBox("Show Material", null, MemberHelper.GetMember(() => MyGridSIComponent.DebugShowMaterial), isEnabled: true);
            AddCheckBox("Show Stress", null, MemberHelper.GetMember(() => MyGridSIComponent.DebugShowStress), isEnabled: true);
            AddCheckBox("Show Constraints", null, MemberHelper.GetMember(() => MyStructuralIntegritySystem.ShowRBodyConstraintData), isEnabled: true);
            AddCheckBox("Show RigidBody Transform", null, MemberHelper.GetMember(() => MyStructuralIntegritySystem.ShowRBodyTransform), isEnabled: true);
            AddCheckBox("Show Gravity", null, MemberHelper.GetMember(() => MyStructuralIntegritySystem.ShowRBodyGravity), isEnabled: true);
            AddCheckBox("Show Active Rigid Bodies", null, MemberHelper.GetMember(() => MyStructuralIntegritySystem.ShowRBodyActive), isEnabled: true);
            AddCheckBox("Show Static Rigid Bodies", null, MemberHelper.GetMember(() => MyStructuralIntegritySystem.ShowRBodyStatic), isEnabled: true);

            // Structural integrity classic
            m_currentPosition.Y += 0.005f;
            AddLabel("Structural Integrity Classic", Color.White.ToVector4(), 1f);
            AddCheckBox("Show", null, MemberHelper.GetMember(() => DebugDraw<MyGridSIComponentClassic>.Enabled), isEnabled: true);
            AddCheckBox("Disable Damage",
                        () => MyStructuralIntegrity.DEBUG_TURN_OFF_DMG,
                        x => MyStructuralIntegrity.DEBUG_TURN_OFF_DMG = x,
                        isEnabled: true);
            // This overload takes the current value rather than a getter, so the box shows
            // DrawText as it was when the controls were built. Changes are written back through
            // the IsChecked value of the change event.
            AddCheckBox("Draw text",
                        MyAdvancedStaticSimulator.DrawText,
                        e => MyAdvancedStaticSimulator.DrawText = e.IsChecked,
                        isEnabled: true);

            // The slider is limited to the range 0 to 16. It reads and writes the threshold live
            // through the two lambdas.
            AddSlider("Closest distance threshold", 0f, 16f,
                        () => MyAdvancedStaticSimulator.ClosestDistanceThreshold,
                        x => MyAdvancedStaticSimulator.ClosestDistanceThreshold = x);
        }
    }
}
