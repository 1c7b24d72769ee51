// Stand-in for the engine's VRage.ObjectBuilder: MyObjectBuilderType, an object builder's System.Type found by its name among the loaded assemblies; a list builders serialise; deep copies of builders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.ObjectBuilders;

namespace VRage.ObjectBuilder
{
    public struct MyObjectBuilderType : IEquatable<MyObjectBuilderType>
    {
        public const string Prefix = "MyObjectBuilder_";

        public static readonly MyObjectBuilderType Invalid = default;
        public static readonly ComparerType Comparer = new ComparerType();

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, Type> TypesByName = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> Registered = new HashSet<Assembly>();
        private static readonly HashSet<Assembly> Checked = new HashSet<Assembly>();
        private static readonly List<Type> AllTypes = new List<Type>();

        private readonly Type m_type;

        public MyObjectBuilderType(Type type) => m_type = type;

        public bool IsNull => m_type == null;

        public static implicit operator MyObjectBuilderType(Type type) => new MyObjectBuilderType(type);
        public static implicit operator Type(MyObjectBuilderType type) => type.m_type;

        public static bool operator ==(MyObjectBuilderType a, MyObjectBuilderType b) => a.m_type == b.m_type;
        public static bool operator !=(MyObjectBuilderType a, MyObjectBuilderType b) => a.m_type != b.m_type;
        public static bool operator ==(MyObjectBuilderType a, Type b) => a.m_type == b;
        public static bool operator !=(MyObjectBuilderType a, Type b) => a.m_type != b;
        public static bool operator ==(Type a, MyObjectBuilderType b) => a == b.m_type;
        public static bool operator !=(Type a, MyObjectBuilderType b) => a != b.m_type;

        public bool Equals(MyObjectBuilderType other) => m_type == other.m_type;
        public override bool Equals(object obj) => obj is MyObjectBuilderType other ? Equals(other) : obj is Type type && m_type == type;
        public override int GetHashCode() => m_type?.GetHashCode() ?? 0;
        public override string ToString() => m_type?.Name;

        public static MyObjectBuilderType Parse(string value)
        {
            if (!TryParse(value, out var type))
                throw new ArgumentException("Unknown object builder type: " + value);
            return type;
        }

        public static bool TryParse(string value, out MyObjectBuilderType type)
        {
            type = Invalid;
            if (string.IsNullOrEmpty(value))
                return false;
            lock (Lock)
            {
                // On a name it does not know yet, this stub registers every loaded assembly that
                // references the engine and looks again; VRage looks the name up only among the
                // assemblies already registered with it.
                if (!TypesByName.TryGetValue(value, out var found) && (!ScanLoadedAssemblies() || !TypesByName.TryGetValue(value, out found)))
                    return false;
                type = found;
                return true;
            }
        }

        public static IReadOnlyList<Type> GetAllTypes()
        {
            lock (Lock)
            {
                ScanLoadedAssemblies();
                return AllTypes.ToArray();
            }
        }

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (Lock)
            {
                if (!Registered.Add(assembly))
                    return;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (!typeof(MyObjectBuilder_Base).IsAssignableFrom(type))
                        continue;
                    AllTypes.Add(type);
                    Add(type.Name, type);
                    Add(type.FullName, type);
                    if (type.Name.StartsWith(Prefix, StringComparison.Ordinal))
                        Add(type.Name.Substring(Prefix.Length), type);
                    var legacy = type.GetCustomAttribute<MyObjectBuilderDefinitionAttribute>(false)?.LegacyName;
                    if (!string.IsNullOrEmpty(legacy))
                        Add(legacy, type);
                }
            }
        }

        private static void Add(string name, Type type)
        {
            if (!TypesByName.ContainsKey(name))
                TypesByName.Add(name, type);
        }

        private static bool ScanLoadedAssemblies()
        {
            var engine = typeof(MyObjectBuilder_Base).Assembly;
            var engineName = engine.GetName().Name;
            var added = false;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Checked.Add(assembly) || Registered.Contains(assembly) || assembly.IsDynamic)
                    continue;
                if (assembly == engine || assembly.GetReferencedAssemblies().Any(n => n.Name == engineName))
                {
                    RegisterAssembly(assembly);
                    added = true;
                }
            }
            return added;
        }

        public sealed class ComparerType : IEqualityComparer<MyObjectBuilderType>
        {
            public bool Equals(MyObjectBuilderType x, MyObjectBuilderType y) => x.m_type == y.m_type;
            public int GetHashCode(MyObjectBuilderType obj) => obj.GetHashCode();
        }
    }

    public class MySerializableList<T> : List<T>
    {
        public MySerializableList()
        {
        }

        public MySerializableList(int capacity) : base(capacity)
        {
        }

        public MySerializableList(IEnumerable<T> collection) : base(collection)
        {
        }
    }

    public static class MyObjectBuilderCloneExtensions
    {
        public static T DeepClone<T>(this T builder) where T : MyObjectBuilder_Base => (T)builder?.Clone();

        public static List<T> DeepClone<T>(this List<T> builders) where T : MyObjectBuilder_Base => builders?.Select(b => b.DeepClone()).ToList();
    }
}
