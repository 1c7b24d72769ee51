/*
 * Phantom data for an effect, adding no fields to its base.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PhantomEffectComponent : MyObjectBuilder_PhantomComponent
  {
  }
}
