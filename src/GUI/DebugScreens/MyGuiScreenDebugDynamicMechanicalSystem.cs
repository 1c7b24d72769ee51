/*
 * Adds a Dynamic Mechanics debug screen under the Medieval group, with checkboxes for per-type
 * debug-draw flags. Each checkbox reads and writes DebugDraw<T>.Enabled for one component or
 * constraint type. Because that flag is a static on a generic type, each type argument has its own
 * switch.
 */
using Sandbox.Graphics.GUI;
using VRage.Components;
using Sandbox.Game.Gui;
using VRage;
using VRageMath;
using Medieval.Entities.Components.Mechanical;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Dynamic Mechanics")]
    public class MyGuiScreenDebugDynamicMechanicalSystem : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugDynamicMechanicalSystem()
            : base()
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugDynamicMechanicalSystem";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // The first control starts 0.02 right and 0.13 down from the screen's top-left corner,
            // which is half the size back from the centre.
            m_currentPosition = -m_size.Value / 2.0f + new Vector2(0.02f, 0.13f);

            AddShareFocusHint();

            Spacing = 0.01f;

            AddCaption("Dynamic Mechanical System", Color.Yellow.ToVector4());

            AddCheckBox("Debug Draw Rope Release",
                () => { return DebugDraw<MyRopeReleaseComponent>.Enabled; },
                x => { DebugDraw<MyRopeReleaseComponent>.Enabled = x; });

            AddCheckBox("Debug Draw Rope Drum",
                () => { return DebugDraw<MyRopeDrumComponent>.Enabled; },
                x => { DebugDraw<MyRopeDrumComponent>.Enabled = x; });

            AddCheckBox("Debug Draw Rope Properties",
                () => { return DebugDraw<MyRopeConstraint>.Enabled; },
                x => { DebugDraw<MyRopeConstraint>.Enabled = x; });
        }
    }
}
