using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.Controllers;
using ObjectBuilders.GUI;
using System;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action that commits modified values in this controller's datasources and closes the controller.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_CMA_CommitAndClose))]
    public class MyCommitAndCloseAction : MyContextMenuAction
    {
        /// <inheritdoc/>
        public override void Run()
        {
            IMyCommitableController commitableParent = m_parent as IMyCommitableController;
            if (commitableParent == null)
                return;

            // Data is committed before the controller is popped; a controller that cannot commit
            // is neither committed nor closed.
            commitableParent.CommitDataSource();
            m_parent.Menu.PopControllers(m_parent.Position - 1);
        }
    }
}
