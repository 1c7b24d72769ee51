// Stand-in for the engine's VRage.Scene: the marker interface of scene object ids.
namespace VRage.Scene
{
    public interface IMyObjectIdentifier { }
}
