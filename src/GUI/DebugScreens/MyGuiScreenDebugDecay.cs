/*
 * Debug screen with a single checkbox that reads and writes the global
 * MyDebugDrawSettings.DEBUG_DRAW_DECAY flag. The screen keeps no state of its own, so the toggle
 * outlasts the screen and is shared with any other code reading that flag.
 */
using System.Diagnostics.Tracing;
using VRage.Input;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Decay")]
    public class MyGuiScreenDebugDecay : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugDecay()
          : base(new Vector4?(), false)
        {
            this.RecreateControls(true);
        }

        #region Screen
        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugDecay";
        }


        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Starts laying out controls at an inset from the screen's top-left corner.
            this.m_currentPosition = -this.m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            this.Spacing = 0.01f;

            this.AddCaption("Decay System", new Vector4?(Color.Yellow.ToVector4()), new Vector2?(), 1f);

            this.AddLabel("Debug Draw Options:", Color.White, 1f);

            AddCheckBox("Debug Draw Decay Time", () => { return VRage.Utils.MyDebugDrawSettings.DEBUG_DRAW_DECAY; }, x => { VRage.Utils.MyDebugDrawSettings.DEBUG_DRAW_DECAY = x; });
        }
        #endregion
    }
}
