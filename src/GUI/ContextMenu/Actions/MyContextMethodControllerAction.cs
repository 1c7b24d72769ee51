using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Actions;
using System.Reflection;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action that executes a public method of the parent controller.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_CMA_ControllerMethod))]
    public class MyContextMethodControllerAction : MyContextMenuAction
    {
        /// <summary>
        /// Name of the method to call in the parent controller.
        /// </summary>
        private string m_methodName;


        /// <inheritdoc/>
        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            base.Init(parent, builder);

            var attr = builder as MyObjectBuilder_CMA_ControllerMethod;
            m_methodName = attr.Name;
        }

        /// <inheritdoc/>
        public override void Run()
        {
            // Only public instance methods are found; an unknown name does nothing.
            MethodInfo method = m_parent.GetType().GetMethod(m_methodName, BindingFlags.Instance | BindingFlags.Public);
            if (method == null)
                return;

            var methodParameters = method.GetParameters();
            // Methods that take parameters are skipped without any error.
            if (methodParameters.Length > 0)
                return;

            method.Invoke(m_parent, null);
        }
    }
}
