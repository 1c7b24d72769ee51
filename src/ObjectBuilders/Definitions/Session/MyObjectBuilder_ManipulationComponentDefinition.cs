/*
 * Tuning for dragging and holding objects: drag acceleration, length, strength and velocity, hold
 * distances and height, rotation speed, and mass and radius limits on what is held. All values are
 * nullable, so omitted ones stay null.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ManipulationComponentDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public float? MaximumDragAcceleration;
    public float? MaximumDragLength;
    public float? BaseDragStrength;
    public float? DragStrengthMultiplier;
    public float? MaximumDragVelocity;
    public float? HoldHeightFactor;
    public float? DistanceAdjustSpeed;
    public float? RotationSpeed;
    public float? MaximumHoldDistance;
    public float? MinimumHoldDistance;
    public float? MaximumHeldMass;
    public float? MaximumHeldVolumeRadius;
  }
}
