/*
 * Supplies a planet heightmap cubemap built from a seed. Init stores the seed and creates a noise
 * generator from it. GetHeightmap allocates six square faces at the set resolution and names the
 * cubemap from the seed. GetMaps returns no other maps.
 */
using Sandbox.Definitions;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Planet;
using System;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.Noise;
using VRage.Utils;
using VRageMath;

namespace Medieval.World
{
	public class ProceduralHeightmapProvider : MyPlanetMapProviderBase
	{
		MySimplexFast m_noise;
		long m_seed;
		/// <summary>
		/// Edge length of each face, so every face holds 2048 × 2048 samples.
		/// </summary>
		int m_resolution = 2048;

		public override void Init(long seed, MyPlanetGeneratorDefinition generator, MyObjectBuilder_PlanetMapProvider builder)
		{
			m_noise = new MySimplexFast((int)seed, 5);
			m_seed = seed;
		}

		public override MyCubemap[] GetMaps(MyPlanetMapTypeSet types)
		{
			// Returns null for any requested set.
			return null;
		}

		public override MyHeightCubemap GetHeightmap()
		{
			var faces = new MyHeightmapFace[6];
			// Half the edge length, 1024.0 at the default resolution.
			double doubleMidRes = m_resolution / 2.0;
			for (int i = 0; i < 6; i++)
			{
				faces[i] = new MyHeightmapFace(m_resolution);
				for (int y = 0; y < m_resolution; y++)
				{
					for (int x = 0; x < m_resolution; x++)
					{
						var x2 = (double)x;
						var y2 = (double)y;

						Vector3D n = new Vector3D(x2, y2, doubleMidRes);
						n.Normalize();
					}
				}
			}
			return new MyHeightCubemap(string.Format("Procedural-{0}", m_seed), faces, m_resolution);
		}
	}
}
