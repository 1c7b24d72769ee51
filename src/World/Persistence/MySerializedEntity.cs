/*
 * XML-serializable record that pairs an entity's object builder with integer bounds and a LOD
 * byte. A shared serializer reads it back from a stream.
 */
using System.IO;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Serialization.Xml;
using VRage.Utils;
using VRageMath;

namespace Medieval.World.Persistence
{
	[MyXmlSerializable]
	public class MySerializedEntity : MyObjectBuilder_Base
	{
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (MySerializedEntity));

		[XmlElement(typeof (MyAbstractXmlSerializer<MyObjectBuilder_EntityBase>))]
		public MyObjectBuilder_EntityBase Entity;

		public BoundingBoxI Bounds;

		public byte Lod;

		public static MySerializedEntity Deserialize(Stream source)
		{
			return (MySerializedEntity) Serializer.Deserialize(source);
		}
	}
}
