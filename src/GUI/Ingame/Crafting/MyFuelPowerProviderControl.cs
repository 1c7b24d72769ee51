/*
 * Builds the crafting-screen panel for a fuel-driven power provider: a translucent brown progress
 * bar stacked above an inventory grid bound to the provider's MyFuelComponent. The constructor
 * pins the grid to the bottom edge and sizes the bar to fill the height the grid and padding leave
 * free. Draw polls FuelProgress every frame, so the bar follows the fuel level without events.
 * OnSizeChanged re-anchors the grid to the new bottom edge.
 */
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Crafting
{
	/// <summary>
	/// Keys this control to MyFuelComponent, so MyPowerProviderControlFactory creates it for fuel
	/// providers.
	/// </summary>
	[PowerProviderControlAttribute(typeof(MyFuelComponent))]
	public class MyFuelPowerProviderControl : MyPowerProviderControl
	{
		private MyFuelComponent m_fuelComponent;

		private MyGuiControlProgressBar m_progressBar;

		private MyInventoryControl m_fuelInventoryControl;

		public MyFuelPowerProviderControl(MyCraftingController.PowerProvider powerProvider)
			: base(powerProvider)
		{
			// Pixel sizes are divided by GUI_OPTIMAL_SIZE to get normalized units; here 330 by
			// 230.
			base.Size = new Vector2(330f, 230f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			MyGuiCompositeTexture texture = null;
			// The texture stays null when there is no skin or the key is missing, and the bar is
			// then built with a null texture.
			if (MyGuiSkinManager.Skin != null && !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button_Normal"), out texture))
			{
				texture = null;
			}
			// 80% of the panel width, for example 264 of 330.
			float barWidth = base.Size.X * 0.8f;
			m_fuelComponent = powerProvider.GetComponent<MyFuelComponent>();
			m_fuelInventoryControl = new MyInventoryControl(m_fuelComponent.Inventory, 330f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 2);
			m_fuelInventoryControl.InventoryGrid.ApplyStyle(MyStringId.GetOrCompute("FuelInventoryGrid"));
			m_fuelInventoryControl.Name = "Inventory";
			m_fuelInventoryControl.ShowLabels = false;
			m_fuelInventoryControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
			// With a bottom-centre origin, half the height minus the bottom padding puts the
			// grid's lower edge on the inner bottom edge.
			m_fuelInventoryControl.Position = new Vector2(0f, 0.5f * base.Size.Y - Padding.Bottom);
			m_progressBar = new MyGuiControlProgressBar(null, null, new Color(0, 0, 0, 125), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, texture);
			m_progressBar.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			m_progressBar.Position = new Vector2(0f, -0.5f * base.Size.Y + Padding.Top);
			// Bar height is the panel height minus top and bottom padding minus the grid height,
			// so bar and grid stack without overlapping.
			m_progressBar.Size = new Vector2(barWidth, base.Size.Y - Padding.VerticalSum - m_fuelInventoryControl.Size.Y);
			m_progressBar.ColorMask = new Color(Color.SaddleBrown, 0.8f);
			// Seeds the bar so the first frame already shows the current fuel.
			m_progressBar.SetValue(m_fuelComponent.FuelProgress);
			base.Controls.Add(m_progressBar);
			base.Controls.Add(m_fuelInventoryControl);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			// Caps the title at 70% of the panel width.
			base.TitleFixedWidth = base.Size.X * 0.7f;
			// Size is first assigned in the constructor before this control exists, so this guard
			// covers a call made at that point.
			if (m_fuelInventoryControl != null)
			{
				m_fuelInventoryControl.Position = new Vector2(0f, 0.5f * base.Size.Y - Padding.Bottom);
			}
		}

		public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
		{
			// Refreshed before the base draw so the frame shows this tick's value.
			m_progressBar.SetValue(m_fuelComponent.FuelProgress);
			base.Draw(transitionAlpha, backgroundTransitionAlpha);
		}
	}
}
