/*
 * Debug screen for the ownership system whose controls all bind to global fields in
 * MyDebugDrawSettings. Two checkboxes toggle drawing of the current sector and of sector status,
 * and a slider sets the sector draw distance. Because the values live in static settings, they
 * persist after the screen is closed.
 */
using VRage.Input;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage;
using System;
using Medieval.Entities.Components.Planet;
using VRage.Game.Components;
using Medieval.GameSystems;
using VRage.Utils;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Ownership")]
    public class MyGuiScreenDebugOwnership : MyGuiScreenDebugBase
    {
        private MyGuiControlLabel m_distanceLabel;
        private long m_selectedArea = -1;
        private MyPlanetAreasComponent m_comp;

        public MyGuiScreenDebugOwnership()
          : base(new Vector4?(), false)
        {
            this.RecreateControls(true);
        }

        #region Screen
        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugOwnership";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            this.m_currentPosition = -this.m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            this.Spacing = 0.01f;

            this.AddCaption("Ownership System", new Vector4?(Color.Yellow.ToVector4()), new Vector2?(), 1f);

            this.AddLabel("Debug Draw Options:", Color.White, 1f);

            this.AddCheckBox("Debug Draw Current Sector", () => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_CURRENT_SECTOR, x => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_CURRENT_SECTOR = x);
            this.AddCheckBox("Debug Draw Sectors", () => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_SECTORS_STATUS, x => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_SECTORS_STATUS = x);
            // The slider gives a float from 0 to 10000, which is rounded to an integer. Math.Round
            // rounds halves to even by default, so 1234.5 becomes 1234 and 1235.5 becomes 1236.
            this.AddSlider("Sector Draw Distance:", 0f, 10000f, () => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_DRAW_DISTANCE, x => MyDebugDrawSettings.DEBUG_DRAW_OWNERSHIP_DRAW_DISTANCE = (int)Math.Round(x));
        }
        #endregion
    }
}
