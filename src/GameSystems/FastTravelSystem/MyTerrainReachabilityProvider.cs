/*
 * Blocks fast travel over terrain that is too steep or too high. The first FillReachability or
 * ExportMaps call builds one bool grid per cube face and keeps it. A face's grid is read from the
 * definition's override image when that image has the right size and a supported format. Otherwise
 * it is computed from the planet heightmap by IsBlocked. Each fill then ORs BlockedByEnvironment
 * into every cached cell, and the thresholds come from the definition set in Init, or from the
 * field defaults when there is none.
 */
using Medieval.Definitions.GameSystems;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Map;
using ObjectBuilders;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Planet;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using VRage.Definitions;
using VRage.FileSystem;
using VRage.Factory;
using VRage.Game;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using System.IO;

namespace Medieval.GameSystems.FastTravelSystem
{
    [MyReachabilityProvider(typeof(MyObjectBuilder_TerrainReachabilityProvider))]
    public class MyTerrainReachabilityProvider : MyReachabilityProviderBase
    {
        private MyHeightCubemap m_cubemap;
        private int m_areaCount;
        private bool[][] m_cache;

        /// <summary>
        /// The rise and height thresholds are fractions of the full ushort height range, and these
        /// defaults apply only when no definition is found.
        /// </summary>
        private float m_riseThreshold = 0.1f;
        private float m_heightThreshold = 0.7f;
        public MyTerrainReachabilityProviderDefinition Definition { get; private set; }
        public override void Init(MyPlanetReachabilityComponent reachability, MyObjectBuilder_ReachabilityProviderBase builder) {
            base.Init(reachability, builder);
            MyObjectBuilder_TerrainReachabilityProvider b = (MyObjectBuilder_TerrainReachabilityProvider)builder;
            Definition = MyDefinitionManager.Get<MyTerrainReachabilityProviderDefinition>(b.Definition);

            if (Definition != null) {
                m_riseThreshold = Definition.RiseThreshold;
                m_heightThreshold = Definition.HeightThreshold;
            }
        }

        /// <summary>
        /// If the entity is not a planet or has no areas component, this returns before building
        /// anything and m_cache stays null.
        /// </summary>
        private unsafe void Precalculate() {
            Vector2I uv;

            if (!(Reachability.Container.Entity is MyPlanet planet))
                return;

            MyPlanetAreasComponent areas;
            Reachability.Container.TryGet(out areas);
            if (areas == null)
                return;
            m_cubemap = planet.Provider.Shape.Heightmap;
            m_areaCount = Reachability.Areas.AreaCount;
            // Six cube faces, each holding m_areaCount squared cells in row-major order.
            m_cache = new bool[6][];
            for (int i = 0; i < 6; i++) {
                m_cache[i] = new bool[m_areaCount * m_areaCount];

                bool loaded = false;
                // A null override entry means the face is always generated from the heightmap.
                if (Definition != null && Definition.Overrides[i] != null) {
                    string path = Path.Combine(MyFileSystem.ContentPath, Definition.Overrides[i]);
                    try {
                        Bitmap bmp = new Bitmap(MyFileSystem.OpenRead(path));
                        if (bmp.Width != m_areaCount || bmp.Height != m_areaCount) {
                            MyLog.Default.Error("Error loading reachability texture '{1}': Resolution does not match expected {0}x{0}.", m_areaCount, path);
                            MyLog.Default.Error("Falling back to generated");
                        }
                        else if (bmp.PixelFormat != PixelFormat.Format32bppArgb && bmp.PixelFormat != PixelFormat.Format24bppRgb && bmp.PixelFormat != PixelFormat.Format8bppIndexed) {
                            MyLog.Default.Error("Error loading reachability texture '{0}': Format {1} is not supported.", path, bmp.PixelFormat);
                            MyLog.Default.Error("Falling back to generated");
                        }
                        else {
                            BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(default(Point), bmp.Size), ImageLockMode.ReadOnly, bmp.PixelFormat);
                            bool[] arr = m_cache[i];
                            byte* ptr = (byte*)data.Scan0.ToPointer();
                            // Bytes per pixel: 4, 3 or 1 for the three accepted formats, and the
                            // raw bytes are averaged, so for 8bpp indexed the palette index is
                            // compared.
                            int ppb = Image.GetPixelFormatSize(bmp.PixelFormat) >> 3;
                            for (uv.Y = 0; uv.Y < m_areaCount; uv.Y++) {
                                for (uv.X = 0; uv.X < m_areaCount; uv.X++) {
                                    Vector2I index = uv;
                                    // Moves the image cell into the heightmap's layout for this
                                    // face, so the cache matches the cells that IsBlocked
                                    // computes.
                                    MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)i, m_areaCount, ref index, out int _);
                                    int color = 0;
                                    for (int j = 0; j < ppb; j++)
                                        color += ptr[j];
                                    color /= ppb;
                                    // Dark pixels block: a 32bpp pixel with bytes 0,0,0,255
                                    // averages 63, which is below 128, so it is blocked.
                                    arr[index.Y * m_areaCount + index.X] = color < 128;
                                    ptr += ppb;
                                }
                            }
                            bmp.UnlockBits(data);
                            loaded = true;
                        }
                    }
                    catch (Exception e) {
                        MyLog.Default.Error("Error loading reachability texture '{1}': {0}", e.Message, path);
                        MyLog.Default.Error("Falling back to generated");
                    }
                }

                // Reached when there is no override or the image was rejected or failed to load.
                if (!loaded) {
                    for (int y = 0; y < m_areaCount; y++) {
                        for (int x = 0; x < m_areaCount; x++) {
                            m_cache[i][y * m_areaCount + x] = IsBlocked(i, new Vector2I(x, y));
                        }
                    }
                }
            }
        }

        public override void FillReachability(long playerId, MyReachabilityData[][] data) {
            if (data == null)
                return;

            // The cache is built lazily, on the first fill.
            if (m_cache == null)
                Precalculate();

            for (int face = 0; face < 6; face++) {
                for (int y = 0; y < m_areaCount; y++) {
                    for (int x = 0; x < m_areaCount; x++) {
                        // Only adds the flag and never clears it, so flags set by earlier
                        // providers survive.
                        if (m_cache[face][y * m_areaCount + x]) {
                            data[face][y * m_areaCount + x].m_state |= MyReachabilityState.BlockedByEnvironment;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an area cell to a half-open block of heightmap texels. For example, with resolution
        /// 2048 and 64 areas per side, cell (3,5) spans x 96 to 128 and y 160 to 192.
        /// </summary>
        public bool IsBlocked (int face, Vector2I cell) {
            Vector2I min = cell * new Vector2I(m_cubemap.Resolution) / m_areaCount;
            Vector2I max = (cell + 1) * new Vector2I(m_cubemap.Resolution) / m_areaCount;

            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, m_cubemap.Resolution, ref min, out int heightmapFace);
            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, m_cubemap.Resolution, ref max, out heightmapFace);

            // When the face mapping flips an axis, the transformed corners come out reversed. They
            // are swapped and both shifted by one so the loop still runs from an inclusive min to
            // an exclusive max.
            if (min.X > max.X) {
                MyUtils.Swap(ref min.X, ref max.X);
                min.X++;
                max.X++;
            }
            if (min.Y > max.Y) {
                MyUtils.Swap(ref min.Y, ref max.Y);
                min.Y++;
                max.Y++;
            }

            MyHeightmapFace f = m_cubemap[heightmapFace];
            ushort[] data = f.Data;

            ushort minHeight = 65535;
            ushort maxHeight = 0;
            // With the defaults this is 6553 for the rise and 45874 for the height, because the
            // cast truncates.
            ushort thresholdHigh = (ushort)(m_riseThreshold * 65535f);
            ushort thresholdLow = (ushort)(m_heightThreshold * 65535f);

            int pos = f.GetRowStart(min.Y) + min.X;
            for (int y = min.Y; y < max.Y; y++) {
                for (int  x = min.X; x < max.X; x++) {
                    ushort value = data[pos];
                    if (value > maxHeight)
                        maxHeight = value;
                    if (value < minHeight)
                        minHeight = value;

                    // Returns as soon as the height spread seen so far exceeds the rise limit or
                    // any texel exceeds the height limit. For example, texels 10000 and 17000
                    // differ by 7000, which is above 6553, so the cell is blocked.
                    if (maxHeight - minHeight > thresholdHigh)
                        return true;
                    else if (maxHeight > thresholdLow)
                        return true;
                    pos++;
                }
                // Skips the rest of the stride so pos lands on min.X of the next row.
                pos += f.RowStride - (max.X - min.X);
            }

            return false;
        }

        /// <summary>
        /// Writes one PNG per face, named Ft_ followed by the direction, with open cells white and
        /// blocked cells black. A single bitmap is rewritten and saved for each face.
        /// </summary>
        public unsafe void ExportMaps (string path) {

            if (m_cache == null)
                Precalculate();

            Bitmap bmp = new Bitmap(m_areaCount, m_areaCount);
            BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(default(Point), bmp.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            MyImageTransformations.Pixel* ptr = (MyImageTransformations.Pixel*)data.Scan0.ToPointer();
            for (int face = 0; face < 6; face++) {
                for (int i = 0; i < m_cache[face].Length; i++) {
                    if (!m_cache[face][i])
                        ptr[i] = new MyImageTransformations.Pixel(255, 255, 255, 255);
                    else
                        ptr[i] = new MyImageTransformations.Pixel(0, 0, 0, 255);
                }
                string p = Path.Combine(path, $"Ft_{(Base6Directions.Direction)face}.png");
                bmp.Save(p);
            }
            bmp.UnlockBits(data);
            bmp.Dispose();
        }
    }
}
