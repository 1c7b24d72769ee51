/*
 * Planet map layer with a selection image name and non-nullable selection and highlight colors.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CurrentMapSelectionLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public string SelectionImage;
    public Color SelectionColor;
    public Color HighlightColor;
  }
}
