/*
 * Toggles a fixed list of controllers directly above the parent controller in its menu. Run treats
 * them as open only when the menu ends with exactly those ids, in order, after the parent. It pops
 * everything above the parent, re-adds the ids only when they were not open, and mirrors the
 * result on an associated image button.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;
using VRage.Game;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action that adds a new context menu controller.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_CMA_AddController))]
    public class MyAddControllerAction : MyContextMenuAction
    {
        /// <summary>
        /// Controllers to add.
        /// </summary>
        private System.Collections.Generic.List<MyDefinitionId> m_controllerIds;


        /// <inheritdoc/>
        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            base.Init(parent, builder);

            var attr = builder as MyObjectBuilder_CMA_AddController;

            // Built even when the builder lists none, so Run sees an empty list rather than null.
            m_controllerIds = new System.Collections.Generic.List<MyDefinitionId>();
            if (attr.Controllers != null)
            {
                foreach (var c in attr.Controllers)
                {
                    MyDefinitionId id = c;
                    m_controllerIds.Add(id);
                }
            }
        }

        /// <inheritdoc/>
        public override void Run()
        {
            // Example: a parent at position 1 with two ids counts as open only when the menu holds
            // 4 controllers and positions 2 and 3 match the ids in order.
            bool wasOpen = m_parent.Menu.NumberOfControllers == m_parent.Position + m_controllerIds.Count + 1;
            if (wasOpen)
            {
                for (int i = 0; i < m_controllerIds.Count; i++)
                    wasOpen &= m_parent.Menu.GetControllerDefinitionId(m_parent.Position + i + 1) == m_controllerIds[i];
            }
            m_parent.Menu.PopControllers(m_parent.Position);

            if (!wasOpen)
            {
                for (int i = 0; i < m_controllerIds.Count; i++)
                    m_parent.Menu.AddController(m_controllerIds[i], m_parent.Position + i + 1);
            }

            if (m_control is MyGuiControlImageButton)
                (m_control as MyGuiControlImageButton).Checked = !wasOpen;
        }
    }
}
