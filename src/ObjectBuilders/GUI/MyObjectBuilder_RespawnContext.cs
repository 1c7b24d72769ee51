/*
 * Empty object builder for the respawn context, with no fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RespawnContext : MyObjectBuilder_Base
  {
  }
}
