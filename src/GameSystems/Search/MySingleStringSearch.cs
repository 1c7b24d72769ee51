/*
 * Matches definitions whose display name contains the whole search text, spaces included, ignoring
 * case. With an empty search every call returns true, even for a null definition, and definitions
 * with an empty name never match otherwise. For example, "iron ore" does not match "Iron Ingot".
 */
using System;

namespace Medieval.GameSystems.Search
{
    internal class MySingleStringSearch : IMySearchCondition
    {
        private string m_name;


        public void Init(string searchString)
        {
            m_name = !string.IsNullOrEmpty(searchString) ? searchString : null;
        }

        public bool Match(VRage.Game.Definitions.MyVisualDefinitionBase definition)
        {
            if (m_name == null)
            {
                return true;
            }

            if (definition == null || definition.DisplayNameText == null || definition.DisplayNameText.Length == 0)
            {
                return false;
            }

            return definition.DisplayNameText.Contains(m_name, System.StringComparison.OrdinalIgnoreCase);
        }

        public string DisplayName => VRage.MyTexts.GetString(MyMedievalTexts.DisplayName_Search_SingleString);

        public string Description => VRage.MyTexts.GetString(MyMedievalTexts.Description_Search_SingleString);
    }
}
