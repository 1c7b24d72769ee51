// Stand-in for the engine's Sandbox.Game.GUI: GUI sounds; nothing is played, the last cue asked for is kept.
using Sandbox.Graphics.GUI;
using VRage.Audio;

namespace Sandbox.Game.GUI
{
    public enum MyGuiSounds
    {
        Click,
        HudCabin,
        HudClick,
        HudClose,
        HudItem,
        HudMouseClick,
        HudPause,
        HudPickItem,
        HudQuestlogPopup,
        HudTake,
        HudTakeItem,
        HudThrowStuff,
        MenuToggleClose,
    }

    public class MyGuiAudio
    {
        public static readonly MyGuiAudio Static = new MyGuiAudio();

        public static MyCueId LastCue { get; private set; }

        public static void PlaySound(MyGuiSounds sound) => LastCue = new MyCueId(sound.ToString());

        public static void PlaySound(MyCueId cue) => LastCue = cue;

        public void PlaySound(GuiSounds sound) => LastCue = new MyCueId(sound.ToString());
    }

    public static class MyGuiSoundManager
    {
        public static void PlaySound(GuiSounds sound) => MyGuiAudio.Static.PlaySound(sound);
    }
}
