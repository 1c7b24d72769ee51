// Stand-in for the engine's Sandbox.Game.SessionComponents: the hit reporting component, keeping the sound set for reported hits (nothing played).
using VRage.Utils;

namespace Sandbox.Game.SessionComponents
{
    public class MyHitReportingComponent
    {
        public static MyHitReportingComponent Static { get; set; } = new MyHitReportingComponent();

        public MyStringHash HitReportingSound;
    }
}
