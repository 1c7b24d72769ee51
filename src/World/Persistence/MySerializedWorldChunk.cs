using System.IO;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Serialization.Xml;

namespace Medieval.World.Persistence
{
	[MyXmlSerializable]
	public class MySerializedWorldChunk : MyObjectBuilder_Base
	{
		/// <summary>
		/// Struct alternative to <see cref="ChunkId"/> to allow for XML serialization.
		/// </summary>
		public struct SerializedChunkId
		{
			/// <summary>
			/// Lod and coordinates are attributes to keep each chunk id on one XML element.
			/// </summary>
			[XmlAttribute] public int Lod;
			[XmlAttribute] public int X, Y, Z;

			public static implicit operator ChunkId(SerializedChunkId sc)
			{
				return new ChunkId(new VRageMath.Vector3I(sc.X, sc.Y, sc.Z), sc.Lod);
			}

			public static implicit operator SerializedChunkId(ChunkId chunk)
			{
				return new SerializedChunkId { X = chunk.Position.X, Y = chunk.Position.Y, Z = chunk.Position.Z, Lod = chunk.Lod };
			}
		}

		/// <summary>
		/// Shared instance; callers must not modify its arrays.
		/// </summary>
		public static readonly MySerializedWorldChunk Empty;

		private static readonly XmlSerializer Serializer;

		public SerializedChunkId Id;

		/// <summary>
		/// An array of entities that belong to this chunk but do not have any children contained within the serialized result.
		/// </summary>
		[XmlElement("Entity")]
		public EntityId[] Entities;

		/// <summary>
		/// Groups serialzed within this chunk, if any.
		/// Groups are aray's to account for cases where multiple trees of groups have no shared parent.
		/// </summary>
		[XmlArrayItem("Group", NestingLevel = 1)]
		[XmlArrayItem("Closure")]
		public GroupId[][] Groups;

		/// <summary>
		/// Indicates whether this chunk had saved data, even if there are no serialized items. Used to distinguish between a procedural landscape and persistable space.
		/// </summary>
		public bool IsEmpty
		{
			// A chunk with only null or zero-length arrays counts as empty, whichever of the two
			// it holds.
			get { return (Entities == null || Entities.Length == 0) && (Groups == null || Groups.Length == 0); }
		}

		static MySerializedWorldChunk()
		{
			// Zero-length arrays rather than null, so readers can iterate Empty without null
			// checks.
			Empty = new MySerializedWorldChunk() {Entities = new EntityId[0], Groups = new GroupId[0][]};
			Serializer = new XmlSerializer(typeof (MySerializedWorldChunk));
		}

		public void Serialize(Stream output)
		{
			Serializer.Serialize(output, this);
		}

		public static MySerializedWorldChunk Deserialize(Stream input)
		{
			return (MySerializedWorldChunk) Serializer.Deserialize(input);
		}
	}
}
