// Stand-in for the engine's Sandbox.Game.Gui: the gameplay and credits screens, and where the audio statistics screen is registered.
using System;
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.Gui
{
    public class MyGuiScreenGamePlay : MyGuiScreenBase
    {
        public static MyGuiScreenGamePlay Static { get; set; }
        public static MyGuiScreenBase ActiveGameplayScreen { get; set; }

        public override string GetFriendlyName() => "MyGuiScreenGamePlay";

        public static void StartLoading(Action loadingAction, string customLoadingScreenImage = null) => loadingAction?.Invoke();
    }

    public class MyGuiScreenGameCredits : MyGuiScreenBase
    {
        public override string GetFriendlyName() => "MyGuiScreenGameCredits";
    }

    public static class MyDX9Gui
    {
        public static Type AudioStatistics { get; set; }
    }
}
