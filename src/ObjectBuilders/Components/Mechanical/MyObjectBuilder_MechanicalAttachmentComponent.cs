/*
 * Breakable constraint attachment data that also stores a Dummy name and the EntityComponentId of
 * a Parent.
 */
using VRage.Game.Components;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalAttachmentComponent : MyObjectBuilder_BreakableConstraintAttachmentComponent
  {
    public string Dummy;
    public EntityComponentId Parent;
  }
}
