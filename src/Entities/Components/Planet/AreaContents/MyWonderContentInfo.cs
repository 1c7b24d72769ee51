/*
 * Data record linking an area and a related entity to a world position and map texture.
 */
using VRage.Serialization;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Planet.AreaContents
{
    public struct MyWonderContentInfo
    {
        public long AreaId;
        public long RelatedEntityId;
        public Vector3D WorldPosition;
        public MyStringHash MapLayerTexture;
    }
}
