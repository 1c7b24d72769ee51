/*
 * Divides a planet's surface into a grid of areas on each of the six cube-map faces and groups
 * them into regions. It converts between world-space positions, packed 64-bit area IDs, and
 * readable kingdom, region and area names. OnAddedToScene must run before any geometric method,
 * because it caches the planet, its average radius, the per-face area count and the region count
 * that the projection math relies on. Positions are projected to a face with
 * MyEnvironmentCubemapHelper, scaled to grid coordinates and packed with PackAreaId. The reverse
 * path unpacks IDs and maps grid corners back onto the sphere.
 */
using System;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using VRage;
using VRage.Logging;
using VRage.Utils;
using VRage.Game.Components;
using VRageMath;
using Medieval.Definitions;
using VRage.Game;
using VRageRender;


namespace Medieval.GameSystems
{
	/// <summary>
	/// Manages both the permissions and encoding/decoding of areas on a planet
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_PlanetAreasComponent))]
	public class MyPlanetAreasComponent : MyEntityComponent
	{
		/// <summary>
		/// Number of areas along one edge of a cube face, so a face holds m_areaCount × m_areaCount
		/// areas.
		/// </summary>
		private int m_areaCount;

		/// <summary>
		/// Number of regions along one face edge; after OnAddedToScene it always divides
		/// m_areaCount.
		/// </summary>
		private int m_regionCount;

		private double m_planetRadius;

		private MyPlanetAreasComponentDefinition m_definition;

		/// <summary>
		/// Indexed by cube face, so it must hold one entry for every face index used in area IDs.
		/// </summary>
		public static MyStringId[] KingdomNames =
		{
			MyMedievalTexts.World_FrontKingdomName,
			MyMedievalTexts.World_BackKingdomName,
			MyMedievalTexts.World_LeftKingdomName,
			MyMedievalTexts.World_RightKingdomName,
			MyMedievalTexts.World_TopKingdomName,
			MyMedievalTexts.World_BottomKingdomName
		};

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = (MyPlanetAreasComponentDefinition) definition;
		}

		/// <inheritdoc />
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			Planet = (MyPlanet) Entity;
			m_planetRadius = Planet.AverageRadius;

			// A cube face spans a quarter of the circumference. With radius 60000 and PreferedSize
			// 1000 this gives (60000 × 2π / 4) / 1000 ≈ 94.2, truncated to 94.
			if ( !float.IsNaN(m_definition.PreferedSize) )
				m_areaCount = (int) ((m_planetRadius * Math.PI * 2.0 / 4.0) / m_definition.PreferedSize);
			else
				m_areaCount = m_definition.AreaCount;

			// Continuing that example: 60000 × √2 / (2 × 94) ≈ 451.3.
			ApproximateSectorSize = m_planetRadius * Math.Sqrt(2) / (2 * m_areaCount);

			int regionCount = m_definition.RegionCount;

			// The search always ends by 1 at the latest. For 94 areas and 10 regions it tries 9
			// down to 2 and settles on 2.
			if ( m_areaCount % regionCount != 0 )
			{
				int oldRegionCount = regionCount;
				while ( m_areaCount % --regionCount != 0 ) ;

				MyLog.Default.Warning("{0}: Region count {1} does not divide areas evenly, setting to closest value {2}", m_definition, oldRegionCount, regionCount);
			}

			m_regionCount = regionCount;
		}

		public override string DebugName => "Areas Component";

		public Vector3D CalculateAreaOrigin(int x, int y, int face)
		{
			// Maps grid corner x from 0..m_areaCount to the texture coordinate range -1..1. For
			// example, with 4 areas x = 1 gives (2 - 4) / 4 = -0.5; x = m_areaCount is valid and
			// gives the far edge.
			MyEnvironmentCubemapHelper.TexcoordToWorld(
				new Vector2D((2.0 * x - m_areaCount) / m_areaCount, (2.0 * y - m_areaCount) / m_areaCount),
				face, m_planetRadius, out var result);
			return result;
		}

		#region Static

		/// <summary>
		/// Each coordinate gets 30 bits: x fills bits 0–29, y fills bits 30–59, and the face fills
		/// the bits from 60 up.
		/// </summary>
		const int CoordBits = 30;
		const long CoordMask = (1L << CoordBits) - 1;

		public MyPlanet Planet { get; private set; }

		public static long PackAreaId(int x, int y, int face)
		{
			// Coordinates are masked, so a negative or oversized value wraps within its 30 bits
			// instead of spilling into another field. For example, x = 3, y = 5, face = 2 packs as
			// 3 | (5 << 30) | (2 << 60).
			return (x & CoordMask) | ((y & CoordMask) << CoordBits) | ((long) face << 60);
		}

		public static void UnpackAreaId(long id, out int face, out int x, out int y)
		{
			x = (int) (id & CoordMask);
			y = (int) ((id >> CoordBits) & CoordMask);
			face = (int) (id >> 60);
		}

		public static void UnpackAreaId(long id, out string kingdom, out string region, out string area)
		{
			// The text form always groups 10 areas per region column and row, independent of
			// AreasPerRegionCount. For example, x = 23, y = 7 gives region C1 and area D8.
			UnpackAreaId(id, out int kingdomId, out int x, out int y);
			
			int regionCol = x / 10;
			int regionRow = y / 10;
			int areaCol = x % 10;
			int areaRow = y % 10;

			// The face must be a valid index into KingdomNames.
			kingdom = MyTexts.GetString(KingdomNames[kingdomId]);
			region = ((char) ('A' + regionCol)) + (regionRow + 1).ToString();
			area = ((char) ('A' + areaCol)) + (areaRow + 1).ToString();
		}

		public static long PackAreaId(string kingdom, string region, string area)
		{
			// If any of the parameters is null or empty string return an invalid ID
			if ( string.IsNullOrWhiteSpace(kingdom) || string.IsNullOrWhiteSpace(region) || string.IsNullOrWhiteSpace(area) )
				return -1;

			// Region and Area params are 2 or 3 chars long (column letter and row number)
			if ( region.Length < 2 || region.Length > 3 || area.Length < 2 || area.Length > 3 )
				return -1;

			// Kingdom names are matched against the localized texts, ignoring case.
			var kingdomIndex = -1;
			for ( var i = 0; i < KingdomNames.Length; i++ )
				if ( MyTexts.GetString(KingdomNames[i]).Equals(kingdom, StringComparison.InvariantCultureIgnoreCase) )
				{
					kingdomIndex = i;
					break;
				}

			if ( kingdomIndex == -1 )
				return -1;

			// Only uppercase letters A to J pass the range check below; any other leading
			// character yields a column outside 1..10.
			var regionCol = region[0] - 'A' + 1;
			if ( !int.TryParse(region.Substring(1), out var regionRow) )
				return -1;
			if ( regionCol < 1 || regionCol > 10 || regionRow < 1 || regionRow > 10 )
				return -1;

			var areaCol = area[0] - 'A' + 1;
			if ( !int.TryParse(area.Substring(1), out var areaRow) )
				return -1;
			if ( areaCol < 1 || areaCol > 10 || areaRow < 1 || areaRow > 10 )
				return -1;

			// Reverses the text form: region C1 with area D8 gives x = 20 + 3 = 23 and y = 0 + 7 =
			// 7.
			var x = ((regionCol - 1) * 10) + (areaCol - 1);
			var y = ((regionRow - 1) * 10) + (areaRow - 1);

			return PackAreaId(x, y, kingdomIndex);
		}

		#endregion

		public Vector3D CalculateAreaCenter(long areaId)
		{
			UnpackAreaId(areaId, out int face, out int x, out int y);

			return CalculateAreaCenter(x, y, face);
		}

		// u = ((2x – S) + 1) / S
		public Vector3D CalculateAreaCenter(int x, int y, int face)
		{
			// Adds half a cell to the origin formula. With 4 areas, x = 1 gives (2 - 4 + 1) / 4 =
			// -0.25, midway between -0.5 and 0.
			MyEnvironmentCubemapHelper.TexcoordToWorld(
				new Vector2D((2.0 * x - m_areaCount + 1.0) / m_areaCount, (2.0 * y - m_areaCount + 1.0) / m_areaCount),
				face, m_planetRadius, out var result);
			return result;
		}

		public Vector3D[] CalculateBounds(long area)
		{
			UnpackAreaId(area, out int face, out int x, out int y);

			// Corners are returned in order around the cell, which DebugDrawArea relies on to
			// build its walls.
			return new[]
			{
				CalculateAreaOrigin(x, y, face),
				CalculateAreaOrigin(x + 1, y, face),
				CalculateAreaOrigin(x + 1, y + 1, face),
				CalculateAreaOrigin(x, y + 1, face),
			};
		}

		public long GetArea(Vector3D localPosition)
		{
			// The position must be relative to the planet center; the projection yields a face and
			// texture coordinates in -1..1.
			MyEnvironmentCubemapHelper.ProjectToCube(ref localPosition, out var face, out var texcoord);

			// Remaps the coordinates to 0..1 before scaling them to grid cells.
			texcoord = (texcoord + 1) * 0.5;

			// Fix values equal to 1
			if ( texcoord.X == 1 ) texcoord.X = 0.99999999;
			if ( texcoord.Y == 1 ) texcoord.Y = 0.99999999;

			// Clamping 1 to just below it keeps the truncated index under m_areaCount; with 94
			// areas, 0.99999999 × 94 truncates to 93 rather than 94.
			texcoord = texcoord * m_areaCount;
			return PackAreaId((int) texcoord.X, (int) texcoord.Y, face);
		}

		public System.Collections.Generic.IEnumerable<long> GetIntersectingAreas(VRage.Game.Entity.MyEntity entity)
		{
			// Only the eight corners of the world AABB are sampled, and the set removes
			// duplicates. An area the box touches without containing any of its corners is not
			// returned.
			var areas = new System.Collections.Generic.HashSet<long>();
			Vector3D planetPosition = Entity.PositionComp.WorldMatrix.Translation;
			foreach (Vector3D corner in entity.PositionComp.WorldAABB.GetCorners())
				areas.Add(GetArea(corner - planetPosition));
			return areas;
		}

		public long GetRegion(Vector3D localPosition)
		{
			MyEnvironmentCubemapHelper.ProjectToCube(ref localPosition, out var face, out var texcoord);

			texcoord = (texcoord + 1) * 0.5;

			// Fix values equal to 1
			if ( texcoord.X == 1 ) texcoord.X = 0.99999999;
			if ( texcoord.Y == 1 ) texcoord.Y = 0.99999999;

			// The factor is the number of regions along a face edge, so the packed coordinates are
			// region indices, not area indices.
			texcoord = texcoord * (m_areaCount / AreasPerRegionCount);
			return PackAreaId((int) texcoord.X, (int) texcoord.Y, face);
		}

		public long GetRegionFromArea(long areaId)
		{
			UnpackAreaId(areaId, out int face, out int x, out int y);
			// Integer division: with 47 areas per region, area x = 50 lands in region 1.
			x /= AreasPerRegionCount;
			y /= AreasPerRegionCount;

			return PackAreaId(x, y, face);
		}

		public int RegionCount => m_regionCount;

		public int AreaCount => m_areaCount;

		public int AreasPerRegionCount => m_areaCount / m_regionCount;

		public double ApproximateSectorSize { get; set; }

		public int GetRegionOffset(int regionCol)
		{
			// Returns the first area column of the given region; for example, region 2 with 47
			// areas per region starts at 94.
			return regionCol * AreasPerRegionCount;
		}

		public int CalculateManhattanDistance(long area1, long area2)
		{
			UnpackAreaId(area1, out int face1, out int x1, out int y1);
			UnpackAreaId(area2, out int face2, out int x2, out int y2);

			// Face indices that differ only in the lowest bit (0/1, 2/3, 4/5) are treated as
			// opposite. There the translated difference is subtracted from 2 × AreaCount, so 94
			// areas and a difference of 10 give 178.
			Vector2I otherFaceCoord = new Vector2I(x2, y2);
			// Brings the second area's coordinates into the first face's frame so both can be
			// subtracted directly.
			MyEnvironmentCubemapHelper.TranslateTexcoordsToFace(AreaCount, ref otherFaceCoord, face2, face1, out otherFaceCoord);

			// This should only be true when the areas are on opposite sides of the planet
			if ( (face1 ^ face2) == 1 )
				return AreaCount * 2 - (Math.Abs(x1 - otherFaceCoord.X) + Math.Abs(y1 - otherFaceCoord.Y));

			return Math.Abs(x1 - otherFaceCoord.X) + Math.Abs(y1 - otherFaceCoord.Y);
		}

		public unsafe void DebugDrawArea(long areaId, Color color)
		{
			var worldPosition = Entity.WorldMatrix.Translation;
			
			var localBounds = CalculateBounds(areaId);
			float minDistance;
			float maxDistance;
			
			// The array is pinned so its address can be passed to the shape, which reports the
			// lowest and highest surface distance over the four corners.
			fixed (Vector3D* ptr = localBounds)
				(Entity as MyPlanet).Provider.Shape.GetBounds(ptr, localBounds.Length, out minDistance, out maxDistance);

			var verts = new Vector3D[localBounds.Length * 2];
			for ( var i = 0; i < localBounds.Length; i++ )
			{
				var vert = localBounds[i];
				// Each corner becomes a direction from the planet center. Its vertex pair is
				// placed 2 below the lowest and 20 above the highest surface distance.
				vert.Normalize();

				verts[i * 2] = vert * (minDistance - 2) + worldPosition;
				verts[i * 2 + 1] = vert * (maxDistance + 20) + worldPosition;
			}

			int n = verts.Length;

			// Vertices come in bottom/top pairs per corner, so each pass draws one wall quad as
			// two triangles to the next corner, wrapping back to the first through modulo n.
			for ( var i = 0; i < verts.Length; i += 2 )
			{
				MyRenderProxy.DebugDrawTriangle(
					verts[i], verts[i + 1], verts[(i + 3) % n],
					color, true, true
				);
				MyRenderProxy.DebugDrawTriangle(
					verts[i], verts[(i + 3) % n], verts[(i + 2) % n],
					color, true, true
				);
			}
		}

		public long GetNeighbour(long area, int neighIndex)
		{
			// Index 0 steps -X, 1 steps +X, 2 steps -Y and 3 steps +Y; any other index returns the
			// same area.
			Vector2I coords = default;
			UnpackAreaId(area, out int face, out coords.X, out coords.Y);

			switch ( neighIndex )
			{
				case 0:
					--coords.X;
					// Stepping past an edge hands the out-of-range coordinate to the cube helper,
					// which returns the adjacent face and the matching coordinates on it.
					if ( coords.X < 0 )
						MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(coords, face, neighIndex, m_areaCount, out face, out coords);
					break;
				case 1:
					++coords.X;
					if ( coords.X >= m_areaCount )
						MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(coords, face, neighIndex, m_areaCount, out face, out coords);
					break;
				case 2:
					--coords.Y;
					if ( coords.Y < 0 )
						MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(coords, face, neighIndex, m_areaCount, out face, out coords);
					break;
				case 3:
					++coords.Y;
					if ( coords.Y >= m_areaCount )
						MyEnvironmentCubemapHelper.TranslatePixelCoordsToNeighboringFace(coords, face, neighIndex, m_areaCount, out face, out coords);
					break;
			}

			return PackAreaId(coords.X, coords.Y, face);
		}
	}
}
