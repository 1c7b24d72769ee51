/*
 * Marks map cells with a development icon chosen by how many blocks the large grids in each area
 * hold. Init builds a block-count-to-sprite table from the builder's thresholds. Draw sums the
 * BlockCount of every large grid in each area listed by the planet's area contents component, then
 * hands the total to DrawDevelopmentIcon, which picks the sprite and places it on the area's cell.
 * Nothing is drawn when the contents component is missing or the table is empty.
 */
using ObjectBuilders.GUI.Map;
using Medieval.Entities.Components.Planet;
using Sandbox.Graphics;
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_AreaDevelopmentLayer))]
    public class MyAreaDevelopmentLayer : MyPlanetMapRenderLayerBase
    {
        /// <summary>
        /// Maps a minimum block count to its sprite path and is filled in Init.
        /// </summary>
        private Dictionary<int, string> m_thresholds = new Dictionary<int, string>();

        private MyPlanetAreaContentsComponent m_contents;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            m_contents = map.Planet.Components.Get<MyPlanetAreaContentsComponent>();
            var devBuilder = builder as MyObjectBuilder_AreaDevelopmentLayer;
            if (devBuilder.Thresholds != null)
                foreach (var threshold in devBuilder.Thresholds)
                {
                    // If the builder repeats a BlockCount, the later sprite replaces the earlier
                    // one.
                    m_thresholds[threshold.BlockCount] = threshold.Sprite;
                }
        }

        public override void Draw(float transitionAlpha)
        {
            if (m_contents == null || m_thresholds.Count == 0)
                return;
            foreach (var area in m_contents.AreasWithContents)
            {
                var blockCount = 0;
                foreach (var data in area.LargeGrids)
                {
                    blockCount += data.BlockCount;
                }
                DrawDevelopmentIcon(area.AreaId, transitionAlpha, blockCount);
            }
        }

        private void DrawDevelopmentIcon(long areaId, float transitionAlpha, int blockCount)
        {
            string texture = "";
            // Each threshold at or below blockCount overwrites texture, so the last one enumerated
            // among those met wins. With thresholds 10 and 50, a count of 30 picks the 10 sprite,
            // and a count of 5 picks none and returns.
            foreach (var kv in m_thresholds)
            {
                if (blockCount >= kv.Key)
                    texture = kv.Value;
            }
            if (string.IsNullOrEmpty(texture))
                return;
                // if we can't draw more than one area on this zoom level, draw it for the entire region
            var id = Map.CurrentZoomLevel == 0 ? Map.PlanetAreaComponent.GetRegionFromArea(areaId) : areaId;
            Vector2I cellPos;
            if (Map.CurrentView.TryGetCellIdPosition(id, out cellPos))
            {
                var rect = Map.GetCellRectangle(cellPos);
                // Unlike the action icon, this sprite fills the whole cell and fades with
                // transitionAlpha.
                MyGuiManager.DrawSprite(texture, rect, new Vector4(1, 1, 1, transitionAlpha));
            }
        }
    }
}
