// Stand-in for the engine's VRage.Meta: an attribute that names its key.
namespace VRage.Meta
{
    public interface IMyKeyAttribute<out TKey>
    {
        TKey Key { get; }
    }
}
