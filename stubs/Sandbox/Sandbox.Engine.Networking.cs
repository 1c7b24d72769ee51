// Stand-in for the engine's Sandbox.Engine.Networking: mod lists and the mods of a session, workshop categories, store links; nothing is downloaded or published.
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

namespace Sandbox.Engine.Networking
{
    public class MyModSetup
    {
        public List<SerializableModReference> Mods { get; set; } = new List<SerializableModReference>();

        public void Clear() => Mods.Clear();

        public static implicit operator MyModSetup(List<SerializableModReference> mods) => mods == null ? null : new MyModSetup { Mods = mods };
    }

    public class MySessionMod
    {
        public SerializableModReference Reference;
        public MyWorkshopItem WorkshopItem;
    }

    public static class MySteamConstants
    {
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

        public static bool CanRunOffline(IEnumerable<SerializableModReference> mods) => mods == null || mods.All(m => m.PublishedFileId == 0);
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
            return MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_Sector sector) ? sector : new MyObjectBuilder_Sector();
        }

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
