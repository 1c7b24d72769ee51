// Stand-in for the engine's VRage.Serialization.Xml: the wrapper that writes an abstract object builder with its concrete type (xsi:type) and reads it back.
using System;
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

        public void ReadXml(XmlReader reader)
        {
            var typeName = reader.GetAttribute("type", XsiNamespace);
            Type type = typeof(TAbstractBase);
            if (typeName != null && MyObjectBuilderType.TryParse(typeName.Substring(typeName.IndexOf(':') + 1), out var parsed))
                type = parsed;
            var name = reader.LocalName;
            using (var subtree = reader.ReadSubtree())
                Data = (TAbstractBase)new XmlSerializer(type, new XmlRootAttribute(name)).Deserialize(subtree);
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
                new XmlSerializer(type, new XmlRootAttribute("Data")).Serialize(stream, Data);
                stream.Position = 0;
                document.Load(stream);
            }
            foreach (XmlNode child in document.DocumentElement.ChildNodes)
                child.WriteTo(writer);
        }
    }
}
