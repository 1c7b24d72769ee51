/*
 * Draws one recipe cell in a crafting grid, registered under the renderer name "Recipe". It skips
 * items that are not recipe items. In order, it draws the item's icons, a progress overlay, the
 * item text and, if research marks the recipe as recent, a gold asterisk.
 */
using Medieval.Definitions.Crafting;
using Medieval.GUI.Controls.Crafting;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Crafting
{
    [MyItemRendererDescriptor("Recipe", false)]
    public class MyRecipeRenderer : MyGridItemRendererBase
    {
        private readonly MyResearchComponent m_research;

        /// <summary>
        /// Without a research component, the recent-recipe asterisk is never drawn.
        /// </summary>
        public MyRecipeRenderer() : this(null) { }

        public MyRecipeRenderer(MyResearchComponent research)
        {
            m_research = research;
        }

        public override void Draw(MyGrid.Item item, MyGrid.GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha)
        {
            MyRecipeGridItem recipeItem = item as MyRecipeGridItem;

            if (recipeItem == null)
            {
                return;
            }
            Vector2 position = itemRect.Position;
            Vector2 size = itemRect.Size;
            // Selected or disabled items are drawn with the disabled colour modifiers.
            bool visuallyEnabled = item.Enabled && state != MyGrid.GridItemState.Selected;
            if (item.Icons != null)
            {
                // The icons are drawn stacked in the same rectangle, so later icons cover earlier
                // ones.
                foreach (string icon in item.Icons)
                {
                    MyGuiManager.DrawSpriteBatch(icon, position, size, ApplyColorMaskModifiers(colormask * item.Color, visuallyEnabled, transitionAlpha), MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, false);
                }
            }
            // A blank sprite stretched from the left edge to OverlayProgress of the width; for
            // example, 0.5 covers the left half of the cell in OverlayColor.
            MyGuiManager.DrawSpriteBatch("Textures\\GUI\\Blank.dds", position, size * new Vector2(recipeItem.OverlayProgress, 1f), ApplyColorMaskModifiers(colormask * recipeItem.OverlayColor, visuallyEnabled, transitionAlpha), MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, false);
            if (item.Text != null)
            {
                MyFontStyle font = style.Font;
                Color drawColor = ApplyColorMaskModifiers(font.Color, visuallyEnabled, transitionAlpha);
                // The text is anchored at the bottom-left corner and limited to the cell's width.
                MyFontHelper.DrawString(font.Font, item.Text, position + new Vector2(0f, size.Y), font.Size, drawColor, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, false, size.X);
            }
            if (m_research != null && m_research.IsRecent(recipeItem.Recipe.Id))
            {
                // The asterisk covers the top-left quarter of the cell, half the cell's width and
                // half its height.
                MyGuiManager.DrawSpriteBatch("Textures\\GUI\\Icons\\buttons\\Asterisk.png", position, size * 0.5f, ApplyColorMaskModifiers(colormask * Color.Gold, visuallyEnabled, transitionAlpha), MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, false);
            }
        }
    }
}
