/*
 * Base panel for showing one crafting power provider, using the provider's name as a green title
 * on a panel 330 by 200 pixels, converted to normalized GUI units.
 */
using Medieval.Entities.Components.Crafting;
using Sandbox.Game.GUI.Controls;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using VRage;
using VRageMath;

namespace Medieval.GUI.Ingame.Crafting
{
    public abstract class MyPowerProviderControl : MyDecoratedPanel
    {
        /// <summary>
        /// Derived controls read the provider's details from this field.
        /// </summary>
        protected MyCraftingController.PowerProvider m_powerProvider;

        public MyPowerProviderControl(MyCraftingController.PowerProvider powerProvider) : base(PanelStyle.Default)
        {
            m_powerProvider = powerProvider;
            Title = m_powerProvider.ProviderName;
            TitleColor = Color.Green;
            Size = new Vector2(330f, 200f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
    }
}
