// Stand-in for the engine's Sandbox.Game.Screens.Helpers: MyNewsManager and MyWikiMarkupParser; offline there are no news and the latest version is this build's, and news text is appended as plain text.
using System;
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Game.News;

namespace Sandbox.Game.Screens.Helpers
{
    public class MyNewsManager
    {
        public static MyNewsManager Static { get; } = new MyNewsManager();

        public event Action<bool> OnNewsUpdated;

        public MyNews News { get; private set; } = new MyNews();
        public Version LatestVersion { get; private set; } = MyFinalBuildConstants.GAME_VERSION;
        public int NumberOfEntries => News.Entries.Count;

        public void RefreshNews() => OnNewsUpdated?.Invoke(NumberOfEntries > 0);
    }

    public static class MyWikiMarkupParser
    {
        public static void ParseText(string text, ref MyGuiControlMultilineText label) => label.AppendText(text ?? string.Empty);
    }
}
