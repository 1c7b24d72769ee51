// Stand-in for the engine's VRage.Game: MySimpleObjectDraw, debug shape drawing calls that draw nothing.
using VRage.Utils;
using VRageMath;

namespace VRage.Game
{
    public enum MySimpleObjectRasterizer
    {
        Wireframe,
        Solid,
        SolidAndWireframe,
    }

    /// <summary>
    /// Each call draws nothing in this stub, unlike the engine, which adds the shape as transparent
    /// geometry.
    /// </summary>
    public static class MySimpleObjectDraw
    {
        public static void DrawTransparentBox(ref MatrixD worldMatrix, ref BoundingBoxD localBox, ref Color color, MySimpleObjectRasterizer rasterization, int wireDivideRatio, float lineWidth = 1f, MyStringId? faceMaterial = null, MyStringId? lineMaterial = null, bool onlyFrontFaces = false, int customViewProjection = -1, bool depthRead = true, MyStringId? onTopMaterial = null) { }

        public static void DrawTransparentCone(ref MatrixD worldMatrix, float radius, float height, ref Color color, int wireDivideRatio, MyStringId? faceMaterial = null) { }

        public static void DrawTransparentSphere(ref MatrixD worldMatrix, float radius, ref Color color, MySimpleObjectRasterizer rasterization = MySimpleObjectRasterizer.Solid, int wireDivideRatio = 20, MyStringId? faceMaterial = null, MyStringId? lineMaterial = null) { }
    }
}
