// Stand-in for the engine's Sandbox.Game.GUI: the main menu, made by the game's callback and put on the screen stack.
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.GUI
{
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
}
