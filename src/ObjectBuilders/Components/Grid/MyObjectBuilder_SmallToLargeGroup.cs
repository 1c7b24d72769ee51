/*
 * Group data record deriving from MyObjectBuilder_Group, with no fields of its own.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SmallToLargeGroup : MyObjectBuilder_Group
  {
  }
}
