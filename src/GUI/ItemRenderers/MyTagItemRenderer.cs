/*
 * Draws a grid item whose tag covers several items by cycling through their icon sets, switching
 * every 1.5 seconds of game time, and laying a variants overlay texture over the whole cell. Items
 * that are not MyTagItem, or that have fewer than two icon sets, are drawn by the base renderer
 * with no overlay.
 */
using System.Collections.Generic;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using static Sandbox.Gui.Controls.MyGrid;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage.Definitions.Inventory;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ItemRenderers;

[MyItemRendererDescriptor("TagItem")]
public class MyTagItemRenderer : MyGridItemRendererBase
{
	public class MyTagItem : Item
	{
		public List<string[]> IconSet = new List<string[]>();
	}

	private static string TagOverlayIcon = "Textures\\GUI\\Icons\\VariantsAvailable.dds";

	/// <summary>
	/// The rotation state lives on the renderer rather than the item, so every tag item this
	/// renderer draws advances together.
	/// </summary>
	private int m_index;

	private double m_timeTillNextChange;

	public override void Draw(Item item, GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha)
	{
		if (!(item is MyTagItem tagItem))
		{
			base.Draw(item, state, itemRect, colormask, style, transitionAlpha);
			return;
		}
		if (tagItem.IconSet == null || tagItem.IconSet.Count < 2)
		{
			base.Draw(item, state, itemRect, colormask, style, transitionAlpha);
			return;
		}
		if (m_timeTillNextChange <= MySession.Static.ElapsedGameTime.TotalMilliseconds)
		{
			m_timeTillNextChange = MySession.Static.ElapsedGameTime.TotalMilliseconds + 1500.0;
			m_index++;
		}
		// The modulo keeps the ever-growing counter in range; for example, m_index 7 with 3 sets
		// shows set 1.
		int index = m_index % tagItem.IconSet.Count;
		item.Icons = tagItem.IconSet[index];
		base.Draw(item, state, itemRect, colormask, style, transitionAlpha);
		Vector2 position = itemRect.Position;
		Vector2 size = itemRect.Size;
		bool enabled = item.Enabled && state != GridItemState.DRAG;
		MyGuiManager.DrawSpriteBatch(TagOverlayIcon, position, size, ApplyColorMaskModifiers(colormask * item.Color, enabled, transitionAlpha), MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
	}
}
