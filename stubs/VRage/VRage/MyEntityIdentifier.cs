// Stand-in for the engine's VRage: MyEntityIdentifier, hands out scene ids and builds ids from a type and a name.
using System;
using VRage.Scene;

namespace VRage
{
    public static class MyEntityIdentifier
    {
        public enum ObjectType : byte
        {
            Entity,
        }

        [ThreadStatic]
        public static bool IndexingSuspended;

        public static long AllocateId() => MyScene.AllocateId().Value;

        public static long ConstructId(ObjectType type, string name)
        {
            ulong hash = 14695981039346656037UL;
            foreach (char c in name)
                hash = (hash ^ c) * 1099511628211UL;
            return (long)(((ulong)type << 56) | (hash & 0x00FFFFFFFFFFFFFFUL));
        }

        public static void LazyInitPerThreadStorage(int capacity)
        {
        }
    }
}
