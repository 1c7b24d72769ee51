/*
 * Search condition that matches definitions whose type id text contains the search string,
 * ignoring case.
 */
using System;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search
{
    internal class MyObjectBuilderTypeSearch : IMySearchCondition
    {
        private string m_obType;

        public void Init(string searchString)
        {
            // Empty text is stored as null, so Match then accepts everything, null included.
            m_obType = !string.IsNullOrEmpty(searchString) ? searchString : null;
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            if (m_obType == null)
            {
                return true;
            }

            // Once text is set, a null definition or one with a null type id fails.
            if (definition == null || definition.Id.TypeId.IsNull)
            {
                return false;
            }
            return definition.Id.TypeId.ToString().Contains(m_obType, StringComparison.OrdinalIgnoreCase);
        }

        public string DisplayName => MyTexts.GetString(MyMedievalTexts.DisplayName_Search_Type);
        public string Description => MyTexts.GetString(MyMedievalTexts.Description_Search_Type);
    }
}
