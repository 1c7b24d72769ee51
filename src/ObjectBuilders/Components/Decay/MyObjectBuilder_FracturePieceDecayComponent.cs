/*
 * Object builder for fracture piece decay that adds nothing to the simple decay component.
 */
using Medieval;
using ObjectBuilders.Components;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components.Decay
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FracturePieceDecayComponent : MyObjectBuilder_SimpleDecayComponent
  {
  }
}
