/*
 * Registered as the "ToolbarCubeBlock" renderer, its Draw only forwards to the base toolbar
 * renderer. Cube block slots therefore look exactly like plain toolbar items, with no subicon.
 */
using Sandbox.Game.GUI.ItemRenderers;
using static Sandbox.Gui.Controls.MyGrid;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRageMath;

namespace Medieval.GUI.ItemRenderers;

[MyItemRendererDescriptor("ToolbarCubeBlock")]
public class MyToolbarCubeBlockRenderer : MyToolbarItemRenderer
{
	public static readonly string VariantsAvailableSubicon = "Textures\\GUI\\Icons\\VariantsAvailable.dds";

	public override void Draw(Item item, GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha)
	{
		base.Draw(item, state, itemRect, colormask, style, transitionAlpha);
	}
}
