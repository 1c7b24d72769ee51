using System.IO;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Scene;
using VRage.Serialization.Xml;
using VRage.Utils;
using VRageMath;

namespace Medieval.World.Persistence
{
	[MyXmlSerializable]
	public class MySerializedGroup : MyObjectBuilder_Base
	{
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (MySerializedGroup));

		/// <summary>
		/// Lets any derived group builder round-trip through the base-typed field.
		/// </summary>
		[XmlElement(typeof (MyAbstractXmlSerializer<MyObjectBuilder_Group>))]
		public MyObjectBuilder_Group Group;

		public BoundingBoxI Bounds;

		public byte Lod;

		/// <summary>
		/// Indicates entities which are stored within this group of entities but do not belong to any entity within this group.
		/// Used for entities (such as ore) which belong to a group but not an entity.
		/// </summary>
		[XmlArrayItem("Entity")]
		public EntityId[] TopLevelEntities;

		/// <summary>
		/// Uses a shared static serializer built once for the type.
		/// </summary>
		public static MySerializedGroup Deserialize(Stream source)
		{
			return (MySerializedGroup) Serializer.Deserialize(source);
		}
	}
}
