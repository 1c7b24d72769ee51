/*
 * Draws one grid item: each of its icon textures is stacked over the full cell, then a gold
 * asterisk is drawn over the top-left quarter when the research component reports the item's
 * definition as recent. Built without a research component, the renderer never draws the asterisk.
 */
using static Sandbox.Gui.Controls.MyGrid;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using Sandbox.Graphics;
using VRageMath;
using VRage.Utils;
using VRage.Game;
using Sandbox.Game.EntityComponents.Character;

namespace Medieval.GUI.Ingame.Search
{
    /// <summary>
    /// Renders an icon for an item.
    /// </summary>
    [MyItemRendererDescriptor("SearchItem")]
    public class MySearchItemRenderer : MyGridItemRendererBase
    {
        private readonly MyResearchComponent m_research;

        public MySearchItemRenderer()
            : this(null)
        {
        }

        public MySearchItemRenderer(MyResearchComponent research)
        {
            m_research = research;
        }

        public override void Draw(Item item, GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha)
        {
            Vector2 pos = itemRect.Position;
            Vector2 size = itemRect.Size;
            // A hovered item counts as not enabled when the colour modifiers are applied.
            bool enabled = item.Enabled && state != GridItemState.HOVER;
            if (item.Icons != null)
            {
                foreach (string str in item.Icons)
                    MyGuiManager.DrawSpriteBatch(str, pos, size, this.ApplyColorMaskModifiers(colormask * item.Color, enabled, transitionAlpha));
            }

            // Only items whose UserData is a definition can carry the marker.
            var definition = item.UserData as MyDefinitionBase;
            if (m_research != null && definition != null && m_research.IsRecent(definition.Id))
            {
                // Half width and height from the cell's top-left corner cover that corner's
                // quarter.
                MyGuiManager.DrawSpriteBatch(@"Textures\GUI\Icons\buttons\Asterisk.png", pos, size * 0.50f, this.ApplyColorMaskModifiers(colormask * Color.Gold, enabled, transitionAlpha));
            }
        }
    }
}
