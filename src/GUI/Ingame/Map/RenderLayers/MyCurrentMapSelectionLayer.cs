/*
 * Draws the selected map cell with a selection sprite. Hovered cells get a highlight that builds
 * up while the pointer stays on them and fades out after it leaves. The highlight state is a small
 * array of cell and intensity pairs that persists between Draw calls, so the fade timing depends
 * on Draw running once per frame. Init reads the sprite and both colors from the layer's object
 * builder.
 */
using Medieval.Definitions.GUI;
using Medieval.GUI;
using ObjectBuilders.GUI.Map;
using Sandbox.Definitions;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using System;
using System.Linq;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_CurrentMapSelectionLayer))]
    class MyCurrentMapSelectionLayer : MyPlanetMapRenderLayerBase
    {
        private MyStringId m_selectionTexture;
        private Color m_selectionColor;
        private Color m_highlightColor;

        /// <summary>
        /// Hover highlights: each entry is a cell and its intensity from 1 to TransitionTime, and
        /// only the first m_count entries are live.
        /// </summary>
        private MyTuple<Vector2I, int>[] m_cells = new MyTuple<Vector2I, int>[20];
        private int m_count = 0;


        private const int TransitionTime = 10;

        public override void Draw(float transitionAlpha)
        {
            if (Map.SelectedCell.HasValue)
            {
                var rect = Map.GetCellRectangleWithoutGrid(Map.SelectedCell.Value);
                var selectionColor = m_selectionColor;
                // The selection color's own alpha is scaled by the transition, so the selection
                // fades along with the map.
                selectionColor.A = (byte)(selectionColor.A * transitionAlpha);
                MyGuiManager.DrawSprite(m_selectionTexture.String, rect, selectionColor);
            }
            if (Map.HoveredCell.HasValue)
            {
                var hover = Map.HoveredCell.Value;
                var index = Array.FindIndex(m_cells, 0, m_count, x => x.Item1 == hover);
                if (index >= 0)
                {
                    // A cell that is still hovered gains 2 here and loses 1 after drawing, so its
                    // intensity rises by one per frame and holds at 10 once capped.
                    m_cells[index].Item2 = Math.Min(m_cells[index].Item2 + 2, TransitionTime);
                }
                else
                {
                    m_cells[m_count++] = new MyTuple<Vector2I, int>(hover, 2);
                }
            }

            for (int i = 0; i < m_count; i++)
            {
                var item = m_cells[i];
                var rect = Map.GetCellRectangleWithoutGrid(item.Item1);
                var highlightColor = m_highlightColor;
                // Intensity scales the alpha linearly: a highlight alpha of 200 at full transition
                // with intensity 5 draws with alpha 100.
                highlightColor.A = (byte)((highlightColor.A * transitionAlpha) * item.Item2 / 10.0f);
                MyGuiManager.DrawSprite(m_selectionTexture.String, rect, highlightColor);
                // Once the pointer leaves, a capped cell is drawn at intensities 9 down to 1
                // before it is removed.
                m_cells[i].Item2 -= 1;
                if (m_cells[i].Item2 == 0)
                {
                    // A faded entry is replaced by the last live entry, and i is stepped back so
                    // the moved entry is still drawn and decremented in this same pass.
                    m_count--;
                    m_cells[i] = m_cells[m_count];
                    i--;
                }
            }
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var obCurrentMapSelectionLayer = (MyObjectBuilder_CurrentMapSelectionLayer)builder;
            m_selectionTexture = MyStringId.GetOrCompute(obCurrentMapSelectionLayer.SelectionImage);
            m_selectionColor = obCurrentMapSelectionLayer.SelectionColor;
            m_highlightColor = obCurrentMapSelectionLayer.HighlightColor;
        }
    }
}
