// Stand-in for the engine's VRage.Meta: attribute indexers, the types of the game assembly that carry a keyed attribute, found by their key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VRage.Meta
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MyAttributeMetadataIndexerAttribute : Attribute
    {
        public readonly Type AttributeType;

        public MyAttributeMetadataIndexerAttribute(Type attributeType) => AttributeType = attributeType;
    }

    public class MyAttributeIndexerBase<TAttribute, TKey> where TAttribute : Attribute, IMyKeyAttribute<TKey>
    {
        private static MyAttributeIndexerBase<TAttribute, TKey> m_static;

        public readonly Dictionary<TKey, Type> Values = new Dictionary<TKey, Type>();

        public static MyAttributeIndexerBase<TAttribute, TKey> Static => m_static ??= Create();

        private static MyAttributeIndexerBase<TAttribute, TKey> Create()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).ToList();
            var indexerType = types.FirstOrDefault(t => !t.IsAbstract && typeof(MyAttributeIndexerBase<TAttribute, TKey>).IsAssignableFrom(t)) ?? typeof(MyAttributeIndexerBase<TAttribute, TKey>);
            var indexer = (MyAttributeIndexerBase<TAttribute, TKey>)Activator.CreateInstance(indexerType);
            foreach (var type in types)
                foreach (var attribute in type.GetCustomAttributes<TAttribute>(false))
                    indexer.Values[attribute.Key] = type;
            return indexer;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public bool TryGetType(TKey key, out Type type) => Values.TryGetValue(key, out type);
    }
}
