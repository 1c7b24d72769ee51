/*
 * Session component data saving a list of views, each with an integer Id, a viewer entity, a
 * position, a bounding range and per-LOD range values.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRageMath;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InfiniteWorldPersistence : MyObjectBuilder_SessionComponent
  {
    public List<View> Views = new List<View>();

    public struct View
    {
      public int Id;
      public EntityId Viewer;
      public Vector3D Position;
      public BoundingBoxD Range;
      public double[] PerLodRanges;
    }
  }
}
