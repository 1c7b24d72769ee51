/*
 * Outcome of a blueprint request: succeeded, failed, or still in progress.
 */
namespace Medieval.GUI.Ingame.Blueprints;

public enum BlueprintRequestResult
{
    OK,
    Failed,
    InProgress,
}
