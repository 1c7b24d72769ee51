/*
 * Draws the planet map's background image using the planet's IMyMapBackgroundGenerator component.
 * Init requires that component and throws if the planet lacks one, so Draw can use it without a
 * null check. Draw skips the frame until the kingdom map for the current face is ready. At zoom 0
 * it stretches the kingdom map over the whole map area; at any other zoom it draws the part of a
 * region map that belongs to the cell selected in the kingdom view.
 */
using Sandbox.Graphics;
using System;
using VRage.Game.Entity;
using VRageMath;
using ObjectBuilders.GUI.Map;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_MapBackgroundLayer))]
    public class MyBackgroundLayer : MyPlanetMapRenderLayerBase
    {
        private IMyMapBackgroundGenerator m_comp;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            m_comp = map.Planet.Components.Get<IMyMapBackgroundGenerator>();
            if (m_comp == null)
                throw new InvalidOperationException("Planet does not contain a generator component.");
        }

        public override void Draw(float transitionAlpha)
        {
            if (!m_comp.IsKingdomReady(Map.CurrentFace))
                return;

            // The map offset plus the control's top-left corner give the map's normalized origin,
            // which is then converted to screen pixels.
            var pos = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(Map.MapOffset +
                Map.GetPositionAbsoluteTopLeft(), false);
            var size = MyGuiManager.GetScreenSizeFromNormalizedSize(Map.MapSize, false);
            var color = new Color(1, 1, 1, transitionAlpha);
            if (View.Zoom == 0)
            {
                var map = m_comp.GetKingdomMap(Map.CurrentFace);
                var rect = new Rectangle(pos.Round(), size.Round());
                MyGuiManager.DrawSprite(map, rect, color);
            }
            else
            {
                string m;
                Rectangle r;
                var cell = Map.KingdomView.SelectedCell;
                // The generator returns the texture holding that region and the source rectangle
                // inside it. The sprite call then scales that sub-rectangle up to the full map
                // size.
                m_comp.GetRegionMap(Map.CurrentFace, Map.KingdomView[cell.X, cell.Y], out m, out r);

                MyGuiManager.DrawSprite(m, new Vector2(pos.Round().X, pos.Round().Y),r, color, 0, Vector2.Zero, size.Round());
            }
        }

        

    }
}
