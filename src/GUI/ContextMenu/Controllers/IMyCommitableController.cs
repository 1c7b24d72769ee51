/*
 * Controller with a single call to commit its data source.
 */
namespace Medieval.GUI.ContextMenu.Controllers;

public interface IMyCommitableController
{
    void CommitDataSource();
}
