/*
 * Decay data for floating objects, adding nothing to MyObjectBuilder_SimpleDecayComponent.
 */
using Medieval;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FloatingObjectDecayComponent : MyObjectBuilder_SimpleDecayComponent
  {
  }
}
