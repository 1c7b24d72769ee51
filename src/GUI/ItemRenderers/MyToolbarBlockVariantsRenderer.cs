/*
 * Registered as the "ToolbarBlockVariants" renderer, this draws a toolbar slot the way the base
 * toolbar renderer does. It then adds the variants subicon, but only when the slot's user data is
 * a MyToolbarItemBlockVariants.
 */
using Medieval.GUI.Toolbar;
using Sandbox.Game.GUI.ItemRenderers;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using static Sandbox.Gui.Controls.MyGrid;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ItemRenderers;

[MyItemRendererDescriptor("ToolbarBlockVariants")]
public class MyToolbarBlockVariantsRenderer : MyToolbarItemRenderer
{
	public static readonly string VariantsAvailableSubicon = "Textures\\GUI\\Icons\\VariantsAvailable.dds";

	public override void Draw(Item item, GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha)
	{
		base.Draw(item, state, itemRect, colormask, style, transitionAlpha);
		if (!(item.UserData is MyToolbarItemBlockVariants _))
		{
			return;
		}
		Vector2 position = itemRect.Position;
		Vector2 size = itemRect.Size;
		// A slot being dragged counts as disabled when the subicon's colour is worked out.
		bool enabled = item.Enabled && state != GridItemState.DRAG;
		// Anchoring the sprite's top-right corner at the rect's right edge makes the full-size
		// sprite cover the same cell as the icon.
		MyGuiManager.DrawSpriteBatch(VariantsAvailableSubicon, position + new Vector2(size.X, 0f), size, ApplyColorMaskModifiers(colormask * item.Color, enabled, transitionAlpha), MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
	}
}
