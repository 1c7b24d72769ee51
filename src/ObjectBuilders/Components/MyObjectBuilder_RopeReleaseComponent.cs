/*
 * Rope attachment data for a release, holding a 2D Orientation vector and a float Threshold.
 */
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeReleaseComponent : MyObjectBuilder_MechanicalRopeAttachmentComponent
  {
    public Vector2 Orientation;
    public float Threshold;
  }
}
