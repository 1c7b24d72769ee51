// Stand-in for the engine's VRage.Utils: interned string ids (MyStringId, MyStringHash) and small helpers.
using System;
using System.Collections.Generic;

namespace VRage.Utils
{
    internal sealed class MyStringTable
    {
        private readonly Dictionary<string, int> m_ids = new Dictionary<string, int>();
        private readonly List<string> m_strings = new List<string> { string.Empty };

        public MyStringTable() => m_ids.Add(string.Empty, 0);

        public int GetOrCompute(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;
            lock (this)
            {
                if (!m_ids.TryGetValue(str, out var id))
                {
                    id = m_strings.Count;
                    m_strings.Add(str);
                    m_ids.Add(str, id);
                }
                return id;
            }
        }

        public bool TryGet(string str, out int id)
        {
            if (string.IsNullOrEmpty(str))
            {
                id = 0;
                return true;
            }
            lock (this)
                return m_ids.TryGetValue(str, out id);
        }

        public string Get(int id)
        {
            lock (this)
                return id >= 0 && id < m_strings.Count ? m_strings[id] : string.Empty;
        }
    }

    public struct MyStringId : IEquatable<MyStringId>
    {
        private static readonly MyStringTable Table = new MyStringTable();
        public static readonly MyStringId NullOrEmpty = default;
        public static readonly IdComparerType Comparer = new IdComparerType();

        private readonly int m_id;

        private MyStringId(int id) => m_id = id;

        public int Id => m_id;
        public string String => Table.Get(m_id);

        public static MyStringId GetOrCompute(string str) => new MyStringId(Table.GetOrCompute(str));

        public static bool TryGet(string str, out MyStringId id)
        {
            var found = Table.TryGet(str, out var value);
            id = new MyStringId(value);
            return found;
        }

        public bool Equals(MyStringId other) => m_id == other.m_id;
        public override bool Equals(object obj) => obj is MyStringId other && Equals(other);
        public override int GetHashCode() => m_id;
        public override string ToString() => String;
        public static bool operator ==(MyStringId a, MyStringId b) => a.m_id == b.m_id;
        public static bool operator !=(MyStringId a, MyStringId b) => a.m_id != b.m_id;

        public sealed class IdComparerType : IEqualityComparer<MyStringId>, IComparer<MyStringId>
        {
            public bool Equals(MyStringId x, MyStringId y) => x.m_id == y.m_id;
            public int GetHashCode(MyStringId obj) => obj.m_id;
            public int Compare(MyStringId x, MyStringId y) => x.m_id.CompareTo(y.m_id);
        }
    }

    public struct MyStringHash : IEquatable<MyStringHash>, IComparable<MyStringHash>
    {
        private static readonly MyStringTable Table = new MyStringTable();
        public static readonly MyStringHash NullOrEmpty = default;
        public static readonly HashComparerType Comparer = new HashComparerType();

        private readonly int m_hash;

        private MyStringHash(int hash) => m_hash = hash;

        public string String => Table.Get(m_hash);

        /// <summary>
        /// In this stub the value is the string's index in the table, in order of first use, rather
        /// than a hash computed from its text as in the engine; values therefore differ from the
        /// engine's and depend on which strings were seen first.
        /// </summary>
        public static MyStringHash GetOrCompute(string str) => new MyStringHash(Table.GetOrCompute(str));

        public static bool TryGet(string str, out MyStringHash id)
        {
            var found = Table.TryGet(str, out var value);
            id = new MyStringHash(value);
            return found;
        }

        public static MyStringHash TryGet(string str) => TryGet(str, out var id) ? id : NullOrEmpty;

        public static MyStringHash TryGet(int hash) => Table.Get(hash).Length > 0 ? new MyStringHash(hash) : NullOrEmpty;

        public static explicit operator int(MyStringHash hash) => hash.m_hash;

        public bool Equals(MyStringHash other) => m_hash == other.m_hash;
        public override bool Equals(object obj) => obj is MyStringHash other && Equals(other);
        public override int GetHashCode() => m_hash;
        public int CompareTo(MyStringHash other) => m_hash.CompareTo(other.m_hash);
        public override string ToString() => String;
        public static bool operator ==(MyStringHash a, MyStringHash b) => a.m_hash == b.m_hash;
        public static bool operator !=(MyStringHash a, MyStringHash b) => a.m_hash != b.m_hash;

        public sealed class HashComparerType : IEqualityComparer<MyStringHash>, IComparer<MyStringHash>
        {
            public bool Equals(MyStringHash x, MyStringHash y) => x.m_hash == y.m_hash;
            public int GetHashCode(MyStringHash obj) => obj.m_hash;
            public int Compare(MyStringHash x, MyStringHash y) => x.m_hash.CompareTo(y.m_hash);
        }
    }
}
