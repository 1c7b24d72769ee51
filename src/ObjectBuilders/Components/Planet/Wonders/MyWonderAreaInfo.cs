/*
 * Serializable data that pairs an area id with the list of wonders placed in that area. Each
 * wonder records a map layer texture, a related entity id and a world position.
 */
using System.Collections.Generic;
using VRageMath;

namespace Medieval.ObjectBuilders.Components.Planet.Wonders
{
  public class MyWonderAreaInfo
  {
    public long AreaId;
    public List<MyWonderContentSerializedInfo> Wonders;
  }

  public struct MyWonderContentSerializedInfo
  {
    public string MapLayerTexture;
    public long RelatedEntityId;
    public Vector3D WorldPosition;
  }
}
