/*
 * Mechanical source definition for a block windmill, with an optional maximum altitude delta and
 * power interpolation method.
 */
using VRage.Library.Utils;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BlockWindmillComponentDefinition : MyObjectBuilder_MechanicalSourceComponentDefinition
  {
    public float? MaxAltitudeDelta;
    public InterpolationMethod? PowerInterpolation;
  }
}
