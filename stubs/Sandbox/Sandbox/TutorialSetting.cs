// Stand-in for the engine's Sandbox: TutorialSetting, how the tutorial is shown.
namespace Sandbox
{
    public enum TutorialSetting
    {
        Once,
        Always,
        Ask,
        Never,
        Show,
        Complete,
        Dialogs,
        Hints,
        All,
        Disabled,
        Reset,
    }
}
