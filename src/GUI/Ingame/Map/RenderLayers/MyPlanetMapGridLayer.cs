/*
 * Draws grid lines over the planet map: one horizontal line per row boundary and one vertical line
 * per column boundary of the grid view. Init takes the line color from the builder's GridColor and
 * falls back to a dark background-fade constant when it is unset. Draw scales that color's alpha
 * by the transition value. DebugDraw labels each cell with the face and area coordinates unpacked
 * from the current view's data.
 */
using Medieval.GameSystems;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using System.Text;
using VRage.Utils;
using VRageMath;
using ObjectBuilders.GUI.Map;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_PlanetMapGridLayer))]
    public class MyPlanetMapGridLayer : MyPlanetMapRenderLayerBase
    {
        private Color m_color;

        public override void Draw(float alpha)
        {
            const string texture = "Textures\\GUI\\Blank.dds";
            var color = m_color;
            color.A = (byte)(alpha * color.A);
            var pos = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(Map.GetPositionAbsoluteTopLeft() + Map.MapOffset).Round();
            // One pixel is taken off the map size so the last line, at offset size, still lies
            // inside the map's pixel area.
            var size = (MyGuiManager.GetScreenSizeFromNormalizedSize(Map.MapSize).Round() - 1);
            var counts = View.Size;
            Rectangle line = new Rectangle();
            // Horizontal lines span size.X + 1 pixels so they reach the final vertical line.
            line.Width = size.X + 1;
            line.Height = 1;
            line.X = pos.X;
            for (int i = 0; i <= counts.Y; i++)
            {
                // Integer math spreads the lines evenly: with a 299 pixel span and 3 rows, lines
                // land at offsets 0, 99, 199 and 299.
                line.Y = pos.Y + i * size.Y / counts.Y;
                MyGuiManager.DrawSprite(texture, line, color, blend: true);
            }
            line.Width = 1;
            line.Height = size.Y;
            line.Y = pos.Y;
            for (int i = 0; i <= counts.X; i++)
            {
                line.X = pos.X + i * size.X / counts.X;
                MyGuiManager.DrawSprite(texture, line, color, blend: true);
            }
        }

        private void DebugDraw(Vector2I pos, Vector2I size, Vector2I counts)
        {
            // Each label is nudged into its cell by a quarter of the map size divided by the row
            // count.
            var textoffset = Map.MapSize / counts.Y * 0.25f;
            for (int y = 0; y < counts.Y; y++)
                for (int x = 0; x < counts.X; x++)
                {
                    int face, areaX, areaY;
                    // The view's data is stored row by row, so cell (x, y) is at index y *
                    // counts.X + x.
                    MyPlanetAreasComponent.UnpackAreaId(Map.CurrentView.Data[y * counts.X + x], out face,
                        out areaX, out areaY);
                    var ypos = (float)(pos.Y + y * size.Y / counts.Y);
                    var npos = MyGuiManager.GetNormalizedCoordinateFromScreenCoordinate(new Vector2(pos.X + x * size.X / counts.X, ypos));
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine("Face " + face);
                    builder.AppendLine("X: " + areaX + " Y: " + areaY);
                    MyFontHelper.DrawString(MyGuiConstants.DEFAULT_FONT, builder, npos + textoffset, 0.5f);
                }
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var ob = (MyObjectBuilder_PlanetMapGridLayer)builder;
            m_color = MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK;
            if (ob.GridColor.HasValue)
                m_color = ob.GridColor.Value;
        }
    }
}
