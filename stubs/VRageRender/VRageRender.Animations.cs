// Stand-in for the engine's VRageRender.Animations: the ids of the animation actions and variables the game triggers.
using VRage.Utils;

namespace VRageRender.Animations
{
    public static class MyAnimationVariableStorageHints
    {
        public static readonly MyStringId StrIdActionReload = MyStringId.GetOrCompute("reload");
        public static readonly MyStringId StrIdActionShoot = MyStringId.GetOrCompute("shoot");
    }
}
