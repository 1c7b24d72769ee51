// Stand-in for the engine's Sandbox.Game.Screens.Helpers: MyNewsManager, which has no news to fetch offline and reports that none is available.
using System;
using VRage.Game.News;

namespace Sandbox.Game.Screens.Helpers
{
    public class MyNewsManager
    {
        public static MyNewsManager Static { get; } = new MyNewsManager();

        public event Action<bool> OnNewsUpdated;

        public MyNews News { get; } = new MyNews();

        public Version LatestVersion { get; set; } = VRage.Game.MyFinalBuildConstants.GAME_VERSION;

        public int NumberOfEntries => News.Entries.Count;

        public void RefreshNews() => OnNewsUpdated?.Invoke(NumberOfEntries > 0);
    }
}
