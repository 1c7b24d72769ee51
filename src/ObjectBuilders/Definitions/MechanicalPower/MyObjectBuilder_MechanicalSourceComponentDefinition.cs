/*
 * Mechanical source definition with optional friction, maximum power output and rotation
 * direction.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSourceComponentDefinition : MyObjectBuilder_MechanicalComponentBaseDefinition
  {
    public int? Friction;
    public int? MaxPowerOutput;
    public MechanicalPowerRotationDirection? Rotation;

    /// <summary>
    /// The members take the values 0, 1 and 2, so Clockwise is the enum's default.
    /// </summary>
    public enum MechanicalPowerRotationDirection
    {
      Clockwise,
      Left,
      Right,
    }
  }
}
