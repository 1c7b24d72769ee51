// Stand-in for the engine's VRage.Entity.EntityComponents: the entity stance component (plain).
using VRage.Game.Components;

namespace VRage.Entity.EntityComponents
{
    public class MyEntityStanceComponent : MyEntityComponent
    {
        public void ResetCombatStance()
        {
        }
    }
}
