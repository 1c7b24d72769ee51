// Placeholders of part "entB2" for types owned by other parts; the lead deletes this folder.
namespace VRage.Game.Models
{
    public class MyIntersectionResult
    {
    }

    public struct MyIntersectionResultLineTriangleEx
    {
        public VRageMath.Vector3D IntersectionPointInWorldSpace;
        public VRageMath.Vector3 NormalInWorldSpace;
    }
}

namespace VRage.Scene
{
    public readonly struct SceneObjectTypeId
    {
        public static readonly SceneObjectTypeId Entity = new SceneObjectTypeId(0);

        public readonly int Value;

        public SceneObjectTypeId(int value) { Value = value; }
    }
}
