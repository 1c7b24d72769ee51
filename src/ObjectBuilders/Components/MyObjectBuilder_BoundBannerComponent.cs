/*
 * Banner component data with no fields beyond its base banner record.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BoundBannerComponent : MyObjectBuilder_EntityBannerComponent
  {
  }
}
