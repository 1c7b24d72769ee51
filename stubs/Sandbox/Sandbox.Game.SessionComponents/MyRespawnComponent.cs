// Stand-in for the engine's Sandbox.Game.SessionComponents: the respawn session component base, whose requests do nothing until a game overrides them.
using Sandbox.Game.Players;
using VRage.Session;

namespace Sandbox.Game.SessionComponents
{
    public abstract class MyRespawnComponent : MySessionComponent
    {
        public virtual void RequestRespawnInSelectedLocation()
        {
        }

        public virtual void RequestRespawn(MyPlayer player)
        {
        }
    }
}
