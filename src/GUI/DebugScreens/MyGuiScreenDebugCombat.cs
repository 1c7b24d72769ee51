/*
 * Adds a Combat debug screen under the Medieval group, with checkboxes bound to static debug-draw
 * flags on MyCombatComponent. The constructor builds the controls straight away. Each checkbox
 * gets a getter lambda that reads a flag and a setter lambda that writes it, so the box always
 * shows, and directly changes, the static value.
 */
using Sandbox.Game.Gui;
using VRage;
using VRageMath;
using Medieval.Entities.Components.Combat;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Combat")]
    public class MyGuiScreenDebugCombat : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugCombat()
            : base()
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugCombat";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Halving the screen size puts the origin at the top-left corner, and the first
            // control is then placed 0.02 right and 0.13 down from there.
            m_currentPosition = -m_size.Value / 2.0f + new Vector2(0.02f, 0.13f);

            AddShareFocusHint();

            // Sets the vertical gap used between the controls added below.
            Spacing = 0.01f;

            AddCaption("Combat Debug Settings", Color.Yellow.ToVector4());

            AddCheckBox("Debug Draw Combat System",
                () => { return MyCombatComponent.DebugCombat; },
                x => { MyCombatComponent.DebugCombat = x; });

            AddCheckBox("Debug Draw Swing Arcs",
                () => { return MyCombatComponent.DebugDrawSwingCone; },
                x => { MyCombatComponent.DebugDrawSwingCone = x; });

            AddCheckBox("Debug Draw Swing Path",
                () => { return MyCombatComponent.DebugDrawSwing; },
                x => { MyCombatComponent.DebugDrawSwing = x; });

            AddCheckBox("Debug Draw Projectile Hit",
                () => { return MyCombatComponent.DebugDrawRayHit; },
                x => { MyCombatComponent.DebugDrawRayHit = x; });

            AddCheckBox("Debug Draw Damage",
                () => { return MyCombatComponent.DebugDamage; },
                x => { MyCombatComponent.DebugDamage = x; });
        }
    }
}
