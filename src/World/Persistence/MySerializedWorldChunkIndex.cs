/*
 * Writes and reads a binary index of chunk ids along with the grid settings they belong to. The
 * layout is: version, grid size, LOD size threshold, max LOD, chunk count, then position and LOD
 * for each chunk. It ends with a CRC32 of all preceding bytes, computed through a hashing stream
 * wrapper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;
using VRage.Utils;
using VRageMath;
using VRageMath.Serialization;

namespace Medieval.World.Persistence
{
	public class MySerializedWorldChunkIndex
	{
		public static int Version = 1;

		public static void Serialize(Stream output, MyEntityGridDatabase.Settings settings, ISet<ChunkId> chunks)
		{
			Crc32 hashAlgorithm = new Crc32();
			var writer = new BinaryWriter(new HashStream(hashAlgorithm, output));
			
			writer.Write(Version);
			writer.Write(settings.GridSize);
			writer.Write(settings.LodSizeThreshold);
			writer.Write(settings.MaxLod);
			writer.Write(chunks.Count);

			foreach (var chunk in chunks)
			{
				writer.Write(chunk.Position);
				writer.Write(chunk.Lod);
			}

			hashAlgorithm.Finish();
			writer.Write(hashAlgorithm.CrcValue);
			writer.Flush();
		}

		public static void Deserialize(Stream input, out MyEntityGridDatabase.Settings settings, ISet<ChunkId> chunks)
		{
			Crc32 hashAlgorithm = new Crc32();
			var reader = new BinaryReader(new HashStream(hashAlgorithm, input));

			// Equal or older versions load; only newer ones are rejected.
			if (reader.ReadInt32() > Version)
			{
				throw new SerializationException("Cannot load the chunk index because the saved data is for a later version of the file format than this reader can process.");
			}

			settings = new MyEntityGridDatabase.Settings();

			settings.GridSize = reader.ReadDouble();
			settings.LodSizeThreshold = reader.ReadDouble();
			settings.MaxLod = reader.ReadByte();

			var count = reader.ReadInt32();
			for (int i = 0; i < count; ++i)
			{
				var position = reader.ReadVector3I();
				var lod = reader.ReadByte();
				var chunk = new ChunkId(position, lod);

				// Chunks go into the caller's set, so duplicates collapse and existing entries
				// remain.
				chunks.Add(chunk);
			}

			// The hash is finished before the stored checksum is read, so it covers only the data
			// before it, matching the writer.
			hashAlgorithm.Finish();
			var hash = hashAlgorithm.CrcValue;
			if (reader.ReadUInt32() != hash)
			{
				throw new SerializationException("Checksum mismatch.");
			}
		}
	}
}
