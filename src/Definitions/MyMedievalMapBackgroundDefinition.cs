/*
 * Loads a map background definition: colour features per biome and material, a tint, a light
 * direction, the texture resolution and an optional sprite sheet whose sprites are referenced by
 * name from height and biome entries. Init turns those names into sprite indices, groups the
 * height entries by altitude difference and the biome entries by biome, and sorts each group.
 * GetHeightSprites and GetBiomeSprites then binary-search those sorted groups, so they depend on
 * Init having run with a sprite sheet. The height lookup also writes to a shared static query
 * object on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Collections;
using VRage.Logging;
using VRageMath;
using MyObjectBuilder_MedievalMapBackgroundComponentDefinition = ObjectBuilders.Definitions.MyObjectBuilder_MedievalMapBackgroundComponentDefinition;
using Color = VRageMath.Color;
using DrawingColor = System.Drawing.Color;

namespace Medieval.Definitions
{
	[MyDefinitionType(typeof(MyObjectBuilder_MedievalMapBackgroundComponentDefinition))]
	public class MyMedievalMapBackgroundDefinition : MyEntityComponentDefinition
	{
		/// <summary>
		/// One draw option for a biome. Lists of these are sorted by Density through CompareTo,
		/// which returns only the sign of the difference. A NaN difference makes Math.Sign throw.
		/// </summary>
		public struct BiomeSprite : IComparable<BiomeSprite>
		{
			public byte Priority;
			public float Density;
			public int[] Sprites;

			public int CompareTo(BiomeSprite other)
			{
				return Math.Sign(this.Density - other.Density);
			}
		}

		// not public on purpose
		private class HeightSpriteSet : IComparable<HeightSpriteSet>
		{
			public readonly List<HeightSprite> Sprites = new List<HeightSprite>();
			public float AltitudeDiff;

			public int CompareTo(HeightSpriteSet other)
			{
				return Math.Sign(this.AltitudeDiff - other.AltitudeDiff);
			}
		}

		/// <summary>
		/// Sprite variants chosen by absolute altitude within a HeightSpriteSet, ordered by
		/// Altitude.
		/// </summary>
		public struct HeightSprite : IComparable<HeightSprite>
		{
			public int[] Variants;
			public byte Priority;
			public float Altitude;

			public int CompareTo(HeightSprite other)
			{
				return Math.Sign(this.Altitude - other.Altitude);
			}
		}

		// not public on purpose
		private static HeightSpriteSet m_heightDiffTmp = new HeightSpriteSet();

		public bool UseHeight;
		public Dictionary<byte, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature> MaterialFeatures = new Dictionary<byte, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature>();
		public Dictionary<byte, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature> BiomeFeatures = new Dictionary<byte, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature>();
		public Color TintColor;
		public Vector3 LightDirection;
		public string SpriteSheePath;
		public int SpriteBaseSize;
		public int SpriteCount = 80;

		/// <summary>
		/// Maps a biome id to its sprite entries. Each list is sorted by density at the end of
		/// Init.
		/// </summary>
		public MyListDictionary<byte, BiomeSprite> BiomeSprites = new MyListDictionary<byte, BiomeSprite>();

		/// <summary>
		/// Holds exactly the biomes that got at least one BiomeSprites entry. It stays empty when
		/// the definition has no sprite sheet or no sprites, because Init returns before filling
		/// it.
		/// </summary>
		public HashSet<byte> UsefulBiomes = new HashSet<byte>();

		/// <summary>
		/// Generated texture resolution in pixels.
		/// </summary>
		public int Resolution = 1024;

		public List<MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapSprite> Sprites = new List<MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapSprite>();

		public bool UseSpriteSheet => SpriteSheePath != null;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var definition = (MyObjectBuilder_MedievalMapBackgroundComponentDefinition)builder;

			UseHeight = definition.DrawHeightmap;
			TintColor = definition.TintColor;
			LightDirection = definition.LightDirection;
			// Normalized in place, so only the direction of the configured vector is kept.
			LightDirection.Normalize();

			// Non-positive values keep the 1024 default, and positive ones are raised to at least
			// 256: 100 becomes 256, while 2048 stays 2048.
			if (definition.Resolution > 0)
				Resolution = Math.Max(definition.Resolution, 256);

			if (definition.Features != null)
			{
				foreach (var feature in definition.Features)
				{
					var argb = feature.Color;
					// The GDI colour is written back onto the builder's feature object, and that
					// same object is what gets stored in the dictionaries below.
					feature.GdiColor = DrawingColor.FromArgb(argb.A, argb.R, argb.G, argb.B);

					// -1 marks a feature that is not tied to a biome or a material. One feature
					// may be registered under both, and a later feature with the same key replaces
					// an earlier one.
					if (feature.Biome != -1)
						BiomeFeatures[(byte)feature.Biome] = feature;

					if (feature.Material != -1)
						MaterialFeatures[(byte)feature.Material] = feature;
				}
			}

			var spriteSheet = definition.SpriteSheet;
			// Without a sprite sheet, SpriteSheePath stays null, so UseSpriteSheet is false and no
			// sprite, height or biome data is built.
			if (spriteSheet == null)
				return;
			SpriteSheePath = spriteSheet.Texture;
			SpriteBaseSize = spriteSheet.BaseSize;
			SpriteCount = spriteSheet.SpriteCount;

			var spriteDefinitions = spriteSheet.Sprites;
			if (spriteDefinitions == null || spriteDefinitions.Length == 0)
				return;

			var spritesByName = new Dictionary<string, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapSprite>();
			for (int i = 0; i < spriteDefinitions.Length; ++i)
			{
				// Only indices 0 to 255 are kept: the 257th sprite writes the log entry and ends
				// the loop.
				if (i > byte.MaxValue)
				{
					MyLog.Default.Error("Map background definition {0} has more than 256 sprites, the excess sprites will be ignored.", definition);
					break;
				}

				// A duplicate name is logged and the later sprite takes over that name, but both
				// sprites stay in Sprites with their own Index.
				if (spritesByName.ContainsKey(spriteDefinitions[i].Name))
					MyLog.Default.Error("Map background definition {0} has multiple sprites with the name {1}.", definition, spriteDefinitions[i].Name);
				spritesByName[spriteDefinitions[i].Name] = spriteDefinitions[i];

				// Index records the sprite's position in the sheet list; the variant arrays below
				// store these indices in place of names.
				spriteDefinitions[i].Index = i;

				Sprites.Add(spriteDefinitions[i]);
			}

			// Scratch list reused for every height and biome entry. ToArray copies it before Clear
			// empties it for the next entry.
			var variantIndices = new List<int>();

			if (spriteSheet.HeightSprites != null && spriteSheet.HeightSprites.Length > 0)
			{
				var heightSpriteDefs = spriteSheet.HeightSprites;
				// Keyed by AltitudeDiff, so entries with equal differences share one set. Its
				// values come out in ascending difference order, which the binary search in
				// GetHeightSprites needs.
				var heightDiffSets = new SortedDictionary<float, HeightSpriteSet>();
				for (int i = 0; i < heightSpriteDefs.Length; ++i)
				{
					var heightSprite = heightSpriteDefs[i];
					if (heightSprite.Sprites == null || heightSprite.Sprites.Length == 0)
						continue;

					for (int j = 0; j < heightSprite.Sprites.Length; ++j)
					{
						// Unknown names are logged and left out of the variant array; they do not
						// fail the load.
						if (!spritesByName.TryGetValue(heightSprite.Sprites[j], out var sprite))
							MyLog.Default.Error("Map definition {0} has height sprite variation referencing unknown sprite {1}.", definition, heightSprite.Sprites[j]);
						else
							variantIndices.Add(sprite.Index);
					}

					HeightSpriteSet heightDiffSet;
					if (!heightDiffSets.TryGetValue(heightSprite.AltitudeDiff, out heightDiffSet))
						heightDiffSets[heightSprite.AltitudeDiff] = heightDiffSet = new HeightSpriteSet { AltitudeDiff = heightSprite.AltitudeDiff };

					heightDiffSet.Sprites.Add(new HeightSprite
					{
						Altitude = heightSprite.Altitude,
						Variants = variantIndices.ToArray(),
						Priority = heightSprite.Priority,
					});
					variantIndices.Clear();
				}

				// Each set is sorted by Altitude so that GetHeightSprites can search it by height.
				foreach (var diffSet in heightDiffSets.Values)
					diffSet.Sprites.Sort();

				m_heightDiffSet = heightDiffSets.Values.ToArray();
			}

			var biomeSpriteDefs = spriteSheet.BiomeSprites;
			if (biomeSpriteDefs != null)
			{
				for (int i = 0; i < biomeSpriteDefs.Length; ++i)
				{
					var biomeSprite = biomeSpriteDefs[i];

					// Biome ids outside the byte range are skipped without a log entry.
					if (biomeSprite.Biome < 0 || biomeSprite.Biome > byte.MaxValue)
						continue;
					// Like a height entry, one without sprites is skipped: an empty variant list
					// cannot be drawn from.
					if (biomeSprite.Sprites == null || biomeSprite.Sprites.Length == 0)
						continue;

					for (int j = 0; j < biomeSprite.Sprites.Length; ++j)
					{
						if (!spritesByName.TryGetValue(biomeSprite.Sprites[j], out var sprite))
							MyLog.Default.Error("Map definition {0} has height sprite variation referencing unknown sprite {1}.", definition, biomeSprite.Sprites[j]);
						else
							variantIndices.Add(sprite.Index);
					}

					BiomeSprites.Add((byte)biomeSprite.Biome, new BiomeSprite
					{
						Sprites = variantIndices.ToArray(),
						Density = biomeSprite.Density,
						Priority = biomeSprite.Priority,
					});

					variantIndices.Clear();
				}

				foreach (var sprites in BiomeSprites.Values)
					sprites.Sort();
			}

			// Only biomes with at least one sprite entry are recorded as useful.
			UsefulBiomes.UnionWith(BiomeSprites.Keys);
		}

		/// <summary>
		/// Height sets in ascending AltitudeDiff order. This stays null when the sheet has no
		/// sprites or no height entries.
		/// </summary>
		private HeightSpriteSet[] m_heightDiffSet;

		public HeightSprite? GetHeightSprites(float heightDiff, float height)
		{
			// Reuses one static query object instead of allocating a new one, and overwrites its
			// AltitudeDiff on each call.
			m_heightDiffTmp.AltitudeDiff = heightDiff;
			int heightDiffSetIndex = m_heightDiffSet.BinaryIntervalSearch(m_heightDiffTmp);
			// A result of 0 means no set applies to this difference. Otherwise the set just before
			// the returned index is used, and the same rule is applied again to the altitude
			// within that set.
			if (heightDiffSetIndex == 0)
				return null;

			var heightDiffSet = m_heightDiffSet[heightDiffSetIndex - 1];
			var query = new HeightSprite { Altitude = height };

			int heightSpriteIndex = heightDiffSet.Sprites.BinaryIntervalSearch(query);
			if (heightSpriteIndex == 0)
				return null;

			var heightSprite = heightDiffSet.Sprites[heightSpriteIndex - 1];

			return heightSprite;

		}

		public BiomeSprite? GetBiomeSprites(byte biome, float biomeDensity)
		{
			BiomeSprite query = new BiomeSprite() { Density = biomeDensity };
			List<BiomeSprite> sprites = BiomeSprites[biome];
			// Uses the same search rule as the height lookup, over this biome's density-sorted
			// list. A null result means no entry applies to this density.
			int index = sprites.BinaryIntervalSearch(query);
			if (index == 0)
				return null;

			return sprites[index - 1];
		}

		public int GetVersionHash()
		{
			return 0;
		}
	}
}
