/*
 * Shows one centered, title-styled label that tells whether a crafting power provider has power.
 * AvailablePower above zero reads as powered, while zero, a negative value or a null provider
 * reads as not powered. The text is set at construction and again on each PowerStateChanged event
 * the provider raises.
 */
using System.Text;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.Entities.Components.Crafting;
using Sandbox.Gui.Controls;
using VRage.Utils;
using Sandbox.Graphics.GUI;
using VRageMath;
using Sandbox.Gui.Layouts;
using VRage;
using VRage.Game.Definitions;

namespace Medieval.GUI.Ingame.Crafting
{
	[PowerProviderControl(powerProviderType: typeof(IPowerProvider))]
	public class MyCommonPowerProviderControl : MyPowerProviderControl
	{
		private MyGuiControlLabel m_label;
		public MyCommonPowerProviderControl(MyCraftingController.PowerProvider powerProvider)
			: base(powerProvider)
		{
			Size = new Vector2(330f, 140f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

			// Children are stacked vertically and centered horizontally inside the panel padding.
			Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, Padding);

			m_label = new MyGuiControlLabel();
			m_label.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_TitleBar_Title"));
			UpdateLabel();

			Controls.Add(m_label);

			powerProvider.PowerStateChanged += PowerProvider_PowerStateChanged;
		}

		private void UpdateLabel()
		{
			if (m_powerProvider?.AvailablePower > 0)
				m_label.Text = MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_Powered);
			else
				m_label.Text = MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_NotPowered);
		}

		private void PowerProvider_PowerStateChanged()
		{
			UpdateLabel();
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			// The title width follows the current panel width at 70 percent, so it tracks every
			// resize.
			TitleFixedWidth = Size.X * 0.7f;
		}
	}
}
