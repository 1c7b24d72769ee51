/*
 * Debug screen with one button that asks the session's map component to redraw the current
 * planet's map.
 */
using VRage.Input;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRageMath;
using Medieval.GUI.Hud;
using VRage;
using VRage.Game.Components;
using Medieval.GameSystems;
using VRage.Session;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Map")]
    public class MyGuiScreenDebugMap : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugMap()
          : base(new Vector4?(), false)
        {
            this.RecreateControls(true);
        }

        #region Screen
        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugMap";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            this.m_currentPosition = -this.m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            this.Spacing = 0.01f;

            this.AddCaption("Map Debug", new Vector4?(Color.Yellow.ToVector4()), new Vector2?(), 1f);

            // The button argument is ignored; the handler only calls RedrawAllMaps.
            this.AddButton("Redraw All", x => RedrawAllMaps());
        }
        #endregion

        private void RedrawAllMaps()
        {
            // The session is cast to the VRage.Session type to reach its component container, and
            // the map component is fetched from there.
            var comp = ((MySession)Sandbox.Game.World.MySession.Static).Components.Get<MyMapSessionComponent>();
            comp.RedrawCurrentPlanet();
        }
    }
}
