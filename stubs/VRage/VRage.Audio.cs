// Stand-in for the engine's VRage.Audio: MyCueId, the name of a sound cue.
using VRage.Utils;

namespace VRage.Audio
{
    public struct MyCueId
    {
        public MyStringHash Hash;

        public MyCueId(MyStringHash hash) { Hash = hash; }

        public MyCueId(string name) { Hash = MyStringHash.GetOrCompute(name); }

        public bool IsNull => Hash == MyStringHash.NullOrEmpty;

        public static bool operator ==(MyCueId a, MyCueId b) => a.Hash == b.Hash;

        public static bool operator !=(MyCueId a, MyCueId b) => a.Hash != b.Hash;

        public override bool Equals(object obj) => obj is MyCueId other && other.Hash == Hash;

        public override int GetHashCode() => Hash.GetHashCode();

        public override string ToString() => Hash.ToString();
    }
}
