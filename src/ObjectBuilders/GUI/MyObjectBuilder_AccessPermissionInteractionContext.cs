/*
 * Empty object builder for the access permission interaction context.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AccessPermissionInteractionContext : MyObjectBuilder_Base
  {
  }
}
