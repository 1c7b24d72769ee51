/*
 * Base for context menu actions created by the object factory keyed on the action type attribute.
 * Init stores the owning controller, SetAssociatedControl optionally records a GUI control, and
 * each subclass does its work in Run.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;
using VRage.Factory;
using VRage.Game;

namespace Medieval.GUI.ContextMenu
{
    [MyFactorable(typeof(MyObjectFactory<MyContextMenuActionTypeAttribute, MyContextMenuAction>))]
    public abstract class MyContextMenuAction
    {
        protected MyContextMenuController m_parent;
        protected MyGuiControlBase m_control;

        public MyContextMenuAction() { }

        public abstract void Run();

        public virtual void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            m_parent = parent;
        }

        public void SetAssociatedControl(MyGuiControlBase control)
        {
            m_control = control;
        }
    }
}
