using Medieval.Definitions.Crafting;
using Sandbox.Gui.Controls;
using VRageMath;

namespace Medieval.GUI.Controls.Crafting
{
    /// <summary>
    /// A grid item for a crafting recipe, with a coloured overlay covering the given fraction of
    /// its width.
    /// </summary>
    public class MyRecipeGridItem : MyGrid.Item
    {
        public MyCraftingRecipeDefinition Recipe;

        public float OverlayProgress;

        public Color OverlayColor = Color.White;
    }
}
