using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action that closes the current context menu controller.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_CMA_CloseController))]
    public class MyCloseControllerAction : MyContextMenuAction
    {
        /// <inheritdoc/>
        public override void Run()
        {
            // Pops from Position - 1, so this controller is removed along with everything above
            // it.
            m_parent.Menu.PopControllers(m_parent.Position - 1);
        }
    }
}
