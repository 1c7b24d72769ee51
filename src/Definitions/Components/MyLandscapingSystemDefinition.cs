/*
 * Loads the landscaping system settings from its builder: triangle inflate and padding, the rope
 * definition the system accepts, and the preview color, ranges, offset, highlight thickness and
 * fade length. Numeric values are clamped to zero or above. Invalid values leave the existing
 * field value in place. The class declares a dependency on rope constraint definitions, and a rope
 * that cannot be found stops initialization with an exception.
 */
using Medieval.Definitions.Physics;
using Medieval.ObjectBuilders.Definitions.Components;
using System;
using System.Linq;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_LandscapingSystemDefinition), null)]
  [MyDependency(typeof(MyRopeConstraintDefinition))]
  public class MyLandscapingSystemDefinition : MyEntityComponentDefinition
  {
    public Single TriangleInflate = 1.0f;
    public Single TrianglePadding = 0.25f;

    public MyRopeConstraintDefinition ValidRope;

    public Color PreviewColor;
    public Single PreviewRange;
    public Single PreviewFadeRange;
    public Single PreviewRangeDiff;
    public Single PreviewOffset;
    public Int32 PreviewFadeFrames;
    public float PreviewHighlightThickness;

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      var system = (MyObjectBuilder_LandscapingSystemDefinition)builder;

      // NaN or infinite input keeps the field default of 1.0 for inflate and 0.25 for padding
      // instead of overwriting it.
      if (!Single.IsNaN(system.TriangleInflate) && !Single.IsInfinity(system.TriangleInflate))
        TriangleInflate = Math.Max(system.TriangleInflate, 0f);

      if (!Single.IsNaN(system.TrianglePadding) && !Single.IsInfinity(system.TrianglePadding))
        TrianglePadding = Math.Max(system.TrianglePadding, 0f);

      if (!MyDefinitionManager.TryGet<MyRopeConstraintDefinition>(system.ValidRope, out ValidRope))
        throw new MyDefinitionException("Could not find rope definition {0}. Landscaping system requires a valid definition.", system.ValidRope);

      if (system.PreviewColor.HasValue)
        PreviewColor = system.PreviewColor.Value;

      if (MathHelper.IsValid(system.PreviewRange))
        PreviewRange = Math.Max(system.PreviewRange, 0f);
      if (MathHelper.IsValid(system.PreviewFadeRange))
        PreviewFadeRange = Math.Max(system.PreviewFadeRange, 0f);
      if (MathHelper.IsValid(system.PreviewOffset))
        PreviewOffset = Math.Max(system.PreviewOffset, 0f);
      if (MathHelper.IsValid(system.PreviewHighlightThickness))
        PreviewHighlightThickness = Math.Max(system.PreviewHighlightThickness, 0f);


      // Computed after clamping, so a range of 20 and a fade range of 5 give 15. The result is
      // negative if the fade range exceeds the range.
      PreviewRangeDiff = PreviewRange - PreviewFadeRange;

      PreviewFadeFrames = Math.Max(system.PreviewFadeFrames, 0);
    }
  }
}
