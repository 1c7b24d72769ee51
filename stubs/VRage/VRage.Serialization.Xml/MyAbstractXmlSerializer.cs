// Stand-in for the engine's VRage.Serialization.Xml: the wrapper that writes an abstract object builder with its concrete type (xsi:type) and reads it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace VRage.Serialization.Xml
{
    public class MyAbstractXmlSerializer<TAbstractBase> : IXmlSerializable where TAbstractBase : class
    {
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public TAbstractBase Data;

        public MyAbstractXmlSerializer() { }

        public MyAbstractXmlSerializer(TAbstractBase data) { Data = data; }

        public static implicit operator TAbstractBase(MyAbstractXmlSerializer<TAbstractBase> wrapper) => wrapper?.Data;

        public static implicit operator MyAbstractXmlSerializer<TAbstractBase>(TAbstractBase data) => data == null ? null : new MyAbstractXmlSerializer<TAbstractBase>(data);

        public XmlSchema GetSchema() => null;

        private static readonly Dictionary<(Type, string), XmlSerializer> s_serializers = new Dictionary<(Type, string), XmlSerializer>();

        // A builder's serializer knows the builder types its fields may hold (components of an entity ...), as the object builder serializer does.
        private static XmlSerializer Serializer(Type type, string root)
        {
            lock (s_serializers)
            {
                if (!s_serializers.TryGetValue((type, root), out var serializer))
                    s_serializers[(type, root)] = serializer = typeof(VRage.ObjectBuilders.MyObjectBuilder_Base).IsAssignableFrom(type)
                        ? new XmlSerializer(type, null, VRage.ObjectBuilders.MyObjectBuilderSerializer.GetExtraTypes(true).Where(t => t != type).ToArray(), new XmlRootAttribute(root), null)
                        : new XmlSerializer(type, new XmlRootAttribute(root));
                return serializer;
            }
        }

        public void ReadXml(XmlReader reader)
        {
            var typeName = reader.GetAttribute("type", XsiNamespace);
            Type type = typeof(TAbstractBase);
            if (typeName != null && MyObjectBuilderType.TryParse(typeName.Substring(typeName.IndexOf(':') + 1), out var parsed))
                type = parsed;
            var name = reader.LocalName;
            using (var subtree = reader.ReadSubtree())
                Data = (TAbstractBase)Serializer(type, name).Deserialize(subtree);
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (Data == null)
                return;
            var type = Data.GetType();
            writer.WriteAttributeString("xsi", "type", XsiNamespace, type.Name);
            var document = new XmlDocument();
            using (var stream = new MemoryStream())
            {
                Serializer(type, "Data").Serialize(stream, Data);
                stream.Position = 0;
                document.Load(stream);
            }
            foreach (XmlNode child in document.DocumentElement.ChildNodes)
                child.WriteTo(writer);
        }
    }
}
