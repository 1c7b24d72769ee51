// Stand-in for the engine's VRage.Components.Interfaces: damage information and the damage receiver interface.
using VRage.Game;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace VRage.Components.Interfaces
{
    public delegate void DamageTakenDelegate(MyDamageInformation damageInformation);

    public struct MyDamageInformation
    {
        public float Amount;
        public MyStringHash Type;
        public MyEntity Attacker;
        public MyHitInfo? HitInfo;
        public MyEntity DamagedEntity;

        public MyDamageInformation(float amount, MyStringHash type, MyEntity attacker = null, MyHitInfo? hitInfo = null)
        {
            Amount = amount;
            Type = type;
            Attacker = attacker;
            HitInfo = hitInfo;
        }
    }

    public interface IMyDamageReceiver
    {
        event DamageTakenDelegate DamageTaken;

        bool DoDamage(MyDamageInformation damageInformation);
    }
}
