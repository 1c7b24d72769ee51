/*
 * Reuses the simple decay settings unchanged, under its own builder type for floating objects.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FloatingObjectDecayComponentDefinition : MyObjectBuilder_SimpleDecayComponentDefinition
  {
  }
}
