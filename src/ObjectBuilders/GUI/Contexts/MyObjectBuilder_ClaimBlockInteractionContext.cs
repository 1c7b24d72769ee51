/*
 * Empty object builder for the claim block interaction context, with no fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GUI.Contexts
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ClaimBlockInteractionContext : MyObjectBuilder_Base
  {
  }
}
