// Stand-in for the engine's VRage.Scene: entity ids, allocated in sequence or built from an object type and a name.
using System.Threading;

namespace VRage.Scene
{
    public static class MyEntityIdentifier
    {
        public enum ObjectType : byte
        {
            Entity = 1,
        }

        private const int TypeShift = 56;
        private const long IdMask = (1L << TypeShift) - 1;
        private static long s_lastId;

        public static bool IndexingSuspended { get; set; }

        /// <summary>
        /// Empty in this stub; in the engine it sets up the calling thread's own entity lookup
        /// storage.
        /// </summary>
        public static void LazyInitPerThreadStorage(int capacity) { }

        public static long AllocateId(ObjectType type = ObjectType.Entity) => ConstructId(type, Interlocked.Increment(ref s_lastId));

        public static long ConstructId(ObjectType type, long id) => ((long)type << TypeShift) | (id & IdMask);

        public static long ConstructId(ObjectType type, string name)
        {
            ulong hash = 14695981039346656037UL;
            foreach (char c in name ?? "")
                hash = (hash ^ c) * 1099511628211UL;
            return ConstructId(type, (long)hash);
        }
    }
}
