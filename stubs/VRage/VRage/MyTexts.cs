// Stand-in for the engine's VRage: MyTexts, the loaded text of an id (else the id's name), and the languages.
using System.Collections.Generic;
using System.Text;
using VRage.Utils;

namespace VRage
{
    public enum MyLanguagesEnum
    {
        English = 0,
    }

    public static class MyTexts
    {
        public class LanguageDescription
        {
            public string Name;
            public bool IsCommunityLocalized;
        }

        private static readonly Dictionary<MyStringId, string> m_texts = new Dictionary<MyStringId, string>(MyStringId.Comparer);

        public static readonly Dictionary<int, LanguageDescription> Languages = new Dictionary<int, LanguageDescription>
        {
            [(int)MyLanguagesEnum.English] = new LanguageDescription { Name = "English" },
        };

        public static void Set(MyStringId id, string text) => m_texts[id] = text;

        public static void Clear() => m_texts.Clear();

        public static StringBuilder Get(MyStringId id) => new StringBuilder(GetString(id));

        public static StringBuilder Get(MyStringId id, params object[] args) => new StringBuilder(GetString(id, args));

        public static string GetString(MyStringId id) => m_texts.TryGetValue(id, out var text) ? text : id.String;

        public static string GetString(string id) => GetString(MyStringId.GetOrCompute(id));

        public static string GetString(MyStringId id, params object[] args) => string.Format(GetString(id), args);

        public static string GetString(string id, params object[] args) => string.Format(GetString(id), args);
    }
}
