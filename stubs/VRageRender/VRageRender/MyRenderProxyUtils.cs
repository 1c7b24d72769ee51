// Stand-in for the engine's VRageRender: window resolutions fit to an adapter (every mode fits).
using Sandbox.Engine.Platform.VideoMode;
using VRageMath;

namespace VRageRender
{
    public static class MyRenderProxyUtils
    {
        public static Vector2I GetFixedWindowResolution(Vector2I resolution, MyAdapterInfo adapter) => resolution;
    }
}
