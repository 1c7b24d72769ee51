/*
 * Empty object builder for the banner editor layer context; it adds no serialized fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Banner
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BannerEditorLayerContext : MyObjectBuilder_Base
  {
  }
}
