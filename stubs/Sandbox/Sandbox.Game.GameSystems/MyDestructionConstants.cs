// Stand-in for the engine's Sandbox.Game.GameSystems: grid damage from a physics contact (none, as no contacts are simulated).
using VRage.Components.Interfaces;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Physics;

namespace Sandbox.Game.GameSystems
{
    public static class MyDestructionConstants
    {
        public static bool TryCalculateGridDamageInfo(ref MyPhysics.MyContactPointEvent e, ref readonly DamageSettings settings, MyEntity entity, ref MyDamageInformation info) => false;
    }
}
