// Stand-in for the engine's VRage.Scene: the mark of a component whose entity joins groups of a type.
namespace VRage.Scene
{
    public interface IMyGroupNodeComponent<TGroup> where TGroup : MyGroup
    {
    }
}
