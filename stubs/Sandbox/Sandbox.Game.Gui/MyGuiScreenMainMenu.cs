// Stand-in for the engine's Sandbox.Game.Gui: the gameplay, main menu and credits screens; the main menu is made by the game's callback and put on the screen stack.
using System;
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.Gui
{
    public class MyGuiScreenGamePlay : MyGuiScreenBase
    {
        public static MyGuiScreenGamePlay Static { get; set; }
        public static MyGuiScreenBase ActiveGameplayScreen { get; set; }

        public override string GetFriendlyName() => "MyGuiScreenGamePlay";

        public static void StartLoading(Action loadingAction) => loadingAction?.Invoke();
    }

    public class MyGuiScreenGameCredits : MyGuiScreenBase
    {
        public override string GetFriendlyName() => "MyGuiScreenGameCredits";
    }

    public static class MyGuiScreenMainMenu
    {
        public delegate MyGuiScreenBase CreateNewMainMenu(bool pauseGame);

        public delegate void CheckResetSettings();

        public static CreateNewMainMenu CreateNewMainMenuCallback { get; set; }
        public static CheckResetSettings CheckResetSettingsCallback { get; set; }

        public static MyGuiScreenBase AddMainMenu(bool pauseGame = false)
        {
            CheckResetSettingsCallback?.Invoke();
            var menu = CreateNewMainMenuCallback?.Invoke(pauseGame);
            if (menu != null)
                MyGuiSandbox.AddScreen(menu);
            return menu;
        }
    }

    public static class MyDX9Gui
    {
        public static Type AudioStatistics { get; set; }
    }
}
