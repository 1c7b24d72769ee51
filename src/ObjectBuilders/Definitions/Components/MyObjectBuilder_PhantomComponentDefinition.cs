/*
 * Phantom component definition with an optional detector offset, size and shape. Each stays null
 * when omitted, and the shape type is the Shape enum nested in MyPhantomComponentDefinition.
 */
using Medieval.Definitions.Components;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PhantomComponentDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public Vector3? DetectorOffset;
    public float? DetectorSize;
    public MyPhantomComponentDefinition.Shape? DetectorShape;
  }
}
