/*
 * Breakable constraint attachment data with no extra fields; the mechanical and rope attachment
 * records derive from it.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BreakableConstraintAttachmentComponent : MyObjectBuilder_ConstraintAttachmentComponent
  {
  }
}
