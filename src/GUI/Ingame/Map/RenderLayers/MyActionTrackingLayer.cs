/*
 * Draws an action icon over each map cell whose area the planet's action tracking component lists
 * in AreasWithAction. Init reads the icon texture from the layer's object builder and fetches the
 * tracking component once. Draw walks the tracked area ids, and DrawActionIcon maps each id to a
 * visible cell.
 */
using Medieval.Entities.Components.Planet;
using ObjectBuilders.GUI.Map;
using Sandbox.Graphics;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_ActionTrackingLayer))]
    public class MyActionTrackingLayer : MyPlanetMapRenderLayerBase
    {
        private string m_texture;
        private MyPlanetActionTrackingComponent m_actionTracker;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var actionLayerObj = builder as MyObjectBuilder_ActionTrackingLayer;
            m_texture = actionLayerObj.ActionImage;
            m_actionTracker = Map.Planet.Components.Get<MyPlanetActionTrackingComponent>();
        }

        public override void Draw(float transitionAlpha)
        {
            // Draws nothing when the planet has no action tracking component; Init does not check for
            // it.
            if (m_actionTracker == null)
                return;
            foreach(var area in m_actionTracker.AreasWithAction)
            {
                DrawActionIcon(area, transitionAlpha);
            }
        }

        private void DrawActionIcon(long areaId, float transitionAlpha)
        {
            // At zoom level 0 the view's cells are regions, so the area id is turned into its
            // region id before the cell lookup. Areas that are not shown in the current view are
            // skipped.
            var id = Map.CurrentZoomLevel == 0 ? Map.PlanetAreaComponent.GetRegionFromArea(areaId) : areaId;
            Vector2I cellPos;
            if (Map.CurrentView.TryGetCellIdPosition(id, out cellPos))
            {
                var rect = Map.GetCellRectangle(cellPos);
                // The icon is a strip as wide as the cell and a third as tall, keeping the cell's
                // top-left corner; a 90 pixel wide cell gets a 30 pixel high icon.
                rect.Height = rect.Width / 3;
                MyGuiManager.DrawSprite(m_texture, rect, Color.White);
            }
        }
    }
}
