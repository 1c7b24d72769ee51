// Stand-in for the engine's VRage.Game: MyTransparentGeometry, billboard drawing calls that draw nothing.
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace VRage.Game
{
    /// <summary>
    /// Both overloads draw nothing here, unlike the engine, which queues a line billboard.
    /// </summary>
    public static class MyTransparentGeometry
    {
        public static void AddLineBillboard(MyStringId material, Vector4 color, Vector3D origin, Vector3 directionNormalized, float length, float thickness, MyBillboard.BlendTypeEnum blendType = MyBillboard.BlendTypeEnum.Standard) { }

        public static void AddLineBillboard(MyStringId material, Vector4 color, Vector3D origin, uint renderObjectId, ref MatrixD worldToLocal, Vector3 directionNormalized, float length, float thickness, Vector2 uvSize, Vector2 uvOffset, MyBillboard.BlendTypeEnum blendType = MyBillboard.BlendTypeEnum.Standard) { }
    }
}
