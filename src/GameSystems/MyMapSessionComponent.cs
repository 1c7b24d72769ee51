namespace Medieval.GameSystems
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Medieval.GUI;
    using Medieval.GUI.Hud;
    using Medieval.GUI.Ingame.Map;
    using Sandbox.Definitions;
    using Sandbox.Engine.Platform;
    using Sandbox.Game.Entities.Planet;
    using Sandbox.Game.Gui;
    using Sandbox.Game.GUI;
    using Sandbox.Game.Screens;
    using Sandbox.Game.World;
    using Sandbox.Graphics.GUI;
    using VRage;
    using VRage.FileSystem;
    using VRage.Game.Components;
    using VRage.Logging;
    using VRageMath;
  
    /// <summary>
    /// <para>The component responsible for managing the map interface.</para>
    /// <para>Responsible for caching maps to allow faster lookup.</para>
    /// </summary>
    [MySessionComponentDescriptor(MyUpdateOrder.Simulation)]
    public class MyMapSessionComponent : MySessionComponentBase
    {
        /// <summary>
        /// Maps each cached planet map name to the time its entry was registered; the oldest time
        /// is evicted first once MaxCachedMaps is reached.
        /// </summary>
        private readonly Dictionary<string, DateTime> m_cache = new Dictionary<string, DateTime>();
        private MyMapScreen m_mapScreen;
        private static string m_mapPath;
        private const string HashFileName = "generation.hash";
        private const string CacheRecord = "maps.cache";
        private const int MaxPlanetNameLength = 256;
        public const int TotalMaxCachedEntries = 256;
        /// <summary>
        /// Kept in the range 0 to TotalMaxCachedEntries by the MaxCachedMaps setter; the
        /// initializer bypasses that clamp.
        /// </summary>
        private static int m_maxCachedMaps = 2;
        
        /// <summary>
        /// One file name per face, indexed by the integer value of the direction, so CacheMapFace
        /// and GetMapFacePath index this array by casting the face to int.
        /// </summary>
        private static readonly string[] FaceFileNames = new string[]
        {
            string.Format("{0}.png", Base6Directions.EnumDirections[0].ToString()),
            string.Format("{0}.png", Base6Directions.EnumDirections[1].ToString()),
            string.Format("{0}.png", Base6Directions.EnumDirections[2].ToString()),
            string.Format("{0}.png", Base6Directions.EnumDirections[3].ToString()),
            string.Format("{0}.png", Base6Directions.EnumDirections[4].ToString()),
            string.Format("{0}.png", Base6Directions.EnumDirections[5].ToString())
        };

        /// <inheritdoc/>
        public override void LoadData()
        {
            base.LoadData();
            // The cache record must be read before the count check below, because an empty
            // dictionary is what triggers the removal of old map files.
            this.ReadCache();

            // NOTE: This is a quick and dirty fix to stop map textures filling the disk on non-dedicated servers.
            if (this.m_cache.Count == 0)
            {
                // Being there are no entries is a good proxy for knowing that the Maps is stale.
                this.EvictOldMapCache();
            }
        }

        /// <summary>
        /// Delete all the maps from the old cache. Use when migrating user data from the older
        /// version where the cache system wasn't implemented.
        /// </summary>
        private void EvictOldMapCache()
        {
            var userMapFolder = MapDataPath;
            try
            {
                if (!Directory.Exists(userMapFolder))
                {
                    return;
                }

                // These names differ from FaceFileNames, so this pass only touches files in the
                // older layout and leaves current face images and hash files in place.
                var map_types = new string[] { "Map_Backward.png", "Map_Down.png", "Map_Forward.png", "Map_Left.png", "Map_Right.png", "Map_Up.png" };
                foreach (var path in Directory.EnumerateDirectories(userMapFolder))
                {
                    foreach (var map_type in map_types)
                    {
                        var file = Path.Combine(path, map_type);
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }

                    // A folder is removed only once it holds no files, so directories with other
                    // content survive.
                    if (!Directory.EnumerateFiles(path).Any())
                    {
                        Directory.Delete(path);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the current instance of the map screen. If the screen doesn't exists, and there's an instance of a planet, it is created.
        /// </summary>
        public MyMapScreen MapScreen
        {
            get
            {
                // No screen is built on a dedicated server or while no planet exists, and nothing
                // is cached in those cases, so a later call can still create it.
                if (Game.IsDedicated || MyPlanets.GetPlanets().Count == 0)
                {
                    return null;
                }

                // Created lazily once and reused; if CreateMap returns null, the next access tries
                // again.
                return m_mapScreen ?? (m_mapScreen = CreateMap());
            }
        }

        /// <summary>
        /// Attempts to create a <see cref="MyMapScreen"/>. May return null if there's not planet instance.
        /// </summary>
        private MyMapScreen CreateMap()
        {
            MyMapScreen ret;
            try
            {
                // Any failure in the constructor, for example when there is no current planet,
                // leads to null instead of an exception.
                ret = new MyMapScreen(MyGuiScreenHudMedieval.Planet);
            }
            catch (Exception)
            {
                return null;
            }

            // Ensure that the map is unregistered as a GUI screen when it is hidden.
            ret.VisibleChanged += (sender, visible) =>
            {
                if (!visible)
                {
                    // Hiding the screen also takes it off the screen stack, so ToggleMap can add
                    // it again the next time it is opened.
                    MyGuiSandbox.RemoveScreen(ret);
                }
            };

            return ret;
        }

        /// <summary>
        /// <para>Toggles the visibility state of the map screen, if a local character is available.</para>
        /// <para>If a there no planets, or the map screen is unavailable, this function has no effect.</para>
        /// </summary>
        public void ToggleMap()
        {
            // If no character or no session component, just ignore.
            if (MySession.Static == null || MyGuiScreenGamePlay.Static == null)
            {
                return;
            }

            if (MySession.Static.LocalCharacter == null)
            {
                return;
            }

            var mapScreen = MapScreen;
            if (mapScreen == null)
            {
                return;
            }

            var screenFocus = MyScreenManager.GetScreenWithFocus();
            // The map opens only when the gameplay screen has focus; if another screen such as a
            // menu has focus, the toggle does nothing.
            if (screenFocus == MyGuiScreenGamePlay.Static)
            {
                MyGuiSandbox.AddScreen(mapScreen);
                mapScreen.UnhideScreen();
            }
            else if (screenFocus.GetType() == typeof(MyMapScreen))
            {
                mapScreen.HideScreen();
            }
        }

        /// <summary>
        /// Recalculates the planet map textures of the current planet.
        /// </summary>
        public void RedrawCurrentPlanet()
        {
            var planet = MyGuiScreenHudMedieval.Planet;
            if (planet == null)
            {
                MyMessageBox.Show("There is no current planet!", MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError));
                return;
            }

            var mapComp = planet.Components.Get<IMyMapBackgroundGenerator>();

            var messageBox = (MyMedievalMessageBox)MyMessageBox.Show("Calculating... 0.0%", "Recalculating textures...", buttons: MyMessageBoxButtons.None, type: MyMessageBoxIcon.Warning);
            // The first callback runs on completion and the second reports progress as a fraction,
            // so 0.5 is shown as "Calculating... 50.00%.".
            mapComp.StartCalculateAll(() =>
            {
                messageBox.Text = "Done!";

                // Out of caution, force eviction of 
                // old textures in case cache is broken.
                for (int i = 0; i < 6; i++)
                {
                    var texId = mapComp.GetKingdomMap((Base6Directions.Direction)i);
                    VRageRender.MyRenderProxy.UnloadTexture(texId);
                }
            }, x => messageBox.Text = string.Format("Calculating... {0:F2}%.", x * 100), regenerate: true);
        }

        #region Cache features

        /// <summary>
        /// Gets the path to the map data on the disk.
        /// </summary>
        public static string MapDataPath
        {
            get
            {
                if (m_mapPath == null)
                {
                    // The path is computed and the folder created on first access only; the result
                    // is kept in a static field and shared by all instances.
                    m_mapPath = Path.Combine(MyFileSystem.UserDataPath, "Map");
                    Directory.CreateDirectory(m_mapPath);
                }

                return m_mapPath;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of cached map entries.
        /// </summary>
        public static int MaxCachedMaps
        {
            get
            {
                return m_maxCachedMaps;
            }

            set
            {
                // Values outside the range are clamped, so -3 becomes 0 and 1000 becomes 256.
                m_maxCachedMaps = MathHelper.Clamp(value, 0, TotalMaxCachedEntries);
            }
        }

        /// <summary>
        /// Reads the cache entries from the disk.
        /// </summary>
        private void ReadCache()
        {
            // Existing entries are cleared first, so a missing or unreadable file leaves the cache
            // empty, and LoadData treats that as stale data.
            this.m_cache.Clear();
            var file = Path.Combine(MapDataPath, CacheRecord);
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }

                using (var reader = File.OpenText(file))
                {
                    var builder = new StringBuilder();
                    // Reads at most TotalMaxCachedEntries entries; any lines after that are
                    // ignored.
                    for (int i = 0; i < TotalMaxCachedEntries; i++)
                    {
                        try
                        {
                            builder.Clear();
                            // Each entry is a name and a tick count separated by whitespace,
                            // matching the "{0} {1}\n" format that WriteCache writes.
                            this.ReadWord(reader, MaxPlanetNameLength, builder);
                            // An empty word means end of file, or two whitespace characters in a
                            // row, and stops reading.
                            if (builder.Length == 0)
                            {
                                break;
                            }

                            var name = builder.ToString();
                            // A name that fails validation throws, and the inner catch logs it and
                            // skips that entry only.
                            this.CheckName(name);

                            builder.Clear();
                            // 21 characters fit any long written in decimal, including the sign;
                            // long.MinValue needs 20.
                            this.ReadWord(reader, 21, builder);
                            long ticks;
                            if (!long.TryParse(builder.ToString(), out ticks))
                            {
                                MyLog.Default.Error("Timestamp in cache entry is not valid.");
                                continue;
                            }

                            // Add throws on a duplicate name; the inner catch logs it and keeps
                            // the first entry.
                            this.m_cache.Add(name, new DateTime(ticks));
                        }
                        catch (Exception ex)
                        {
                            MyLog.Default.Error("While reading map cache entry #{0}.", i);
                            MyLog.Default.WriteLine(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine(ex);
            }
        }

        /// <summary>
        /// Reads a single word from the input stream.
        /// </summary>
        private void ReadWord(StreamReader reader, int maxLength, StringBuilder target)
        {
            var charCount = 0;
            int intC;
            // Stops after maxLength characters without consuming the delimiter, so a longer name
            // is split and its remainder is read as the next word.
            while (charCount < maxLength && (intC = reader.Read()) != -1)
            {
                var c = (char)intC;
                // The whitespace character that ends a word is consumed and not appended.
                if (char.IsWhiteSpace(c))
                {
                    break;
                }

                target.Append(c);
                charCount++;
            }
        }

        /// <summary>
        /// Write the cache records onto the disk.
        /// </summary>
        private void WriteCache()
        {
            var file = Path.Combine(MapDataPath, CacheRecord);
            try
            {
                using (var writer = new StreamWriter(file))
                {
                    foreach (var kv in this.m_cache)
                    {
                        // "\n" is used as the separator; ReadWord accepts any whitespace, so this
                        // still parses.
                        writer.Write("{0} {1}\n", kv.Key, kv.Value.Ticks);
                    }
                }
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine(ex);
            }
        }

        /// <summary>
        /// Gets the key name of the oldest cache entry, or <see langword="null"/> if empty.
        /// </summary>
        private string GetOldestEntry()
        {
            var minTime = DateTime.MaxValue;
            string entry = null;
            foreach (var kv in this.m_cache)
            {
                // Strict comparison means that when two entries share a time, the first one
                // enumerated wins.
                if (kv.Value < minTime)
                {
                    entry = kv.Key;
                    minTime = kv.Value;
                }
            }

            return entry;
        }

        /// <summary>
        /// Checks whether the data for the given map is present on the disk and is up to date.
        /// </summary>
        /// <param name="planetMapName">The key name of the planet.</param>
        /// <param name="versionHash">The hash of the currently active generator.</param>
        public bool IsCached(string planetMapName, int versionHash)
        {
            // Throws ArgumentException for invalid names instead of returning false.
            this.CheckName(planetMapName);

            // The in-memory entry is checked first, so files left on disk from an unregistered map
            // never count as cached.
            if (!this.m_cache.ContainsKey(planetMapName))
            {
                return false;
            }

            try
            {
                var directory = Path.Combine(MapDataPath, planetMapName);
                if (!Directory.Exists(directory))
                {
                    return false;
                }

                for (int i = 0; i < 6; i++)
                {
                    if (!File.Exists(Path.Combine(directory, FaceFileNames[i])))
                    {
                        return false;
                    }
                }

                var hashFile = Path.Combine(directory, HashFileName);
                if (!File.Exists(hashFile))
                {
                    return false;
                }

                int intHash;
                if (!int.TryParse(File.ReadAllText(hashFile), out intHash))
                {
                    return false;
                }

                // A hash mismatch means a different generator produced the files, so the images
                // are treated as stale.
                if (intHash != versionHash)
                {
                    return false;
                }

                return true;
            }
            catch (IOException ex)
            {
                MyLog.Default.Error("While reading cached map data.");
                MyLog.Default.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Assures that the given directory exists, if not evicts the oldest cache
        /// entries to make room for it, and registers it on the cache.
        /// </summary>
        /// <param name="planetMapName">The key name of the cache entry.</param>
        /// <param name="versionHash">The version hash of the generator.</param>
        public void PrepareMapCache(string planetMapName, int versionHash)
        {
            CheckName(planetMapName);
            // Makes room only when adding a new name; re-preparing a name that is already present
            // never evicts another entry.
            if (!this.m_cache.ContainsKey(planetMapName) && this.m_cache.Count >= MaxCachedMaps)
            {
                var oldestName = this.GetOldestEntry();
                if (oldestName != null)
                {
                    this.Evict(oldestName);
                }
            }

            // Always clears this name's old files and entry, so the face images must be written
            // again after this call.
            this.Evict(planetMapName);
            try
            {
                var directory = Path.Combine(MapDataPath, planetMapName);
                Directory.CreateDirectory(directory);
                // The hash is written before the images; IsCached still reports false until all
                // six faces exist.
                File.WriteAllText(Path.Combine(directory, HashFileName), versionHash.ToString());
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine(ex);
            }

            // The entry is registered even if the disk write above failed, and the record is saved
            // right away.
            this.m_cache.Add(planetMapName, DateTime.Now);
            this.WriteCache();
        }

        /// <summary>
        /// Saves the given image to the disk according to the given name and face.
        /// </summary>
        /// <param name="name">The planet map name.</param>
        /// <param name="face">The face identifier.</param>
        /// <param name="image">The bitmap image to store.</param>
        public void CacheMapFace(string name, Base6Directions.Direction face, Bitmap image)
        {
            // PrepareMapCache must be called for the name first; otherwise this throws instead of
            // saving.
            if (!this.m_cache.ContainsKey(name))
            {
                throw new ArgumentException("Map is not in the cache.", nameof(name));
            }

            try
            {
                var path = Path.Combine(MapDataPath, name, FaceFileNames[(int)face]);
                image.Save(path);
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine(ex);
            }
        }

        /// <summary>
        /// Gets the path in the disk according to the given name and face.
        /// </summary>
        /// <param name="name">The planet map name.</param>
        /// <param name="face">The face identifier.</param>
        public string GetMapFacePath(string name, Base6Directions.Direction face)
        {
            if (!this.m_cache.ContainsKey(name))
            {
                throw new ArgumentException("Map is not in the cache.", nameof(name));
            }

            return Path.Combine(MapDataPath, name, FaceFileNames[(int)face]);
        }

        /// <summary>
        /// Verifies whether the given planet map name can be used as a directory name.
        /// </summary>
        private void CheckName(string planetMapName)
        {
            // Whitespace is rejected because the cache record uses whitespace as its separator.
            if (planetMapName.Any(x => char.IsWhiteSpace(x) || char.IsControl(x)))
            {
                throw new ArgumentException("The map name cannot contain any spaces or control characters.");
            }

            // Matches the length that ReadCache reads per name, so a stored name never gets split
            // when it is read back.
            if (planetMapName.Length > MaxPlanetNameLength)
            {
                // A null name throws ArgumentNullException from Any before this check is reached.
                throw new ArgumentException(string.Format("The planet map name must be no longer than {0} UTF-16 encoding units.", MaxPlanetNameLength));
            }
        }

        /// <summary>
        /// Removes the given directory from the cache, if present, and deletes
        /// its contents from the disk.
        /// </summary>
        /// <param name="directory">The directory to evict.</param>
        private void Evict(string directory)
        {
            var fullDirectory = Path.Combine(MapDataPath, directory);
            if (Directory.Exists(fullDirectory))
            {
                // Only the known map files are deleted, so a folder with other files stays on disk
                // while its entry is still dropped.
                DeleteSafe(Path.Combine(fullDirectory, HashFileName));
                foreach (var fileName in FaceFileNames)
                {
                    DeleteSafe(Path.Combine(fullDirectory, fileName));
                }

                if (!Directory.EnumerateFiles(fullDirectory).Any())
                {
                    Directory.Delete(fullDirectory);
                }
            }

            // Removing a missing key does nothing, so this is also safe for names that were never
            // cached.
            this.m_cache.Remove(directory);
        }

        /// <summary>
        /// Safe deletes a file, ignoring exceptions.
        /// </summary>
        /// <param name="path">The target file path to delete.</param>
        private void DeleteSafe(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
