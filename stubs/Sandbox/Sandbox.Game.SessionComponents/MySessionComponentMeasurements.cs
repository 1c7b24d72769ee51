// Stand-in for the engine's Sandbox.Game.SessionComponents: the measurements component, which reports the gameplay end data to the analytics trackers when the session unloads.
using System.Collections.Generic;
using Sandbox.Engine.Analytics;
using VRage.Game.Components;

namespace Sandbox.Game.SessionComponents
{
    public class MySessionComponentMeasurements : MySessionComponentBase
    {
        protected override void UnloadData()
        {
            base.UnloadData();
            MyAnalyticsHelper.ReportEvent("gameplay_end", GetGameplayEndData());
        }

        public virtual Dictionary<string, object> GetGameplayEndData()
            => new Dictionary<string, object> { ["play_time"] = Session?.ElapsedPlayTime.TotalSeconds ?? 0 };
    }
}
