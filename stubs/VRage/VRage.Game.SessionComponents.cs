// Stand-in for the engine's VRage.Game.SessionComponents: the animation system keeps the entity picked for debugging.
using VRage.Game.Entity;

namespace VRage.Game.SessionComponents
{
    public class MySessionComponentAnimationSystem
    {
        public static MySessionComponentAnimationSystem Static { get; } = new MySessionComponentAnimationSystem();

        public MyEntity EntitySelectedForDebug { get; set; }
    }
}
