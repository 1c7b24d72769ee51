/*
 * Builds one square map texture for each of a planet's six cube faces ("kingdoms") on clients, and
 * does nothing on dedicated servers. When the component enters the scene it gathers the heightmap,
 * the environment cubemaps, the area component and the session map cache, then queues all six
 * faces with the local character's face first. Up to six worker jobs drain that shared queue. Each
 * face is composed in layers: a shaded height relief, then feature colours taken from the biome
 * and material maps and blurred, then sprites picked per grid cell from height statistics and the
 * dominant biome. Finished faces go to the cache and their paths become readable through
 * IsKingdomReady, GetKingdomMap and GetRegionMap. When the cache already holds maps for the planet
 * name and definition hash, only the paths are recorded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ObjectBuilders.Definitions;
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.GUI.Ingame.Map;
using Sandbox;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Planet;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Replication;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Utils;
using VRage.Systems;
using VRage.ParallelWorkers;
using VRageMath;
using VRageRender;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.FileSystem;
using VRage.Logging;
using VRage.Utils;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Size = System.Drawing.Size;

namespace Medieval.Entities.Components.Planet
{
    [VRage.Game.Components.MyComponent(typeof(MyObjectBuilder_MedievalMapBackgroundComponentDefinition))]
    [VRage.Components.MyDependency(typeof(MyPlanetAreasComponent))]
    public class MyMedievalMapBackgroundComponent : MyEntityComponent, IMyMapBackgroundGenerator
    {
        /// <summary>
        /// When true, PrecalculateFeatures also saves each blurred feature texture to
        /// FeatureTexturePath, for inspection.
        /// </summary>
        public static bool EnableDebugDumps = false;
        
        /// <summary>
        /// Carries the caller's optional callbacks to every worker job; either may be null, and
        /// ParallelJob checks before invoking them.
        /// </summary>
        private class CalculateParams
        {
            public readonly Action Completion;
            public readonly Action<float> Progress;
            
            public CalculateParams(Action completion, Action<float> progress)
            {
                this.Completion = completion;
                this.Progress = progress;
            }
        }

        MyMedievalMapBackgroundDefinition m_definition;
        MyPlanet m_planet;
        MyPlanetAreasComponent m_areas;
        MyHeightCubemap m_heightmap;
        /// <summary>
        /// Read by position: entry 0 is used as the material map and entry 1 as the biome map;
        /// either may be null and is checked before each use.
        /// </summary>
        MyCubemap[] m_environmentMaps;
        MyMapSessionComponent m_cache;

        string m_name;
        /// <summary>
        /// Definition version hash; together with m_name it decides whether the session cache
        /// already holds usable maps.
        /// </summary>
        int m_hash;
        /// <summary>
        /// Decided in StartCalculateAll; when true, GenerateKingdom draws nothing and the cached
        /// faces are reused.
        /// </summary>
        bool m_cached;

        /// <summary>
        /// Largest resolution among the non-null environment maps, or 0 when none exist; it sizes
        /// the feature texture and a value of 0 disables the feature layer.
        /// </summary>
        int m_environmentMapResolution;
        int m_mapResolution;
        /// <summary>
        /// Sprite cells per face side, so a face has the square of this many cells.
        /// </summary>
        int m_spriteCount;

        /// <summary>
        /// On dedicated servers no definition is stored; the other entry points also return early
        /// there, so the component stays inert.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            if(MySession.Static.IsDedicated) return;

            m_definition = (MyMedievalMapBackgroundDefinition)definition;
            m_spriteCount = m_definition.SpriteCount;
        }

        /// <summary>
        /// Needs Init to have run first, because the definition supplies the hash and the
        /// resolution.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if(MySession.Static.IsDedicated) return;

            m_planet = (MyPlanet)Entity;
            m_heightmap = m_planet.Provider.Shape.Heightmap;
            m_environmentMaps = m_planet.Provider.Material.Maps;
            m_areas = Container.Get<MyPlanetAreasComponent>();
            m_cache = MySession.Static.Components.Get<MyMapSessionComponent>();

            // Whitespace in the storage name becomes underscores, e.g. "Big Planet" gives
            // "Big_Planet"; this name keys the cache checks and the face texture paths.
            m_name = System.Text.RegularExpressions.Regex.Replace(m_planet.StorageName, @"\s", "_");
            m_hash = m_definition.GetVersionHash();

            m_mapResolution = m_definition.Resolution;
            m_environmentMapResolution = 0;
            
            // Takes the maximum over the maps, so material and biome maps of 512 and 1024 give
            // 1024.
            foreach(var map in m_environmentMaps)
                if(map != null)
                    m_environmentMapResolution = Math.Max(m_environmentMapResolution, map.Resolution);

            // Defaults to half the default worker group, with at least one job: 8 workers give 4
            // jobs and 1 worker gives 1.
            MaxParallelJobs = Math.Max(Workers.Manager.GetWorkerCount(Workers.Manager.DefaultGroup) / 2, 1);

            // The face that the local character stands over is generated first, found from the
            // character's position relative to the planet centre.
            if(MySession.Static.LocalCharacter != null) {
                Vector3D relativeCamera = MySession.Static.LocalCharacter.PositionComp.GetPosition() - Entity.PositionComp.GetPosition();
                int kingdom = MyEnvironmentCubemapHelper.FindCubeFace(ref relativeCamera);
                PriorityKingdom = kingdom;
            }

            StartCalculateAll();
        }

        /// <summary>
        /// Unloads the six face textures from the renderer by their cache paths.
        /// </summary>
        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();

            // The cache is only set in OnAddedToScene on a client; without it there are no face
            // paths to unload.
            if(m_cache == null)
                return;

            for(int i = 0; i < 6; ++i)
                MyRenderProxy.UnloadTexture(m_cache.GetMapFacePath(m_name, (Base6Directions.Direction)i));
        }

        /// <summary>
        /// A value of -1 or below keeps the full worker count; StartCalculateAll then caps the
        /// number of jobs at six in either case.
        /// </summary>
        public int MaxParallelJobs { get; set; }
        /// <summary>
        /// Index of the face to generate first; values outside 0..5 are reset to 0 when generation
        /// starts.
        /// </summary>
        public int PriorityKingdom { get; set; }

        /// <summary>
        /// One entry per face, filled by the worker that finished that face; a null entry means the
        /// face is not ready yet.
        /// </summary>
        private readonly string[] m_mapPaths = new string[6];
        /// <summary>
        /// Face indices still to generate, shared by all worker jobs; each face is dequeued by
        /// exactly one job.
        /// </summary>
        private MyConcurrentQueue<int> m_pendingTasks = new MyConcurrentQueue<int>();
        /// <summary>
        /// Finished-face counter, raised atomically by the jobs; the job that brings it to six
        /// schedules the completion callback.
        /// </summary>
        private int m_jobCount;
        /// <summary>
        /// Set once jobs are started rather than once they finish, so GetKingdomMap can return null
        /// for a face still pending; IsKingdomReady tells them apart.
        /// </summary>
        bool m_ready;
        /// <summary>
        /// Blocks a second start while generation runs; it is cleared in the completion callback
        /// after all six faces are done.
        /// </summary>
        bool m_jobsStarted = false;

        /// <summary>
        /// Passing regenerate as true ignores an existing cache entry and redraws every face.
        /// </summary>
        public void StartCalculateAll(Action completion = null, Action<float> progress = null, bool regenerate = false)
        {
            if(MySession.Static.IsDedicated)
                return;

            if(m_definition == null)
                throw new InvalidOperationException("Map generator is not initialized yet!");

            if(m_jobsStarted) {
                MyLog.Default.Warning("Background generator is already operating or has already finished.");
                return;
            }

            m_jobsStarted = true;
            // When no usable cache exists, the cache is prepared for fresh writes under this name
            // and hash.
            m_cached = m_cache.IsCached(m_name, m_hash) && !regenerate;
            if(!m_cached) m_cache.PrepareMapCache(m_name, m_hash);

            // With PriorityKingdom 3 the queue becomes 3, 0, 1, 2, 4, 5.
            if(PriorityKingdom < 0 || PriorityKingdom > 5) PriorityKingdom = 0;
            m_pendingTasks.Enqueue(PriorityKingdom); // Do priority kingdom first - others are less important

            for(int i = 0; i < 6; ++i)
                if(PriorityKingdom != i) m_pendingTasks.Enqueue(i);

            // With MaxParallelJobs at -1 and 12 workers, min(12, 6) gives 6 jobs; with
            // MaxParallelJobs at 2 only 2 jobs start and each handles several faces.
            int workers = Workers.Manager.GetWorkerCount(Workers.Manager.DefaultGroup);
            if(MaxParallelJobs > -1) workers = MaxParallelJobs;
            var parms = new CalculateParams(completion, progress);

            workers = Math.Min(workers, 6);
            // Reset before any job starts, because ParallelJob compares this counter with six to
            // detect the end.
            m_jobCount = 0;
            for(int i = 0; i < workers; ++i)
                Workers.Do(parms, ParallelJob);

            // Set right after scheduling, before any face can be finished.
            m_ready = true;
        }

        /// <summary>
        /// Out-of-range directions return false instead of throwing.
        /// </summary>
        public bool IsKingdomReady(Base6Directions.Direction face)
        {
            int idx = (int)face;
            if(idx < 0 || idx >= m_mapPaths.Length)
                return false;

            return m_mapPaths[(int)face] != null;
        }

        public string GetKingdomMap(Base6Directions.Direction face)
        {
            if(!m_ready)
                throw new InvalidOperationException("Maps are not calculated yet!");

            return m_mapPaths[(int)face];
        }

        /// <summary>
        /// Unpacks the region grid position from the id and returns the matching pixel square of
        /// the face map; the face part from the id is not used, and the face argument picks the
        /// texture.
        /// </summary>
        public void GetRegionMap(Base6Directions.Direction face, long regionId, out string path, out VRageMath.Rectangle cropRegion)
        {
            if(!m_ready)
                throw new InvalidOperationException("Maps are not calculated yet!");

            int facePart, regX, regY;
            MyPlanetAreasComponent.UnpackAreaId(regionId, out facePart, out regX, out regY);
            int kingdomRegions = m_areas.RegionCount;

            // Multiplication comes before integer division to keep precision: with resolution
            // 1024, 8 regions per side and region (2, 5), min is (256, 640) and max is (384, 768),
            // so the crop is 128 by 128 pixels.
            Vector2I min = new Vector2I(regX, regY) * m_mapResolution / kingdomRegions;
            Vector2I max = new Vector2I(regX + 1, regY + 1) * m_mapResolution / kingdomRegions;

            cropRegion = new VRageMath.Rectangle((Vector2)min, (Vector2)(max - min));
            path = GetKingdomMap(face);
        }

        /// <summary>
        /// Each job keeps taking faces until the queue is empty, so fewer jobs than faces still
        /// cover all six.
        /// </summary>
        void ParallelJob(CalculateParams parms)
        {
            int currentKingdom;
            while(m_pendingTasks.TryDequeue(out currentKingdom))
            {
                GenerateKingdom(currentKingdom);
                // The path is stored only after GenerateKingdom returns, so IsKingdomReady turns
                // true only once the face is in the cache.
                m_mapPaths[currentKingdom] = m_cache.GetMapFacePath(m_name,
                                                                    (Base6Directions.Direction)currentKingdom);

                int doneCount = Interlocked.Increment(ref m_jobCount);
                if(parms.Progress != null) parms.Progress(m_jobCount / 6f);
                // Only the job whose increment reached six schedules the completion callback,
                // which also clears m_jobsStarted.
                if(doneCount == 6)
                    Workers.ScheduleCallback(() => {
                        if(parms.Completion != null) parms.Completion();
                        m_jobsStarted = false;
                    }, true);
            }
        }

        /// <summary>
        /// One per sprite grid cell: Sprite -1 means nothing is drawn, and the offsets shift the
        /// sprite from its cell centre.
        /// </summary>
        struct SpritemapEntry
        {
            public short Sprite;
            public sbyte OffsetX;
            public sbyte OffsetY;
        }

        /// <summary>
        /// Thread-static because jobs on several threads run StudyEnvironmentMap at once; each
        /// thread starts with null and creates its own dictionary.
        /// </summary>
        [ThreadStatic] static Dictionary<byte, int> m_tmpBiomeFrequencies;

        /// <summary>
        /// Fills the entries row by row (z, then x), which is the same order DrawSprites reads them
        /// in.
        /// </summary>
        SpritemapEntry[] CalculateSpriteMap(int face)
        {
            int spritesPerSide = m_spriteCount;
            int spriteCount = spritesPerSide * spritesPerSide;
            MyRandom rand = new MyRandom();

            int spriteRegion = MyEnvironmentCubemapHelper.GetHeightmapFace((Base6Directions.Direction)face);
            var hmapFace = m_heightmap[spriteRegion];
            bool biomeMapExists = m_environmentMaps[1] != null;
            var biomeMapFace = biomeMapExists ? m_environmentMaps[1][spriteRegion] : null;

            var sprites = new SpritemapEntry[spriteCount];

            int idx = 0;
            for(int z = 0; z < spritesPerSide; ++z)
            {
                for(int x = 0; x < spritesPerSide; ++x)
                {
                    Vector2I cell = new Vector2I(x, z);
                    float minH, maxH, avgH;
                    Vector2I offsetRelative;
                    StudyHeightmap(hmapFace, face, cell, spritesPerSide, out minH, out maxH, out avgH, out offsetRelative);

                    // Picks the height sprite set from the cell's relief (max minus min) and its
                    // average height, both in 0..1.
                    var selHeight = m_definition.GetHeightSprites(maxH - minH, avgH);
                    
                    byte heightPriority;
                    short sprite;
                    if(selHeight != null) {
                        heightPriority = selHeight.Value.Priority;
                        int[] spriteVariants = selHeight.Value.Variants;
                        // The variant comes from a hash of the cell index scaled by the variant
                        // count, so it is stable between runs: a hash value of 0.6 with 4 variants
                        // picks index 2.
                        sprite = (short)spriteVariants[(int)(spriteVariants.Length * MyHashUtils.UniformFloatFromSeed(idx))];
                    } else {
                        heightPriority = 0;
                        sprite = -1;
                    }

                    // Starts at -1, so a cell without a biome sprite keeps its height sprite even
                    // when that has priority 0.
                    int biomePriority = -1;
                    short biomeSprite = 0;
                    if(biomeMapExists) {
                        float density;
                        int mostFrequent;
                        StudyEnvironmentMap(biomeMapFace, face, cell, spritesPerSide, out mostFrequent, out density);
                        
                        if(mostFrequent >= 0)
                        {
                            var selBiome = m_definition.GetBiomeSprites((byte)mostFrequent, density);
                            if(selBiome != null) {
                                biomePriority = selBiome.Value.Priority;
                                int[] spriteVariants = selBiome.Value.Sprites;
                                biomeSprite = (short)spriteVariants[(int)(spriteVariants.Length * MyHashUtils.UniformFloatFromSeed(idx))];
                            }
                        }
                    }

                    // Adds a random jitter of -64 to under 64 to the offset obtained from the
                    // height centre of mass.
                    offsetRelative.X += (int)(rand.NextFloat() * 128 - 64);
                    offsetRelative.Y += (int)(rand.NextFloat() * 128 - 64);

                    // The biome sprite wins only on strictly higher priority; on a tie the height
                    // sprite (or no sprite) stays.
                    if(heightPriority < biomePriority)
                        sprite = biomeSprite;

                    sprites[idx++] = new SpritemapEntry()
                    {
                        Sprite = sprite,
                        OffsetX = (sbyte)offsetRelative.X,
                        OffsetY = (sbyte)offsetRelative.Y,
                    };
                }
            }

            return sprites;
        }

        /// <summary>
        /// Draws each cell's sprite from the sprite sheet, centred in its cell and shifted by its
        /// offset; if the sheet fails to load, the error is logged and the texture keeps no sprite
        /// layer.
        /// </summary>
        void DrawSprites(Bitmap target, SpritemapEntry[] sprites)
        {
            Image spriteSheet;
            try {
                spriteSheet = Image.FromFile(Path.Combine(MyFileSystem.ContentPath, m_definition.SpriteSheePath));
            } catch (Exception e) {
                MyLog.Default.Error("Could not load map sprite sheet: {0}", e);
                return;
            }

            int baseSize = m_definition.SpriteBaseSize;
            int resolution = target.Width;
            // Sprites are authored for a cell of SpriteBaseSize pixels: a 2048 map with 32 cells
            // and base 128 gives scale 0.5, so a 128-pixel sprite is drawn at 64.
            float scale = (float)resolution / ((float)m_spriteCount * baseSize);
            // Offsets are in units of 1/255 of a cell: with 64-pixel cells an offset of 64 moves
            // the sprite about 16 pixels.
            float offsetScale = (float)resolution / ((float)m_spriteCount * 255);

            using(var g = Graphics.FromImage(target))
            {
                int div = m_spriteCount;
                int cur = 0;
                for(int z = 0; z < div; ++z)
                {
                    for(int x = 0; x < div; ++x)
                    {
                        var entry = sprites[cur++];
                        if(entry.Sprite == -1)
                            continue;

                        var spriteData = m_definition.Sprites[entry.Sprite];
                        Vector2 mapCenter = new Vector2(x + 0.5f, z + 0.5f) * (resolution / (float)div);
                        Size drawSize = new Size((int)Math.Round(spriteData.Width * scale),
                                                 (int)Math.Round(spriteData.Height * scale));
                        Size randomOffset = new Size((int)Math.Round(entry.OffsetX * offsetScale),
                                                     (int)Math.Round(entry.OffsetY * offsetScale));
                        Point mapPos = new Point((int)mapCenter.X, (int)mapCenter.Y) - new Size(drawSize.Width / 2, drawSize.Height / 2) + randomOffset;

                        g.DrawImage(spriteSheet, new Rectangle(mapPos, drawSize), spriteData.CropArea, GraphicsUnit.Pixel);
                    }
                }
            }

            spriteSheet.Dispose();
        }

        /// <summary>
        /// Debug output: for each face it writes a PNG with one pixel per sprite cell, encoding the
        /// cell's height statistics as colour.
        /// </summary>
        public void OutputHeightStudy()
        {
            int spriteCount = m_spriteCount;
            for(int face = 0; face < 6; ++face)
            {
                int spriteRegion = MyEnvironmentCubemapHelper.GetHeightmapFace((Base6Directions.Direction)face);
                var hmapFace = m_heightmap[spriteRegion];
                string outPath = Path.Combine(MyFileSystem.UserDataPath, "Map",
                    string.Format("HeightStudy_{0}.png", (Base6Directions.Direction)face));

                Bitmap temp = new Bitmap(spriteCount, spriteCount, PixelFormat.Format32bppArgb);
                for(int z = 0; z < spriteCount; ++z)
                {
                    for(int x = 0; x < spriteCount; ++x)
                    {
                        float minH, maxH, avgH;
                        Vector2I center;
                        StudyHeightmap(hmapFace, face, new Vector2I(x, z), spriteCount,
                            out minH, out maxH, out avgH, out center);

                        // Red holds the relief (max minus min) and blue the average height, each
                        // scaled from 0..1 to 0..255.
                        temp.SetPixel(x, z, Color.FromArgb(255, (int)(255 * (maxH - minH)), 0, (int)(255 * avgH)));
                    }
                }

                temp.Save(outPath);
                temp.Dispose();
            }
        }

        /// <summary>
        /// Scales the cell from the sprite grid to heightmap pixels, converts both corners into the
        /// face's stored orientation, then scans the block for height minimum, maximum, mean and
        /// centre of mass. For example, resolution 1024, 32 subdivisions and cell (3, 0) give
        /// bounds (96, 0) to (128, 32) before conversion.
        /// </summary>
        unsafe void StudyHeightmap(MyHeightmapFace heightmap, int face, Vector2I cell, int subdivisions,
            out float minHeight, out float maxHeight, out float avgHeight, out Vector2I centerofMass)
        {
            Vector2I min = cell * new Vector2I(heightmap.Resolution) / subdivisions;
            Vector2I max = (cell + 1) * new Vector2I(heightmap.Resolution) / subdivisions;

            int region;
            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, heightmap.Resolution,
                ref min, out region);
            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, heightmap.Resolution,
                ref max, out region);

            // When the conversion mirrors an axis, min ends up above max; the ends are swapped and
            // both raised by one before scanning.
            if(min.X > max.X)
            {
                MyUtils.Swap(ref min.X, ref max.X);
                min.X++; max.X++;
            }

            if(min.Y > max.Y)
            {
                MyUtils.Swap(ref min.Y, ref max.Y);
                min.Y++; max.Y++;
            }
            
            ushort maxh = ushort.MinValue;
            ushort minh = ushort.MaxValue;
            uint sumh = 0;
            long sumX = 0;
            long sumY = 0;

            // Pixels to jump after each row, so that working lands on min.X of the next row.
            int skip = heightmap.RowStride - (max.X - min.X);
            int working = heightmap.GetRowStart(min.Y) + min.X;

            for(int y = min.Y; y < max.Y; ++y)
            {
                for(int x = min.X; x < max.X; ++x)
                {
                    ushort val = heightmap.Data[working++];

                    if(minh > val) minh = val;
                    if(maxh < val) maxh = val;
                    sumh += val;
                    // Height-weighted position sums; dividing them by the height sum gives the
                    // centre of mass.
                    sumX += val * x;
                    sumY += val * y;
                }

                working += skip;
            }

            // Heights are divided by 0xFFFF, so the outputs fall in 0..1.
            avgHeight = sumh / (float)(((max - min + 1).Size()) * 0xFFFF);
            minHeight = minh * (1f / 0xFFFF);
            maxHeight = maxh * (1f / 0xFFFF);

            // The centre of mass is made relative to the block and scaled so the block spans about
            // -127..128: on a 32-pixel block, a centre at 16 gives 16 * 255 / 32 - 127 = 0. A
            // block whose heights are all zero gives no offset.
            if(sumh != 0)
            {
                centerofMass = new Vector2I((int)(sumX / sumh), (int)(sumY / sumh));
                centerofMass -= min;
                centerofMass = centerofMass * 255 / (max - min) - 127;
            }
            else
                centerofMass = Vector2I.Zero;
        }

        /// <summary>
        /// Uses the same cell-to-pixel bounds as StudyHeightmap, counts only the biome values
        /// listed in UsefulBiomes, and reports the most frequent one with its share of the cell.
        /// </summary>
        void StudyEnvironmentMap(MyCubemapData<byte> biomeMap, int face, Vector2I cell, int subdivisions,
            out int mostFrequent, out float density)
        {
            Vector2I min = cell * new Vector2I(biomeMap.Resolution) / subdivisions;
            Vector2I max = (cell + 1) * new Vector2I(biomeMap.Resolution) / subdivisions;

            int region;
            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, biomeMap.Resolution,
                ref min, out region);
            MyEnvironmentCubemapHelper.GetHeightmapCoords((Base6Directions.Direction)face, biomeMap.Resolution,
                ref max, out region);

            if(min.X > max.X)
            {
                MyUtils.Swap(ref min.X, ref max.X);
                min.X++; max.X++;
            }

            if(min.Y > max.Y)
            {
                MyUtils.Swap(ref min.Y, ref max.Y);
                min.Y++; max.Y++;
            }

            var usefulBiomes = m_definition.UsefulBiomes;
            // Created lazily per thread and cleared on every call, so counts from the previous
            // cell never carry over.
            if(m_tmpBiomeFrequencies == null)
                m_tmpBiomeFrequencies = new Dictionary<byte, int>(usefulBiomes.Count);
            
            m_tmpBiomeFrequencies.Clear();

            int skip = biomeMap.RowStride - (max.X - min.X);
            int working = biomeMap.GetRowStart(min.Y) + min.X;

            for(int y = min.Y; y < max.Y; ++y)
            {
                for(int x = min.X; x < max.X; ++x)
                {
                    byte val = biomeMap.Data[working++];

                    if(usefulBiomes.Contains(val))
                    {
                        int count;
                        m_tmpBiomeFrequencies.TryGetValue(val, out count);
                        m_tmpBiomeFrequencies[val] = count + 1;
                    }
                }

                working += skip;
            }

            // Stays -1 when the cell holds none of the useful biomes; with a strict comparison, a
            // tie goes to whichever biome the enumeration meets first.
            mostFrequent = -1;
            int maxFreq = 0;
            foreach(var entry in m_tmpBiomeFrequencies)
            {
                if(maxFreq < entry.Value)
                {
                    maxFreq = entry.Value;
                    mostFrequent = entry.Key;
                }
            }

            // Share of the top biome: 600 matching pixels over an area of 33 by 33 (1089) give
            // about 0.55.
            density = maxFreq / (float)((max - min + 1).Size());
        }

        /// <summary>
        /// Location of the debug dump written when EnableDebugDumps is on.
        /// </summary>
        string FeatureTexturePath(int face)
        {
            return Path.Combine(MyMapSessionComponent.MapDataPath, string.Format("FeatureTexture_{0}.png", (Base6Directions.Direction)face));
        }

        /// <summary>
        /// Stretches the whole feature map over the face texture, rescaling from the environment
        /// map resolution to the map resolution, and draws on top of the layers already there.
        /// </summary>
        void DrawFeatures(Bitmap texture, Bitmap featureMap)
        {
            using(var g = Graphics.FromImage(texture))
            {
                g.DrawImage(featureMap, new Rectangle(new Point(), texture.Size), new Rectangle(new Point(), featureMap.Size), GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Builds a transparent texture at the largest environment map resolution and paints biome
        /// features, then material features. Where both match a pixel, the material colour ends on
        /// top. The texture is then box-blurred once and returned to the caller, who disposes of
        /// it.
        /// </summary>
        public unsafe Bitmap PrecalculateFeatures(int face)
        {
            int region = MyEnvironmentCubemapHelper.GetHeightmapFace((Base6Directions.Direction)face);
            Bitmap texture = new Bitmap(m_environmentMapResolution, m_environmentMapResolution);
            using(var g = Graphics.FromImage(texture))
            {
                g.Clear(Color.Transparent);
            }

            var biomeFeatures = m_definition.BiomeFeatures;
            if(biomeFeatures.Count > 0 && m_environmentMaps[1] != null)
            {
                PaintFeatures(texture, m_environmentMaps[1][region], biomeFeatures);
            }

            var materialFeatures = m_definition.MaterialFeatures;
            if(materialFeatures.Count > 0 && m_environmentMaps[0] != null)
            {
                PaintFeatures(texture, m_environmentMaps[0][region], materialFeatures);
            }

            // Blur
            {
                // The blur works on raw locked pixels in 32-bit ARGB layout and unlocks them
                // before any save or further drawing.
                var data = texture.LockBits(new Rectangle(new Point(), texture.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                var pixels = (MyImageTransformations.Pixel*)data.Scan0.ToPointer();
                BlurOnce(pixels, texture.Width);
                texture.UnlockBits(data);
            }

            if(EnableDebugDumps)
                texture.Save(FeatureTexturePath(face));

            return texture;
        }

        /// <summary>
        /// Performs a 3 by 3 box blur in place: cur indexes the top-left of the window, and the
        /// average is written to its centre, one row and one column further on. Because it works in
        /// place, pixels already blurred in the row above feed later windows. The one-pixel border
        /// is left as it was.
        /// </summary>
        unsafe void BlurOnce(MyImageTransformations.Pixel* original, int res)
        {
            int resPixels = res;
            int max = resPixels - 1;
            int cur = 0;

            // Only interior pixels are visited: a width of 4 processes (1, 1), (2, 1), (1, 2) and
            // (2, 2).
            for(int y = 1; y < max; ++y)
            {
                for(int x = 1; x < max; ++x)
                {
                    int indx = cur;

                    Vector4I sum;
                    sum = original[indx++];
                    sum += original[indx++];
                    sum += original[indx];

                    indx += resPixels - 2;
                    sum += original[indx++];
                    sum += original[indx++];
                    sum += original[indx];

                    indx += resPixels - 2;
                    sum += original[indx++];
                    sum += original[indx++];
                    sum += original[indx];

                    // Dividing by 9 averages the nine pixels of the window for each channel.
                    original[cur + resPixels + 1] = sum / 9;
                    cur += 1;
                }

                // After res - 2 steps in a row, two more bring cur to the start of the next row.
                cur += 2;
            }
        }

        /// <summary>
        /// Colours every environment-map pixel whose value has a feature entry; other pixels keep
        /// whatever was already painted.
        /// </summary>
        unsafe void PaintFeatures(Bitmap map, MyCubemapData<byte> environmentMap, Dictionary<byte, MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature> features)
        {
            int environmentMapRes = environmentMap.Resolution;
            int mapRes = map.Width;
            // Maps smaller than the largest environment map take the rectangle path below, because
            // the target texture is sized to the largest.
            bool directCopy = mapRes == environmentMapRes;

            // Source row padding to skip after each row; reading starts at row 0.
            int skip = environmentMap.RowStride - environmentMapRes;
            int working = environmentMap.GetRowStart(0);
            // Direct path: the colour is written straight into the locked 32-bit pixels at the
            // same position.
            if(directCopy) // If biome map and final map texture have the same resolution, copy directly, skipping GDI+ vector rendering
            {
                var mapData = map.LockBits(new Rectangle(new Point(), map.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                var mapPixels = (uint*)mapData.Scan0.ToPointer();

                fixed(byte* biomePixels = environmentMap.Data)
                {
                    for(int y = 0; y < environmentMapRes; ++y)
                    {
                        for(int x = 0; x < environmentMapRes; ++x)
                        {
                            var biome = biomePixels[working++];
                            MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature feature;
                            if(features.TryGetValue(biome, out feature))
                                mapPixels[x + y * environmentMapRes] = (uint)feature.GdiColor.ToArgb();
                        }

                        working += skip;
                    }
                }

                map.UnlockBits(mapData);
            }
            else
            {
                // Scaled path: each source pixel becomes a filled rectangle, so a 512 map painted
                // onto a 2048 texture gives 4 by 4 blocks.
                using(var g = Graphics.FromImage(map))
                {
                    var brush = new SolidBrush(Color.White);
                    fixed(byte* biomePixels = environmentMap.Data)
                    {
                        for(int y = 0; y < environmentMapRes; ++y)
                        {
                            for(int x = 0; x < environmentMapRes; ++x)
                            {
                                var biome = biomePixels[working++];
                                MyObjectBuilder_MedievalMapBackgroundComponentDefinition.MapFeature feature;
                                if(features.TryGetValue(biome, out feature))
                                {
                                    // Corner and size are truncated to whole pixels before
                                    // filling.
                                    Vector2 mapTlCorner = new Vector2(x, y) * mapRes / environmentMapRes;
                                    Vector2 pixelSize = new Vector2(1, 1) * mapRes / environmentMapRes;

                                    RectangleF drawRect = new RectangleF((int)mapTlCorner.X, (int)mapTlCorner.Y, (int)pixelSize.X, (int)pixelSize.Y);
                                    brush.Color = feature.GdiColor;
                                    g.FillRectangle(brush, drawRect);
                                }
                            }

                            working += skip;
                        }
                    }

                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the relief layer. SobelOperator fills the texture from the face's height samples,
        /// starting one row into the data. Each resulting colour is then read as a direction in
        /// -1..1 and lit against the negated light direction.
        /// </summary>
        unsafe void DrawHeightmap(Bitmap texture, int kingdom)
        {
            var data = texture.LockBits(new Rectangle(new Point(), texture.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var pixels = (MyImageTransformations.Pixel*)data.Scan0.ToPointer();

            var heightmapRegion = m_heightmap[MyEnvironmentCubemapHelper.GetHeightmapFace((Base6Directions.Direction)kingdom)];
            int resolution = texture.Width;

            fixed(ushort* surface = heightmapRegion.Data)
            {
                // Texture and heightmap sizes are passed separately, so the operator works across
                // both resolutions.
                MyImageTransformations.SobelOperator(surface + heightmapRegion.RowStride, heightmapRegion.RowStride, pixels, resolution, resolution);
            }

            // CPU shading
            var lightDir = -m_definition.LightDirection;
            var tintColor = (Vector3)m_definition.TintColor;
            int texCount = resolution * resolution;
            for(int i = 0; i < texCount; ++i)
            {
                // Lambert-style term remapped to 0..1: a normal facing the light gives 1 (full
                // tint), a perpendicular one gives 0.5, and one facing away gives 0.
                float lightness = (Vector3.Dot(((Vector3)pixels[i]) * 2 - 1, lightDir) + 1) / 2;
                pixels[i] = new MyImageTransformations.Pixel(tintColor * lightness, 255);
            }

            texture.UnlockBits(data);
        }

        /// <summary>
        /// Composes one face. The shaded relief writes every pixel as opaque, features are drawn
        /// over it, and sprites go over everything. The finished texture is then handed to the
        /// cache.
        /// </summary>
        public void GenerateKingdom(int kingdom)
        {
            // Cached faces skip all drawing; ParallelJob still records their cache path.
            if(m_cached)
                return;

            int resolution = m_mapResolution;
            Bitmap texture = new Bitmap(resolution, resolution, PixelFormat.Format32bppArgb);
            using(var g = Graphics.FromImage(texture))
            {
                g.Clear(Color.Transparent);
            }

            // Without height shading the base stays transparent, so only features and sprites
            // show.
            if(m_definition.UseHeight)
            {
                DrawHeightmap(texture, kingdom);
            }

            // Draw features
            if(m_definition.UsefulBiomes.Count > 0 && m_environmentMapResolution > 0)
            {
                // Feature layer needs at least one useful biome and at least one environment map.
                var featureMap = PrecalculateFeatures(kingdom);
                DrawFeatures(texture, featureMap);
                featureMap.Dispose();
            }

            // Sprites are just another layer
            if(m_definition.UseSpriteSheet)
            {
                // Sprite placement depends on the definition's sprite count, sprite sizes and the
                // face's height and biome data.
                var sprites = CalculateSpriteMap(kingdom);
                DrawSprites(texture, sprites);
            }

            // Stores the finished face under the planet name and direction, where GetMapFacePath
            // later finds it.
            m_cache.CacheMapFace(m_name, (Base6Directions.Direction)kingdom, texture);
        }
    }
}
