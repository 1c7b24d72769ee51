// Stand-in for the engine's VRageRender: how a line-based object lays its texture along its length.
namespace VRageRender
{
    public enum LineObjectUvLayout
    {
        Linear,
        Repeated,
        Stretch,
    }
}
