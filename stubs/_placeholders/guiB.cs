// Placeholders of part "guiB" for types owned by other parts; the lead deletes this folder.
using VRageMath;

namespace VRageRender
{
    public enum LineObjectUvLayout { Repeated }
}

namespace VRageRender.Messages
{
    public class MyRenderMessageDebugDrawLine3DBatch
    {
        public MatrixD WorldMatrix;
    }

    public class MyRenderMessageDebugDrawTriangles
    {
        public MatrixD WorldMatrix;
    }
}
