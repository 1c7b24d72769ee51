/*
 * Empty object builder for the rope release context, with no fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Contexts
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeReleaseContext : MyObjectBuilder_Base
  {
  }
}
