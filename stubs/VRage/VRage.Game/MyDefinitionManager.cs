// Stand-in for the engine's VRage.Game: MyDefinitionManager, which finds definition classes by [MyDefinitionType], reads data files, initialises definitions in [MyDependency] order and looks them up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using VRage.Components;
using VRage.Game.Definitions;
using VRage.Utils;

namespace VRage.Game
{
    public static class MyDefinitionManager
    {
        // Data file format: <Definitions xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"><Definition xsi:type="MyObjectBuilder_XDefinition"><Id Type="..." Subtype="..."/>...fields...</Definition>...</Definitions>;
        // each Definition element is read by XmlSerializer as the builder class named by its xsi:type (a class with [MyDefinitionType] names it).
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private sealed class DefinitionType
        {
            public Type Definition;
            public Type Handler;
        }

        private static readonly object s_lock = new object();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<Type, DefinitionType> s_byBuilder = new Dictionary<Type, DefinitionType>();
        private static readonly Dictionary<string, Type> s_builderByName = new Dictionary<string, Type>();
        private static readonly Dictionary<Type, Type> s_mainBuilder = new Dictionary<Type, Type>();
        private static readonly Dictionary<string, XmlSerializer> s_serializers = new Dictionary<string, XmlSerializer>();
        private static Type[] s_serializerTypes;
        private static readonly Dictionary<Type, MyDefinitionHandler> s_handlers = new Dictionary<Type, MyDefinitionHandler>();

        public static MyDefinitionSet Definitions { get; private set; } = new MyDefinitionSet();

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (s_lock)
            {
                if (assembly.IsDynamic || !s_scanned.Add(assembly))
                    return;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (!typeof(MyDefinitionBase).IsAssignableFrom(type))
                        continue;
                    var attributes = (MyDefinitionTypeAttribute[])type.GetCustomAttributes(typeof(MyDefinitionTypeAttribute), false);
                    foreach (var attribute in attributes)
                    {
                        var builder = attribute.ObjectBuilderType;
                        if (builder == null)
                            continue;
                        s_byBuilder[builder] = new DefinitionType { Definition = type, Handler = attribute.PostProcessor ?? typeof(MyDefinitionHandler) };
                        s_builderByName[builder.Name] = builder;
                        if (attribute.IsMain || !s_mainBuilder.ContainsKey(type))
                            s_mainBuilder[type] = builder;
                    }
                }
            }
        }

        private static void ScanLoadedAssemblies()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                RegisterAssembly(assembly);
        }

        public static Type GetDefinitionType(Type builderType)
        {
            ScanLoadedAssemblies();
            return s_byBuilder.TryGetValue(builderType, out var type) ? type.Definition : null;
        }

        public static List<MyObjectBuilder_DefinitionBase> ReadFile(string path)
        {
            using (var reader = XmlReader.Create(path))
                return Read(reader, path);
        }

        public static List<MyObjectBuilder_DefinitionBase> ReadXml(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return Read(reader, "(xml)");
        }

        private static List<MyObjectBuilder_DefinitionBase> Read(XmlReader reader, string source)
        {
            ScanLoadedAssemblies();
            var result = new List<MyObjectBuilder_DefinitionBase>();
            reader.MoveToContent();
            if (reader.IsEmptyElement)
                return result;
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                var typeName = reader.GetAttribute("type", XsiNamespace);
                if (typeName != null && typeName.IndexOf(':') >= 0)
                    typeName = typeName.Substring(typeName.IndexOf(':') + 1);
                if (typeName == null || !s_builderByName.TryGetValue(typeName, out var builderType))
                {
                    MyDefinitionBase.Log.Error($"{source}: unknown definition builder '{typeName}', skipped.");
                    reader.Skip();
                    continue;
                }
                var element = reader.ReadSubtree();
                element.MoveToContent();
                try
                {
                    result.Add((MyObjectBuilder_DefinitionBase)GetSerializer(builderType, reader.LocalName).Deserialize(element));
                }
                catch (InvalidOperationException e)
                {
                    MyDefinitionBase.Log.Error($"{source}: could not read {typeName}: {e.InnerException?.Message ?? e.Message}");
                }
                element.Close();
                reader.Skip();
            }
            return result;
        }

        // One serializer for each element name, reading any definition builder by its xsi:type, with the builder
        // types below a definition's root (quest conditions, menu actions, settings ...) known, as the object builder serializer knows them.
        private static XmlSerializer GetSerializer(Type builderType, string elementName)
        {
            lock (s_serializers)
            {
                var types = VRage.ObjectBuilders.MyObjectBuilderSerializer.GetExtraTypes(false);
                if (types != s_serializerTypes)
                    s_serializers.Clear();
                s_serializerTypes = types;
                if (s_serializers.TryGetValue(elementName, out var serializer))
                    return serializer;
                try
                {
                    serializer = new XmlSerializer(typeof(MyObjectBuilder_DefinitionBase), null, types, new XmlRootAttribute(elementName), null);
                }
                catch (InvalidOperationException)
                {
                    s_serializerTypes = types = VRage.ObjectBuilders.MyObjectBuilderSerializer.GetExtraTypes(true);
                    serializer = new XmlSerializer(typeof(MyObjectBuilder_DefinitionBase), null, types, new XmlRootAttribute(elementName), null);
                }
                return s_serializers[elementName] = serializer;
            }
        }

        public static void LoadFiles(params string[] paths)
        {
            var builders = new List<MyObjectBuilder_DefinitionBase>();
            foreach (var path in paths)
                builders.AddRange(ReadFile(path));
            Load(builders);
        }

        public static void Load(IEnumerable<MyObjectBuilder_DefinitionBase> builders)
        {
            ScanLoadedAssemblies();
            var byType = new Dictionary<Type, List<MyObjectBuilder_DefinitionBase>>();
            foreach (var builder in builders)
            {
                if (!s_byBuilder.TryGetValue(builder.GetType(), out var type))
                {
                    MyDefinitionBase.Log.Error($"No definition type for builder {builder.GetType().Name}, skipped.");
                    continue;
                }
                if (!byType.TryGetValue(type.Definition, out var list))
                    byType[type.Definition] = list = new List<MyObjectBuilder_DefinitionBase>();
                list.Add(builder);
            }

            var loaded = new Dictionary<Type, List<MyDefinitionBase>>();
            foreach (var definitionType in DependencyOrder(byType.Keys.ToList()))
            {
                var list = new List<MyDefinitionBase>();
                foreach (var builder in byType[definitionType])
                {
                    MyDefinitionBase definition;
                    try
                    {
                        definition = (MyDefinitionBase)Activator.CreateInstance(definitionType, true);
                        definition.InitFromBuilder(builder);
                    }
                    catch (Exception e)
                    {
                        MyDefinitionBase.Log.Error($"Definition {builder.Id.TypeId}/{builder.Id.SubtypeName} failed to initialise: {e}");
                        continue;
                    }
                    Definitions.Add(definition);
                    list.Add(definition);
                }
                loaded[definitionType] = list;
            }

            var byHandler = new Dictionary<Type, List<MyDefinitionBase>>();
            foreach (var entry in s_byBuilder.Values)
            {
                if (!loaded.TryGetValue(entry.Definition, out var list))
                    continue;
                if (!byHandler.TryGetValue(entry.Handler, out var handled))
                    byHandler[entry.Handler] = handled = new List<MyDefinitionBase>();
                foreach (var definition in list)
                    if (!handled.Contains(definition))
                        handled.Add(definition);
            }
            foreach (var pair in byHandler)
            {
                if (!s_handlers.TryGetValue(pair.Key, out var handler))
                    s_handlers[pair.Key] = handler = (MyDefinitionHandler)Activator.CreateInstance(pair.Key, true);
                handler.AfterLoad(Definitions, pair.Value);
            }
        }

        private static List<Type> DependencyOrder(List<Type> types)
        {
            var order = new List<Type>();
            var state = new Dictionary<Type, bool>();
            void Visit(Type type)
            {
                if (state.TryGetValue(type, out var done))
                {
                    if (!done)
                        MyDefinitionBase.Log.Warning($"Definition dependency cycle through {type.Name}.");
                    return;
                }
                state[type] = false;
                foreach (MyDependencyAttribute dependency in type.GetCustomAttributes(typeof(MyDependencyAttribute), true))
                    foreach (var other in types)
                        if (other != type && (other == dependency.Dependency || (dependency.Recursive && dependency.Dependency.IsAssignableFrom(other))))
                            Visit(other);
                state[type] = true;
                order.Add(type);
            }
            foreach (var type in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
                Visit(type);
            return order;
        }

        public static void Unload()
        {
            foreach (var handler in s_handlers.Values)
                handler.Unload(Definitions);
            s_handlers.Clear();
            Definitions = new MyDefinitionSet();
        }

        public static T Get<T>(MyDefinitionId id, bool throwOnNotFound = true) where T : MyDefinitionBase
            => Definitions.GetDefinition<T>(id);

        public static T Get<T>(MyStringHash subtypeId, bool throwOnNotFound = true) where T : MyDefinitionBase
        {
            ScanLoadedAssemblies();
            if (s_mainBuilder.TryGetValue(typeof(T), out var builder) && Definitions.GetDefinition<T>(new MyDefinitionId(builder, subtypeId)) is T found)
                return found;
            foreach (var definition in Definitions.Definitions.Values)
                if (definition is T t && definition.Id.SubtypeId == subtypeId)
                    return t;
            return null;
        }

        public static T Get<T>(string subtypeId, bool throwOnNotFound = true) where T : MyDefinitionBase
            => Get<T>(MyStringHash.GetOrCompute(subtypeId), throwOnNotFound);

        public static bool TryGet<T>(MyDefinitionId id, out T definition) where T : MyDefinitionBase
            => (definition = Get<T>(id)) != null;

        public static bool TryGet<T>(MyStringHash subtypeId, out T definition) where T : MyDefinitionBase
            => (definition = Get<T>(subtypeId)) != null;

        public static bool Contains<T>(MyDefinitionId id) where T : MyDefinitionBase
            => Get<T>(id) != null;

        public static IEnumerable<T> GetOfType<T>() where T : MyDefinitionBase
            => Definitions.GetDefinitionsOfType<T>().ToList();
    }
}
