// Placeholders for part "defs": minimal core types (deleted by the lead on merge).
using System;
using System.Collections.Generic;

namespace VRage.Utils
{
    public struct MyStringHash : IEquatable<MyStringHash>
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly List<string> s_strings = new List<string> { "" };
        private readonly int m_id;
        private MyStringHash(int id) { m_id = id; }
        public static readonly MyStringHash NullOrEmpty = default;
        public string String => s_strings[m_id];
        public static MyStringHash GetOrCompute(string s)
        {
            if (string.IsNullOrEmpty(s)) return NullOrEmpty;
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(s, out var id)) { id = s_strings.Count; s_strings.Add(s); s_ids[s] = id; }
                return new MyStringHash(id);
            }
        }
        public static bool TryGet(string s, out MyStringHash h) { h = GetOrCompute(s); return true; }
        public bool Equals(MyStringHash o) => m_id == o.m_id;
        public override bool Equals(object o) => o is MyStringHash h && Equals(h);
        public override int GetHashCode() => m_id;
        public override string ToString() => String;
        public static bool operator ==(MyStringHash a, MyStringHash b) => a.m_id == b.m_id;
        public static bool operator !=(MyStringHash a, MyStringHash b) => a.m_id != b.m_id;
    }

    public struct MyStringId
    {
        private readonly MyStringHash m_h;
        private MyStringId(MyStringHash h) { m_h = h; }
        public static readonly MyStringId NullOrEmpty = default;
        public string String => m_h.String;
        public int Id => m_h.GetHashCode();
        public static MyStringId GetOrCompute(string s) => new MyStringId(MyStringHash.GetOrCompute(s));
        public static bool TryGet(string s, out MyStringId id) { id = GetOrCompute(s); return true; }
        public override bool Equals(object o) => o is MyStringId h && h.m_h == m_h;
        public override int GetHashCode() => m_h.GetHashCode();
        public override string ToString() => String;
        public static bool operator ==(MyStringId a, MyStringId b) => a.m_h == b.m_h;
        public static bool operator !=(MyStringId a, MyStringId b) => a.m_h != b.m_h;
    }
}

namespace VRage.Logging
{
    public class NamedLogger
    {
        public NamedLogger(string name) { }
        public void Error(string message) { }
        public void Warning(string message) { }
        public void Info(string message) { }
    }
}

namespace VRage.ObjectBuilder
{
    public struct MyObjectBuilderType
    {
        private readonly Type m_type;
        public MyObjectBuilderType(Type type) { m_type = type; }
        public bool IsNull => m_type == null;
        public static implicit operator MyObjectBuilderType(Type t) => new MyObjectBuilderType(t);
        public static implicit operator Type(MyObjectBuilderType t) => t.m_type;
        public static bool operator ==(MyObjectBuilderType a, MyObjectBuilderType b) => a.m_type == b.m_type;
        public static bool operator !=(MyObjectBuilderType a, MyObjectBuilderType b) => a.m_type != b.m_type;
        public override bool Equals(object o) => o is MyObjectBuilderType t && t.m_type == m_type;
        public override int GetHashCode() => m_type?.GetHashCode() ?? 0;
        public override string ToString() => m_type?.Name;
    }
}

namespace VRage.ObjectBuilders
{
    using VRage.ObjectBuilder;
    using VRage.Utils;

    public abstract class MyObjectBuilder_Base
    {
        public MyStringHash SubtypeId;
        public string SubtypeName { get => SubtypeId.String; set => SubtypeId = MyStringHash.GetOrCompute(value); }
        public MyObjectBuilderType TypeId => GetType();
        public virtual MyObjectBuilder_Base Clone() => (MyObjectBuilder_Base)MemberwiseClone();
    }

    public struct SerializableDefinitionId
    {
        public MyObjectBuilderType TypeId;
        public string SubtypeName;
        public SerializableDefinitionId(MyObjectBuilderType type, string subtype) { TypeId = type; SubtypeName = subtype; }
        public bool IsNull() => TypeId.IsNull;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyObjectBuilderDefinitionAttribute : Attribute
    {
        public MyObjectBuilderDefinitionAttribute(Type obsolete = null, string legacyName = null) { }
        public MyObjectBuilderDefinitionAttribute(string legacyName) { }
    }
}

namespace VRage.Game
{
    using VRage.ObjectBuilder;
    using VRage.ObjectBuilders;
    using VRage.Utils;

    public struct MyDefinitionId : IEquatable<MyDefinitionId>
    {
        public MyObjectBuilderType TypeId;
        public MyStringHash SubtypeId;
        public string SubtypeName => SubtypeId.String;
        public MyDefinitionId(MyObjectBuilderType type, MyStringHash subtype) { TypeId = type; SubtypeId = subtype; }
        public MyDefinitionId(MyObjectBuilderType type, string subtype) : this(type, MyStringHash.GetOrCompute(subtype)) { }
        public static implicit operator MyDefinitionId(SerializableDefinitionId id) => new MyDefinitionId(id.TypeId, id.SubtypeName);
        public static implicit operator SerializableDefinitionId(MyDefinitionId id) => new SerializableDefinitionId(id.TypeId, id.SubtypeName);
        public bool Equals(MyDefinitionId o) => TypeId == o.TypeId && SubtypeId == o.SubtypeId;
        public override bool Equals(object o) => o is MyDefinitionId d && Equals(d);
        public override int GetHashCode() => TypeId.GetHashCode() * 397 ^ SubtypeId.GetHashCode();
        public static bool operator ==(MyDefinitionId a, MyDefinitionId b) => a.Equals(b);
        public static bool operator !=(MyDefinitionId a, MyDefinitionId b) => !a.Equals(b);
        public override string ToString() => TypeId + "/" + SubtypeName;
    }

    public abstract class MyObjectBuilder_DefinitionBase : MyObjectBuilder_Base
    {
        public SerializableDefinitionId Id;
        public string DisplayName;
        public string Description;
        public string[] Icons;
        public bool Public = true;
        public bool Enabled = true;
    }
}

namespace VRageMath
{
    public struct Vector3 { public float X, Y, Z; }
    public struct Color { public byte R, G, B, A; }
    public struct Matrix { public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44; }
    public struct BoundingBox { public Vector3 Min, Max; }
}
