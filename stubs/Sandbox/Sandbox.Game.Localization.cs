// Stand-in for the engine's Sandbox.Game.Localization: MyLanguage, the supported languages and the current one.
using System.Collections.Generic;
using VRage;

namespace Sandbox.Game.Localization
{
    public static class MyLanguage
    {
        public static readonly List<int> SupportedLanguages = new List<int>(MyTexts.Languages.Keys);

        public static MyLanguagesEnum CurrentLanguage { get; set; }
    }
}
