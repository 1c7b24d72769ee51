// Placeholders of part "sesA" for types owned by other parts (signatures as on branch entA); the lead deletes this folder.
using System;

namespace VRage.Game
{
    public class MyChatChannelDefinition : MyDefinitionBase { }
}


namespace Sandbox.Graphics.GUI
{
    public abstract class MyGuiScreenBase { }

    public static class MyScreenManager
    {
        public static void AddScreen(MyGuiScreenBase screen) { }
        public static void Update() { }
    }
}

namespace Sandbox.Game.GUI
{
    public static class MyGuiScreenMainMenu
    {
        public delegate Sandbox.Graphics.GUI.MyGuiScreenBase CreateNewMainMenu(bool pauseGame);
        public delegate void CheckResetSettings();

        public static CreateNewMainMenu CreateNewMainMenuCallback;
        public static CheckResetSettings CheckResetSettingsCallback;
    }
}
