/*
 * Rope drum data extended with an UnwoundLength float and a Locked flag.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LockableRopeDrumComponent : MyObjectBuilder_RopeDrumComponent
  {
    public float UnwoundLength;
    public bool Locked;
  }
}
