/*
 * Rope attachment data for a drum, with a minimum wind length and a maximum unwind length; the
 * lockable drum record extends it.
 */
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeDrumComponent : MyObjectBuilder_MechanicalRopeAttachmentComponent
  {
    public float MinWindLength;
    public float MaxUnwindLength;
  }
}
