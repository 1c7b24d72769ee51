// Stand-in for the engine's VRage.Scene: a container that finds its objects by key.
namespace VRage.Scene
{
    public interface IMyObjectContainer<TKey, TObject>
    {
        bool TryGetObject(TKey key, out TObject instance);
    }
}
