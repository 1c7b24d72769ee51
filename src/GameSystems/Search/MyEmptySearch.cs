/*
 * Search condition that ignores the search text and accepts every non-null definition, with an
 * empty display name and description.
 */
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search
{
    internal class MyEmptySearch : IMySearchCondition
    {
        public void Init(string searchString)
        {
        }

        public bool Match(MyVisualDefinitionBase definition)
        {
            return definition != null;
        }

        public string DisplayName => string.Empty;
        public string Description => string.Empty;
    }
}
