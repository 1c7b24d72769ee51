// Stand-in for the engine's VRage.Game.Components.Session: a session component that draws.
namespace VRage.Game.Components.Session
{
    public interface IDraw
    {
        void Draw();
    }
}
