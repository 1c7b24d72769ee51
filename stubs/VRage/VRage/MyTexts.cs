// Stand-in for the engine's VRage: MyTexts, the text of an id loaded from the content's .resx files (else the id's name), and the languages.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using VRage.Utils;

namespace VRage
{
    /// <summary>
    /// Only English is declared here, so it is the only entry in Languages. The engine's enum also
    /// lists the other languages it ships.
    /// </summary>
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

        // Each <data name="id"><value>text</value></data> of the .resx files in the folder.
        public static void LoadTexts(string folder)
        {
            if (!Directory.Exists(folder))
                return;
            foreach (var file in Directory.GetFiles(folder, "*.resx"))
                foreach (var data in XDocument.Load(file).Root.Elements("data"))
                    Set(MyStringId.GetOrCompute((string)data.Attribute("name")), (string)data.Element("value"));
        }

        public static StringBuilder Get(MyStringId id) => new StringBuilder(GetString(id));

        public static StringBuilder Get(MyStringId id, params object[] args) => new StringBuilder(GetString(id, args));

        public static string GetString(MyStringId id) => m_texts.TryGetValue(id, out var text) ? text : id.String;

        public static string GetString(string id) => GetString(MyStringId.GetOrCompute(id));

        public static string GetString(MyStringId id, params object[] args) => string.Format(GetString(id), args);

        public static string GetString(string id, params object[] args) => string.Format(GetString(id), args);
    }
}
