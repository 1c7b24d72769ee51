/*
 * Identifies a world chunk by grid position and level of detail, with equality, operators, hashing
 * and a nested comparer that all compare the same two fields, so that equal ids hash alike when
 * used as dictionary or set keys.
 */
using System;
using System.Collections.Generic;
using VRage.Collections;

namespace Medieval.World.Persistence
{
    public struct ChunkId {
        public readonly VRageMath.Vector3I Position;
        public readonly byte Lod;

        public ChunkId(VRageMath.Vector3I position, int lod) {
            Position = position;
            // The cast keeps only the low eight bits, so 256 is stored as 0 and equals a chunk
            // built with lod 0.
            Lod = (byte)lod;
        }

        public bool Equals(ChunkId other) {
            return Position.Equals(other.Position) &&
                   Lod == other.Lod;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            return obj is ChunkId && Equals((ChunkId)obj);
        }

        public override int GetHashCode() {
            // Multiplying by 397 before the XOR mixes the position hash so the lod changes more
            // than the lowest bits; this must stay identical to ChunkIdComparer.GetHashCode.
            return (Position.GetHashCode() * 397) ^ Lod.GetHashCode();
        }
        public static bool operator ==(ChunkId left, ChunkId right) {
            return left.Position == right.Position &&
                   left.Lod == right.Lod;
        }
        public static bool operator !=(ChunkId left, ChunkId right) 
        {
            return !(left == right);
        }

        public override string ToString() {
            // Lod 2 gives "2:" followed by the position's own text.
            return string.Format("{0}:{1}", Lod, Position);
        }

        [DefaultComparer]
        public static readonly IEqualityComparer<ChunkId> Comparer = new ChunkIdComparer();

        /// <summary>
        /// Compares through typed methods, so ChunkId values are not boxed the way they are through
        /// Equals(object).
        /// </summary>
        private sealed class ChunkIdComparer : IEqualityComparer<ChunkId> {
            public bool Equals(ChunkId x, ChunkId y) {
                return x.Position.Equals(y.Position) &&
                       x.Lod == y.Lod;
            }
            public int GetHashCode(ChunkId obj) {
                return (obj.Position.GetHashCode() * 397) ^ obj.Lod.GetHashCode();
            }
        }
    }
}
