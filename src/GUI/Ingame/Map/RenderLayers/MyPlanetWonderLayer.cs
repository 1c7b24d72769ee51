using System.Collections.Generic;
using Medieval.Entities.Components.Planet.AreaContents;
using Medieval.Entities.Components.Planet.Wonders;
using Medieval.ObjectBuilders.GUI.Map;
using ObjectBuilders.GUI.Map;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    /// <summary>
    /// Represents a map layer that displays wonder icons on the map.
    /// </summary>
    [MyMapRenderLayer(typeof(MyObjectBuilder_PlanetWonderLayer), true)]
    public class MyPlanetWonderLayer : MyPlanetMapRenderLayerBase
    {
        /// <summary>
        /// Set in Init from the planet's components; Draw reads it without a null check, so Init
        /// must run first.
        /// </summary>
        private MyPlanetWonderTrackerComponent m_wondersTrackerComp;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            // Get the wonder tracker component from the map's planet.
            m_wondersTrackerComp = map.Planet.Components.Get<MyPlanetWonderTrackerComponent>();
        }

        public override void Draw(float transitionAlpha)
        {
            // Only alpha varies, so icons fade in and out with the map layer transition while
            // keeping their texture colours.
            Color color = new Color(1.0f, 1.0f, 1.0f, transitionAlpha);

            // Loop through all the wonders in the tracker component, and draw the icons as long as the zoom level is correct.
            foreach (KeyValuePair<long, MyWonderContentInfo> kvp in m_wondersTrackerComp.Wonders)
            {
                MyWonderContentInfo wonderInfo = kvp.Value;
                // At World zoom the view is indexed by region, so the wonder's area is mapped to
                // its region; at other zooms the area id is the cell id itself.
                long wonderCellId = (Map.CurrentZoomLevel == MyPlanetMapZoomLevel.Kingdom) ? Map.PlanetAreaComponent.GetRegionFromArea(wonderInfo.AreaId) : wonderInfo.AreaId;

                // If the wonder is on-screen...
                if (Map.CurrentView.ContainsCell(wonderCellId))
                {

                    // If the wonder info has a valid texture ...
                    string texturePath = wonderInfo.MapLayerTexture.String;
                    if (!string.IsNullOrEmpty(texturePath))
                    {
                        float iconScale = 1.0f;
                        // Icons keep full size only at Region zoom; elsewhere they shrink by the
                        // region-to-area ratio, e.g. 16 regions over 256 areas gives a scale of
                        // 0.0625.
                        if (Map.CurrentZoomLevel != MyPlanetMapZoomLevel.Region)
                        {
                            // If not at Region Zoom level, then scale the icon size down to fit within the current icon cell size.
                            iconScale = (float)Map.PlanetAreaComponent.RegionCount / Map.PlanetAreaComponent.AreaCount;
                        }

                        // Draw the icon at the location defined by the wonder info.
                        Vector2 iconScreenPosition = Map.GetMapPosition(wonderInfo.WorldPosition);
                        // A zero size leaves the drawn extent to the scale argument rather than a
                        // fixed box.
                        Vector2 iconSize = Vector2.Zero;
                        MyRenderProxy.DrawSprite(texturePath, iconScreenPosition, iconSize, color, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0.0f, Vector2.UnitX, iconScale);
                    }
                }
            }
        }
    }
}
