// Stand-in for the engine's Sandbox.Game.Gui: the HUD's state (notifications, minimal HUD, voice chat indicator); nothing is drawn.
namespace Sandbox.Game.Gui
{
    public class MyHudVoiceChat
    {
        public bool Visible { get; private set; }

        public void Show() => Visible = true;

        public void Hide() => Visible = false;
    }

    public static class MyHud
    {
        public static readonly MyHudNotifications Notifications = new MyHudNotifications();
        public static readonly MyHudVoiceChat VoiceChat = new MyHudVoiceChat();
        public static bool MinimalHud;
        public static bool RotatingWheelVisible;
        public static bool IsBuildMode;

        public static void ReloadTexts() { }
    }
}
