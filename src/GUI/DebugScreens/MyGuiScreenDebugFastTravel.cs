/*
 * Debug screen for fast travel. A checkbox and a slider bind directly to static debug-draw
 * properties on MyTravelReachabilityComponent. A second checkbox toggles EnableTravelReachability
 * in the session settings, and a button exports the terrain reachability maps. Access to the
 * setting goes through GetTravelReachability and SetTravelReachability, which handle sessions
 * whose settings are not the medieval type.
 */
using System;
using System.Diagnostics.Tracing;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GameSystems.FastTravelSystem;
using Medieval.GUI.Hud;
using Medieval.ObjectBuilders;
using VRage.Input;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage;
using VRage.Game.Components;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Fast Travel")]
    public class MyGuiScreenDebugFastTravel : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugFastTravel()
          : base(new Vector4?(), false)
        {
            this.RecreateControls(true);
        }

        #region Screen
        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugFastTravel";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            this.m_currentPosition = -this.m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            this.Spacing = 0.01f;

            this.AddCaption("Fast Travel Systems", new Vector4?(Color.Yellow.ToVector4()), new Vector2?(), 1f);

            this.AddLabel("Debug Draw Options:", Color.White, 1f);

            AddCheckBox("Debug Draw Reachability",
                () => MyTravelReachabilityComponent.EnableDebugDraw,
                x => MyTravelReachabilityComponent.EnableDebugDraw = x);

            // The range is 10 m to 10000 m on an exponential scale.
            AddSlider("Debug draw distance (m)",
                new MyGuiSliderPropertiesExponential(10f, 10000, 10f, false, "{0:N0}m"),
                () => MyTravelReachabilityComponent.DebugDrawRange,
                x => MyTravelReachabilityComponent.DebugDrawRange = x);

            AddCheckBox("Enable Reachability", GetTravelReachability, SetTravelReachability);

            // Stops without a message when there is no session or no planet on the medieval HUD.
            // Otherwise the terrain provider writes its maps to the current user's desktop folder
            // and a confirmation box is shown.
            AddButton("Export fast travel maps.", button =>
            {
                if (MySession.Static == null)
                    return;

                if (MyGuiScreenHudMedieval.Planet == null)
                    return;

                var path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                MyGuiScreenHudMedieval.Planet.Components.Get<MyPlanetReachabilityComponent>().GetProvider<MyTerrainReachabilityProvider>().ExportMaps(path);

                MyMessageBox.Show("Saved travel maps to your desktop.", "Fast Travel Debug", MyMessageBoxButtons.OK, MyMessageBoxIcon.Information, MyMessageBoxDefaultButton.Button1, null);
            });
        }
        #endregion

        public bool GetTravelReachability()
		{
            // Returns false when the settings are not medieval session settings, because the cast
            // then yields null.
            var settings = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
            return settings != null && settings.EnableTravelReachability;
        }

        public void SetTravelReachability(bool value)
        {
            // Writes nothing when the settings are of another type, so the checkbox reads false
            // again on its next query.
            var settings = MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings;
            if (settings != null)
            {
                settings.EnableTravelReachability = value;
            }
        }
    }
}
