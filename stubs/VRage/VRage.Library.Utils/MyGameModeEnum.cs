// Stand-in for the engine's VRage.Library.Utils: the game mode of a session.
namespace VRage.Library.Utils
{
    public enum MyGameModeEnum
    {
        Creative,
        Survival,
    }
}
