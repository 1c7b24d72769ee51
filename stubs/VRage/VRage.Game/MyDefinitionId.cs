// Stand-in for the engine's VRage.Game (MyDefinitionId): a definition's id, an object builder type and an interned subtype.
using System;
using System.Collections.Generic;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace VRage.Game
{
    public struct MyDefinitionId : IEquatable<MyDefinitionId>
    {
        public static readonly DefinitionIdComparerType Comparer = new DefinitionIdComparerType();

        public readonly MyObjectBuilderType TypeId;
        public readonly MyStringHash SubtypeId;

        public MyDefinitionId(MyObjectBuilderType type) : this(type, MyStringHash.NullOrEmpty) { }

        public MyDefinitionId(MyObjectBuilderType type, string subtypeName) : this(type, MyStringHash.GetOrCompute(subtypeName)) { }

        public MyDefinitionId(MyObjectBuilderType type, MyStringHash subtypeId)
        {
            TypeId = type;
            SubtypeId = subtypeId;
        }

        public string SubtypeName => SubtypeId.String;

        public static implicit operator MyDefinitionId(SerializableDefinitionId id) => new MyDefinitionId(id.TypeId, id.SubtypeName);
        public static implicit operator SerializableDefinitionId(MyDefinitionId id) => new SerializableDefinitionId(id.TypeId, id.SubtypeName);

        public static bool operator ==(MyDefinitionId a, MyDefinitionId b) => a.Equals(b);
        public static bool operator !=(MyDefinitionId a, MyDefinitionId b) => !a.Equals(b);

        public bool Equals(MyDefinitionId other) => TypeId == other.TypeId && SubtypeId == other.SubtypeId;
        public override bool Equals(object obj) => obj is MyDefinitionId other && Equals(other);
        public override int GetHashCode() => (TypeId.GetHashCode() * 397) ^ SubtypeId.GetHashCode();

        public override string ToString() => $"{(TypeId.IsNull ? "(null)" : TypeId.ToString())}/{SubtypeName}";

        public static MyDefinitionId Parse(string id)
        {
            if (!TryParse(id, out var result))
                throw new ArgumentException("Invalid definition id: " + id);
            return result;
        }

        public static bool TryParse(string id, out MyDefinitionId definitionId)
        {
            definitionId = default;
            if (string.IsNullOrEmpty(id))
                return false;
            var slash = id.IndexOf('/');
            return slash < 0 ? TryParse(id, null, out definitionId) : TryParse(id.Substring(0, slash), id.Substring(slash + 1), out definitionId);
        }

        public static bool TryParse(string type, string subtype, out MyDefinitionId definitionId)
        {
            if (MyObjectBuilderType.TryParse(type, out var typeId))
            {
                definitionId = new MyDefinitionId(typeId, subtype);
                return true;
            }
            definitionId = default;
            return false;
        }

        public sealed class DefinitionIdComparerType : IEqualityComparer<MyDefinitionId>
        {
            public bool Equals(MyDefinitionId x, MyDefinitionId y) => x.Equals(y);
            public int GetHashCode(MyDefinitionId obj) => obj.GetHashCode();
        }
    }
}
