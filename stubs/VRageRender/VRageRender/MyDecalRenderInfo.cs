// Stand-in for the engine's VRageRender: where and how a decal is placed.
using System;
using VRage.Utils;
using VRageMath;

namespace VRageRender
{
    [Flags]
    public enum MyDecalFlags
    {
        None = 0,
        IgnoreDepth = 1,
    }

    public struct MyDecalRenderInfo
    {
        public MyDecalFlags Flags;
        public Vector3D Position;
        public Vector3 Normal;
        public Vector3D Forward;
        public uint RenderObjectId;
        public MyStringHash? Material;
    }
}
