/*
 * Search filter initialized from a search string and matched against visual definitions.
 */
using VRage.Game.Definitions;

namespace Medieval.GameSystems.Search;

public interface IMySearchCondition
{
    void Init(string searchString);
    bool Match(MyVisualDefinitionBase definition);

    string DisplayName { get; }
    string Description { get; }
}
