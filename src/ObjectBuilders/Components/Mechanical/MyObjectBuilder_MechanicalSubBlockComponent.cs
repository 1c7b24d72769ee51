/*
 * Constraint attachment data that keeps a list of Compat pairs, each joining a Dummy name to a
 * cube block's sub-block id.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSubBlockComponent : MyObjectBuilder_ConstraintAttachmentComponent
  {
    /// <summary>
    /// Initialized on construction, so a new instance has an empty list rather than null.
    /// </summary>
    public List<Compat> CompatList = new List<Compat>();

    public struct Compat
    {
      public string Dummy;
      public MyObjectBuilder_CubeBlock.MySubBlockId SubBlock;

      public Compat(string dummy, MyObjectBuilder_CubeBlock.MySubBlockId subBlock)
      {
        Dummy = dummy;
        SubBlock = subBlock;
      }
    }
  }
}
