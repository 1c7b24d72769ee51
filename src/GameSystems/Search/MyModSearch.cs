/*
 * Search condition that matches definitions by the name of the package they come from, ignoring
 * case.
 */
using System;
using VRage;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search
{
    internal class MyModSearch : IMySearchCondition
    {
        private string m_mod;

        public void Init(string searchString)
        {
            m_mod = searchString;
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            // With no search text, every definition matches, null included.
            if (string.IsNullOrEmpty(m_mod))
            {
                return true;
            }

            // Once text is set, a definition with no package or from the main package never
            // matches.
            if (definition == null || definition.Package == null || definition.Package.IsMain)
            {
                return false;
            }

            return definition.Package.Name.Contains(m_mod, StringComparison.OrdinalIgnoreCase);
        }

        public string DisplayName => MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Mod);
        public string Description => MyTexts.GetString(MyMedievalTexts.Description_Search_Mod);
    }
}
