// Stand-in for the engine's VRage.ObjectBuilders: the object builder base class, serialisable definition ids, and builders created and read/written as XML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Logging;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace VRage.ObjectBuilders
{
    public abstract class MyObjectBuilder_Base : VRage.Session.IPersistentObject
    {
        private MyStringHash m_subtypeId;
        private string m_subtypeName;

        [XmlIgnore]
        public MyStringHash SubtypeId
        {
            get => m_subtypeId;
            set
            {
                m_subtypeId = value;
                m_subtypeName = value == MyStringHash.NullOrEmpty ? null : value.String;
            }
        }

        [DefaultValue(null)]
        public string SubtypeName
        {
            get => m_subtypeName;
            set
            {
                m_subtypeName = value;
                m_subtypeId = MyStringHash.GetOrCompute(value);
            }
        }

        [XmlIgnore]
        public MyObjectBuilderType TypeId => GetType();

        public virtual MyObjectBuilder_Base Clone() => MyObjectBuilderSerializer.Clone(this);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MyObjectBuilderDefinitionAttribute : Attribute
    {
        public readonly string LegacyName;

        public MyObjectBuilderDefinitionAttribute(string legacyName = null) => LegacyName = legacyName;
    }

    public struct SerializableDefinitionId
    {
        [XmlIgnore]
        public MyObjectBuilderType TypeId;

        [XmlAttribute("Subtype")]
        public string SubtypeName;

        private string m_unknownTypeName;

        public SerializableDefinitionId(MyObjectBuilderType typeId, string subtypeName)
        {
            TypeId = typeId;
            SubtypeName = subtypeName;
            m_unknownTypeName = null;
        }

        [XmlAttribute("Type")]
        public string TypeIdString
        {
            get => TypeId.IsNull ? m_unknownTypeName : TypeId.ToString();
            set
            {
                m_unknownTypeName = null;
                if (!MyObjectBuilderType.TryParse(value, out TypeId))
                    m_unknownTypeName = value;
            }
        }

        [XmlIgnore]
        public string SubtypeId => SubtypeName;

        public bool IsNull() => TypeId.IsNull;

        public override string ToString() => $"{TypeIdString ?? "(null)"}/{SubtypeName}";
    }

    public static class MyObjectBuilderSerializer
    {
        private static readonly Dictionary<Type, XmlSerializer> Serializers = new Dictionary<Type, XmlSerializer>();
        private static Type[] s_extraTypes;
        private static Type[] s_serializableExtraTypes;
        private static int s_extraTypesCount = -1;

        public static T CreateNewObject<T>() where T : MyObjectBuilder_Base, new() => new T();

        public static T CreateNewObject<T>(string subtypeName) where T : MyObjectBuilder_Base, new() => new T { SubtypeName = subtypeName };

        public static MyObjectBuilder_Base CreateNewObject(MyObjectBuilderType type)
        {
            Type t = type;
            if (t == null || t.IsAbstract)
                throw new ArgumentException("Cannot create an object builder of type " + (t?.Name ?? "(null)"));
            return (MyObjectBuilder_Base)Activator.CreateInstance(t);
        }

        public static MyObjectBuilder_Base CreateNewObject(MyObjectBuilderType type, string subtypeName)
        {
            var builder = CreateNewObject(type);
            builder.SubtypeName = subtypeName;
            return builder;
        }

        public static MyObjectBuilder_Base CreateNewObject(SerializableDefinitionId id)
        {
            var builder = CreateNewObject(id.TypeId, id.SubtypeName);
            if (builder is MyObjectBuilder_DefinitionBase definition)
                definition.Id = id;
            return builder;
        }

        public static MyObjectBuilder_Base CreateNewObject(MyDefinitionId id) => CreateNewObject((SerializableDefinitionId)id);

        public static XmlSerializer GetSerializer(Type type)
        {
            lock (Serializers)
            {
                var extra = GetExtraTypes();
                if (Serializers.TryGetValue(type, out var serializer))
                    return serializer;
                try
                {
                    serializer = new XmlSerializer(type, (s_serializableExtraTypes ?? extra).Where(t => t != type).ToArray());
                }
                catch (Exception)
                {
                    s_serializableExtraTypes ??= extra.Where(CanSerialize).ToArray();
                    serializer = new XmlSerializer(type, s_serializableExtraTypes.Where(t => t != type).ToArray());
                }
                Serializers[type] = serializer;
                return serializer;
            }
        }

        // The builder types for a serializer that reads and writes any xsi:type among them; serializableOnly leaves out those that can't be written as XML.
        internal static Type[] GetExtraTypes(bool serializableOnly)
        {
            lock (Serializers)
            {
                var extra = GetExtraTypes();
                return serializableOnly ? s_serializableExtraTypes ??= extra.Where(CanSerialize).ToArray() : s_serializableExtraTypes ?? extra;
            }
        }

        private static Type[] GetExtraTypes()
        {
            var all = MyObjectBuilderType.GetAllTypes();
            if (all.Count != s_extraTypesCount)
            {
                var names = new HashSet<string>();
                s_extraTypes = all.Where(t => (t.IsPublic || t.IsNestedPublic) && !t.ContainsGenericParameters && names.Add(t.Name)).ToArray();
                s_extraTypesCount = all.Count;
                s_serializableExtraTypes = null;
                Serializers.Clear();
            }
            return s_extraTypes;
        }

        private static bool CanSerialize(Type type)
        {
            try
            {
                new XmlSerializer(type, Type.EmptyTypes);
                return true;
            }
            catch (Exception e)
            {
                MyLog.Default.Warning("Object builder {0} cannot be serialised as XML: {1}", type.Name, e.InnerException?.Message ?? e.Message);
                return false;
            }
        }

        public static bool SerializeXML(string path, bool compress, MyObjectBuilder_Base objectBuilder, Type serializeAsType = null)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                using (var file = File.Create(path))
                {
                    if (!compress)
                        return SerializeXML(file, objectBuilder, serializeAsType);
                    using (var gzip = new GZipStream(file, CompressionMode.Compress))
                        return SerializeXML(gzip, objectBuilder, serializeAsType);
                }
            }
            catch (Exception e)
            {
                MyLog.Default.Error("Cannot write object builder to {0}: {1}", path, e.Message);
                return false;
            }
        }

        public static bool SerializeXML(Stream stream, MyObjectBuilder_Base objectBuilder, Type serializeAsType = null)
        {
            try
            {
                GetSerializer(serializeAsType ?? objectBuilder.GetType()).Serialize(stream, objectBuilder);
                return true;
            }
            catch (Exception e)
            {
                MyLog.Default.Error("Cannot serialise object builder {0}: {1}", objectBuilder?.GetType().Name, Describe(e));
                return false;
            }
        }

        public static bool DeserializeXML<T>(string path, out T objectBuilder) where T : MyObjectBuilder_Base
        {
            var result = DeserializeXML(path, out var builder, typeof(T));
            objectBuilder = builder as T;
            return result && objectBuilder != null;
        }

        public static bool DeserializeXML(string path, out MyObjectBuilder_Base objectBuilder, Type builderType)
        {
            objectBuilder = null;
            try
            {
                using (var file = File.OpenRead(path))
                {
                    var compressed = file.ReadByte() == 0x1f & file.ReadByte() == 0x8b;
                    file.Position = 0;
                    if (!compressed)
                        return DeserializeXML(file, out objectBuilder, builderType);
                    using (var gzip = new GZipStream(file, CompressionMode.Decompress))
                        return DeserializeXML(gzip, out objectBuilder, builderType);
                }
            }
            catch (Exception e)
            {
                MyLog.Default.Error("Cannot read object builder from {0}: {1}", path, e.Message);
                return false;
            }
        }

        public static bool DeserializeXML<T>(Stream stream, out T objectBuilder) where T : MyObjectBuilder_Base
        {
            var result = DeserializeXML(stream, out var builder, typeof(T));
            objectBuilder = builder as T;
            return result && objectBuilder != null;
        }

        public static bool DeserializeXML(Stream stream, out MyObjectBuilder_Base objectBuilder, Type builderType)
        {
            try
            {
                objectBuilder = (MyObjectBuilder_Base)GetSerializer(builderType).Deserialize(stream);
                return true;
            }
            catch (Exception e)
            {
                MyLog.Default.Error("Cannot deserialise object builder {0}: {1}", builderType.Name, Describe(e));
                objectBuilder = null;
                return false;
            }
        }

        public static MyObjectBuilder_Base Clone(MyObjectBuilder_Base objectBuilder)
        {
            var serializer = GetSerializer(objectBuilder.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, objectBuilder);
                stream.Position = 0;
                return (MyObjectBuilder_Base)serializer.Deserialize(stream);
            }
        }

        private static string Describe(Exception e)
        {
            var message = e.Message;
            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                message += " " + inner.Message;
            return message;
        }
    }
}
