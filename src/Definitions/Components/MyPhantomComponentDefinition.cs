/*
 * Describes a detector volume for a phantom component: an offset, a size, and a sphere or box
 * shape. Each one falls back to a built-in default when the builder leaves it unset.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using System;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_PhantomComponentDefinition), null)]
  public class MyPhantomComponentDefinition : VRage.Game.MyMultiComponentDefinition
  {
    public enum Shape
    {
      Sphere,
      Box
    }

    public Vector3 DetectorOffset { get; private set; }
    public Single DetectorSize { get; private set; }
    public Shape DetectorShape { get; private set; }

    protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      // The as-cast yields null for a builder of another type, and the property reads below would
      // then throw.
      var phantom = builder as MyObjectBuilder_PhantomComponentDefinition;

      DetectorOffset = Vector3.Zero;
      if (phantom.DetectorOffset.HasValue)
        DetectorOffset = phantom.DetectorOffset.Value;

      DetectorSize = 2.5f;
      if (phantom.DetectorSize.HasValue)
        DetectorSize = phantom.DetectorSize.Value;

      DetectorShape = Shape.Sphere;
      if (phantom.DetectorShape.HasValue)
        DetectorShape = phantom.DetectorShape.Value;
    }
  }
}
