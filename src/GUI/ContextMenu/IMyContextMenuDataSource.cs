/*
 * Base for context-menu data sources; Close is their only shared member.
 */
namespace Medieval.GUI.ContextMenu;

public interface IMyContextMenuDataSource
{
    void Close();
}
