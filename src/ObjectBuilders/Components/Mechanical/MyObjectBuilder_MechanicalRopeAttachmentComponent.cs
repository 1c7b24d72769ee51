/*
 * Breakable attachment data record for ropes; the rope drum and rope release records derive from
 * it.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalRopeAttachmentComponent : MyObjectBuilder_BreakableConstraintAttachmentComponent
  {
  }
}
