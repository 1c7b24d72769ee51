// Stand-in for the engine's VRage.Game: the kinds of damage, each an interned name.
using VRage.Utils;

namespace VRage.Game
{
    public struct MyDamageType
    {
        public static readonly MyDamageType Unknown = new MyDamageType("Unknown");
        public static readonly MyDamageType Weapon = new MyDamageType("Weapon");
        public static readonly MyDamageType Bullet = new MyDamageType("Bullet");
        public static readonly MyDamageType Bolt = new MyDamageType("Bolt");
        public static readonly MyDamageType Asphyxia = new MyDamageType("Asphyxia");

        public readonly MyStringHash Id;

        public MyDamageType(string name) => Id = MyStringHash.GetOrCompute(name);

        private MyDamageType(MyStringHash id) => Id = id;

        public static implicit operator MyStringHash(MyDamageType type) => type.Id;
        public static implicit operator MyDamageType(MyStringHash id) => new MyDamageType(id);

        public override string ToString() => Id.String;
    }
}
