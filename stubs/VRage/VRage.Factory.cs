// Stand-in for the engine's VRage.Factory: factories that find their classes by tag attribute in the loaded assemblies and create them from object builder types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Game.Common;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace VRage.Factory
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class MyFactorableAttribute : Attribute
    {
        public readonly Type FactoryType;

        public MyFactorableAttribute(Type factoryType) => FactoryType = factoryType;
    }

    public class MyObjectFactory<TAttribute, TCreatedObjectBase>
        where TAttribute : MyFactoryTagAttribute
        where TCreatedObjectBase : class
    {
        private static MyObjectFactory<TAttribute, TCreatedObjectBase> s_instance;

        private readonly Dictionary<Type, TAttribute> m_byProducedType = new Dictionary<Type, TAttribute>();
        private readonly Dictionary<Type, TAttribute> m_byObjectBuilderType = new Dictionary<Type, TAttribute>();
        private readonly HashSet<Assembly> m_scanned = new HashSet<Assembly>();

        public static MyObjectFactory<TAttribute, TCreatedObjectBase> Get()
        {
            var instance = s_instance ??= new MyObjectFactory<TAttribute, TCreatedObjectBase>();
            lock (instance)
                instance.ScanLoadedAssemblies();
            return instance;
        }

        public void RegisterFromAssembly(Assembly assembly)
        {
            lock (this)
            {
                if (!m_scanned.Add(assembly))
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
                    if (type.IsAbstract || !typeof(TCreatedObjectBase).IsAssignableFrom(type))
                        continue;
                    foreach (var attribute in type.GetCustomAttributes<TAttribute>(false))
                        RegisterDescriptor(attribute, type);
                }
            }
        }

        public void RegisterDescriptor(TAttribute attribute, Type producedType)
        {
            attribute.ProducedType = producedType;
            if (attribute.IsMain || !m_byProducedType.ContainsKey(producedType))
                m_byProducedType[producedType] = attribute;
            if (attribute.ObjectBuilderType != null)
                m_byObjectBuilderType[attribute.ObjectBuilderType] = attribute;
        }

        public Type GetProducedType(MyObjectBuilderType objectBuilderType)
        {
            Type type = objectBuilderType;
            return type != null && m_byObjectBuilderType.TryGetValue(type, out var attribute) ? attribute.ProducedType : null;
        }

        public MyObjectBuilderType GetObjectBuilderType(Type producedType) =>
            producedType != null && m_byProducedType.TryGetValue(producedType, out var attribute) ? attribute.ObjectBuilderType : MyObjectBuilderType.Invalid;

        public TCreatedObjectBase CreateInstance(MyObjectBuilderType objectBuilderType, bool throwIfMissing = false)
        {
            var type = GetProducedType(objectBuilderType);
            if (type == null)
            {
                if (throwIfMissing)
                    throw new ArgumentException($"No {typeof(TCreatedObjectBase).Name} is registered for object builder {objectBuilderType}");
                return null;
            }
            return (TCreatedObjectBase)Activator.CreateInstance(type, true);
        }

        public TObjectBuilder CreateObjectBuilder<TObjectBuilder>(TCreatedObjectBase instance) where TObjectBuilder : MyObjectBuilder_Base
        {
            var type = GetObjectBuilderType(instance.GetType());
            return type.IsNull ? null : (TObjectBuilder)MyObjectBuilderSerializer.CreateNewObject(type);
        }

        private void ScanLoadedAssemblies()
        {
            var engine = typeof(MyObjectFactory<,>).Assembly;
            var engineName = engine.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (m_scanned.Contains(assembly) || assembly.IsDynamic)
                    continue;
                if (assembly == engine || assembly.GetReferencedAssemblies().Any(n => n.Name == engineName))
                    RegisterFromAssembly(assembly);
                else
                    m_scanned.Add(assembly);
            }
        }
    }
}
