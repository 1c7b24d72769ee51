// Stand-in for the engine's Sandbox.Engine.Networking: mod lists and the mods of a session, workshop categories, store links; nothing is downloaded or published.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Utils;
using VRage;
using VRage.GameServices;

namespace Sandbox.Engine.Networking
{
    public class MyModSetup : List<SerializableModReference>
    {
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
}
