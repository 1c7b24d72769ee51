// Stand-in for the engine's Sandbox.Engine.Networking: mod lists and the mods of a session, workshop categories, store links, the list of saved worlds read from the saves folder; the workshop answers offline: nothing is downloaded or published.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Utils;
using VRage;
using System.IO;
using VRage.FileSystem;
using VRage.Game;
using VRage.GameServices;
using VRage.ObjectBuilders;
using VRageMath;
using VRage.ParallelWorkers;

namespace Sandbox.Engine.Networking
{
    public class MyModSetup : List<SerializableModReference>
    {
        public List<SerializableModReference> Mods
        {
            get => this;
            set
            {
                if (value == this)
                    return;
                Clear();
                if (value != null)
                    AddRange(value);
            }
        }
    }

    public class MyWorldInfo
    {
        public string SessionName;
        public string Description;
        public DateTime LastSaveTime;
        public ulong? WorkshopId;
    }

    // The saved worlds of the saves folder (each a folder with a checkpoint), the most recently saved first.
    public class MyLoadWorldInfoListResult : IMyAsyncResult
    {
        public List<Tuple<string, MyWorldInfo>> AvailableSaves { get; } = new List<Tuple<string, MyWorldInfo>>();
        public bool IsCompleted => Task.IsComplete;
        public WorkHandle Task { get; }

        public MyLoadWorldInfoListResult(string savesPath = null)
        {
            Task = Workers.Do(() => LoadWorldInfos(savesPath ?? MyFileSystem.SavesPath));
        }

        private void LoadWorldInfos(string savesPath)
        {
            if (!Directory.Exists(savesPath))
                return;
            foreach (var folder in Directory.GetDirectories(savesPath))
            {
                if (!File.Exists(Path.Combine(folder, MyLocalCache.CheckpointFile)))
                    continue;
                var checkpoint = MyLocalCache.LoadCheckpoint(folder, out _);
                if (checkpoint == null)
                    continue;
                AvailableSaves.Add(Tuple.Create(folder, new MyWorldInfo
                {
                    SessionName = checkpoint.SessionName,
                    Description = checkpoint.Description,
                    LastSaveTime = checkpoint.LastSaveTime,
                    WorkshopId = checkpoint.WorkshopId,
                }));
            }
            AvailableSaves.Sort((a, b) => b.Item2.LastSaveTime.CompareTo(a.Item2.LastSaveTime));
        }

        /// <summary>
        /// Does nothing in this stub, so the folder scan always runs to its end, whereas the
        /// engine's result can be cancelled.
        /// </summary>
        public void Cancel() { }
    }

    public class MySessionMod
    {
        public SerializableModReference Reference;
        public MyWorkshopItem WorkshopItem;
    }

    public static class MySteamConstants
    {
        /// <summary>
        /// Every link is empty in this stub except the item view format, whose "{0}" yields only
        /// the item id, whereas the engine's constants hold store and workshop addresses.
        /// </summary>
        public static string URL_GUIDE_DEFAULT = string.Empty;
        public static string URL_BROWSE_WORKSHOP_MODS = string.Empty;
        public static string URL_BROWSE_WORKSHOP_WORLDS = string.Empty;
        public static string URL_BROWSE_WORKSHOP_BLUEPRINTS = string.Empty;
        public static string URL_RECOMMEND_GAME = string.Empty;
        public static string URL_WORKSHOP_VIEW_ITEM_FORMAT = "{0}";
    }

    public static class MyWorkshop
    {
        public struct Category
        {
            public string Id;
            public MyStringId LocalizableName;
            public string Image;
            public bool NotUserSelectable;
            public bool Hidden;
        }

        public static Category[] ModCategories { get; private set; } = Array.Empty<Category>();
        public static Category[] WorldCategories { get; private set; } = Array.Empty<Category>();
        public static Category[] BlueprintCategories { get; private set; } = Array.Empty<Category>();
        public static Category[] ScenarioCategories { get; private set; } = Array.Empty<Category>();

        public static void Init(Category[] modCategories, Category[] worldCategories, Category[] blueprintCategories, Category[] scenarioCategories)
        {
            ModCategories = modCategories;
            WorldCategories = worldCategories;
            BlueprintCategories = blueprintCategories;
            ScenarioCategories = scenarioCategories;
        }

        public static Category? GetBlueprintCategoryById(string id) => BlueprintCategories.Where(c => c.Id == id).Select(c => (Category?)c).FirstOrDefault();

        public struct ResultData
        {
            public bool Success;
            public List<MyWorkshopItem> Mods;
            public List<MyWorkshopItem> MismatchMods;
        }

        public const string MetadataFile = "metadata.mod";

        public static ulong UserId => MyGameService.UserId;

        public static bool CanRunOffline(IEnumerable<SerializableModReference> mods) => mods == null || mods.All(m => m.PublishedFileId == 0);

        // Local mods (no published file id) are allowed only in offline games.
        public static bool CheckLocalModsAllowed(MyModSetup mods, bool offline) => offline || mods == null || mods.All(m => m.PublishedFileId != 0);

        // Nothing can be downloaded: it succeeds when the setup needs nothing from the workshop.
        public static void ResolveAndDownloadModSetupAsync(MyModSetup mods, Action<ResultData> callback, Action onCancel)
            => callback?.Invoke(new ResultData { Success = CanRunOffline(mods), Mods = new List<MyWorkshopItem>(), MismatchMods = new List<MyWorkshopItem>() });

        public static bool GetSubscribedModsBlocking(List<MyWorkshopItem> results) => GetSubscribedItemsBlocking(results, null);

        public static bool GetSubscribedItemsBlocking(List<MyWorkshopItem> results, IEnumerable<string> tags)
        {
            // Only items the game service already lists are filtered here, whereas the engine
            // queries the workshop for the user's subscriptions.
            results.AddRange(MyGameService.WorkshopItems.Where(i => i.IsSubscribed && (tags == null || tags.All(t => i.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)))));
            return MyGameService.IsOnline;
        }

        public static bool GetItemsBlocking(IEnumerable<ulong> ids, List<MyWorkshopItem> results)
        {
            var wanted = new HashSet<ulong>(ids);
            results.AddRange(MyGameService.WorkshopItems.Where(i => wanted.Contains(i.Id)));
            return MyGameService.IsOnline;
        }

        public static void PublishModAsync(string localModFolder, string publishedTitle, string publishedDescription, ulong publishedFileId, string[] tags, MyPublishedFileVisibility visibility, Action<MyGameServiceCallResult, ulong> callback)
            => callback?.Invoke(MyGameServiceCallResult.NoConnection, publishedFileId);

        public static void PublishBlueprintAsync(string localFolder, string publishedTitle, string publishedDescription, ulong? publishedFileId, string[] tags, MyPublishedFileVisibility visibility, Action<MyGameServiceCallResult, ulong> callback)
            => callback?.Invoke(MyGameServiceCallResult.NoConnection, publishedFileId ?? 0);

        public static MyModMetadata GetLocalMetadata(string modPath)
            => MyModMetadataLoader.Load(Path.Combine(modPath, MetadataFile), true) as MyModMetadata ?? new MyModMetadata();

        public static ulong? GetWorkshopIdFromLocalMod(string modPath) => GetLocalMetadata(modPath).WorkshopId;

        public static void UpdateModMetadata(string modPath, ulong publishedFileId, ulong ownerId)
        {
            var metadata = GetLocalMetadata(modPath);
            metadata.WorkshopId = publishedFileId;
            metadata.OwnerId = ownerId;
            MyModMetadataLoader.Save(Path.Combine(modPath, MetadataFile), metadata);
        }

        public static MyModCompatibility CheckModCompatibility(string modPath) => CheckModCompatibility(GetLocalMetadata(modPath));

        // A mod made for an older major.minor game version than the running one is obsolete; without a version it is unknown.
        public static MyModCompatibility CheckModCompatibility(MyModMetadata metadata)
        {
            var version = metadata?.MaxGameVersion;
            if (version == null)
                return MyModCompatibility.Unknown;
            var game = MyFinalBuildConstants.GAME_VERSION;
            if (version.Major < game.Major || (version.Major == game.Major && version.Minor < game.Minor))
                return MyModCompatibility.Obsolete;
            return MyModCompatibility.Compatible;
        }
    }

    // Session folders under the user data folder: the checkpoint and sector files of a saved session.
    public static class MyLocalCache
    {
        public const string CheckpointFile = VRage.Session.MySession.CheckpointFile;

        public static string GetSessionSavesPath(string sessionName, bool contentFolder, bool createIfNotExists = true)
        {
            var path = Path.Combine(contentFolder ? Path.Combine(MyFileSystem.ContentPath, "Worlds") : MyFileSystem.SavesPath, MyFileSystem.SafeName(sessionName));
            if (createIfNotExists)
                Directory.CreateDirectory(path);
            return path;
        }

        public static MyObjectBuilder_Checkpoint LoadCheckpoint(string sessionPath, out ulong sizeInBytes)
        {
            var file = Path.Combine(sessionPath, CheckpointFile);
            sizeInBytes = File.Exists(file) ? (ulong)new FileInfo(file).Length : 0;
            return MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_Checkpoint checkpoint) ? checkpoint : null;
        }

        public static MyObjectBuilder_Sector LoadSector(string sessionPath, Vector3I sectorPosition, out ulong sizeInBytes)
        {
            var file = Path.Combine(sessionPath, $"SANDBOX_{sectorPosition.X}_{sectorPosition.Y}_{sectorPosition.Z}_.sbs");
            sizeInBytes = File.Exists(file) ? (ulong)new FileInfo(file).Length : 0;
            return File.Exists(file) && MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_Sector sector) ? sector : new MyObjectBuilder_Sector();
        }

        public static bool SaveSector(MyObjectBuilder_Sector sector, string sessionPath, Vector3I sectorPosition)
            => MyObjectBuilderSerializer.SerializeXML(Path.Combine(sessionPath, $"SANDBOX_{sectorPosition.X}_{sectorPosition.Y}_{sectorPosition.Z}_.sbs"), false, sector);

        public static bool SaveCheckpoint(MyObjectBuilder_Checkpoint checkpoint, string sessionPath)
            => MyObjectBuilderSerializer.SerializeXML(Path.Combine(sessionPath, CheckpointFile), false, checkpoint);

        public static void SaveLastLoadedTime(string sessionPath, DateTime time)
        {
            Directory.CreateDirectory(sessionPath);
            File.WriteAllText(Path.Combine(sessionPath, "LastLoaded.txt"), time.ToString("o"));
        }

        public static void SaveLastSessionInfo(string sessionPath)
        {
            Directory.CreateDirectory(MyFileSystem.UserDataPath);
            File.WriteAllText(Path.Combine(MyFileSystem.UserDataPath, "LastSession.txt"), sessionPath ?? string.Empty);
        }
    }
}
