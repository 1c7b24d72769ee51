/*
 * Builds a purple panel, titled with the inventory's display name, that holds one inventory grid
 * with its labels hidden. The grid is anchored bottom-center just inside the bottom padding, and
 * each resize re-anchors it and sets the title width to 70 percent of the panel width.
 */
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.World;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;
using VRage;
using VRage.Game.Definitions;
using Medieval.Entities.Components.Crafting;
using String = System.String;
using VRage.Game.Entity;
using Sandbox.Graphics.GUI;

namespace Medieval.GUI.Ingame.Crafting
{
	public class MyAdditionalInventoryControl : MyDecoratedPanel
	{
		private MyInventoryControl m_inventoryControl;

		public MyAdditionalInventoryControl(MyInventoryBase inventory) 
			: base(PanelStyle.Purple)
		{
			Title = MyTexts.GetString(inventory.DisplayName);
			TitleColor = Color.MediumVioletRed;
			Size = new Vector2(330f, 200f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

			// The grid gets at most three columns of 110 units each: a 2-slot inventory gets a
			// 220-unit grid, and one with 3 or more slots gets 330 units, the panel's width.
			var columns = System.Math.Min(inventory.MaxItemCount, 3);
			m_inventoryControl = new MyInventoryControl(inventory, (110f * columns) / MyGuiConstants.GUI_OPTIMAL_SIZE.X, columns)
			{
				Name = "Inventory",
				ShowLabels = false,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
				Position = new Vector2(0, 0.5f * Size.Y - Padding.Bottom),
			};

			Insert(m_inventoryControl);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			TitleFixedWidth = Size.X * 0.7f;

			if (m_inventoryControl != null)
				m_inventoryControl.Position = new Vector2(0, 0.5f * Size.Y - Padding.Bottom);
		}
	}
}
