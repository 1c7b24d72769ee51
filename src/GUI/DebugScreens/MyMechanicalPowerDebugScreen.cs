/*
 * Debug panel for the mechanical power system. Its checkboxes and slider read and write static
 * debug-draw settings on MyMechanicalPowerSystem, and the changes take effect at once.
 */
using System;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;
using Medieval.Definitions;
using Medieval.GameSystems;
using VRage.Game.Components;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Mechanical Power")]
    public class MyMechanicalPowerDebugScreen : MyGuiScreenDebugBase
    {
        public MyMechanicalPowerDebugScreen() : base()
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "Mechanical Power Debug Screen";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            m_currentPosition = -m_size.Value / 2 + new Vector2(0.02f, 0.13f);

            AddShareFocusHint();

            Spacing = 0.01f;

            AddCaption("Mechanical Power", Color.Yellow.ToVector4());

            AddCheckBox("Draw groups", MyMechanicalPowerSystem.DebugDrawGroups, (e) => MyMechanicalPowerSystem.DebugDrawGroups = e.IsChecked);
            AddCheckBox("Draw connection dummies", MyMechanicalPowerSystem.DebugDrawConnectionDummies, (e) => 
            {
                MyMechanicalPowerSystem.DebugDrawConnectionDummies = e.IsChecked;
                if (MyMechanicalPowerSystem.DebugDrawConnectionDummies)
                {
                    // Turning dummies on also turns group drawing on, while turning dummies off
                    // leaves group drawing as it was.
                    MyMechanicalPowerSystem.DebugDrawGroups = true;
                }
            });

            // The system stores the squared distance, so the slider shows its square root and
            // squares the new value. For example, setting 20 m stores 400. The range is 10 to 30
            // m.
            AddSlider("Connection draw distance (m)", (float)Math.Sqrt(MyMechanicalPowerSystem.DebugDrawDistanceSquared), 10f, 30f, (e) => MyMechanicalPowerSystem.DebugDrawDistanceSquared = e.Value * e.Value);
        }
    }
}
