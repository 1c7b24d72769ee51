using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Actions;
using System.Reflection;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action that executes a public method of the context of the menu.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_CMA_ContextMethod))]
    public class MyContextMethodContextAction : MyContextMenuAction
    {
        /// <summary>
        /// Name of the method to call in the menu context.
        /// </summary>
        private string m_methodName;


        /// <inheritdoc/>
        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            base.Init(parent, builder);

            var attr = builder as MyObjectBuilder_CMA_ContextMethod;
            m_methodName = attr.Name;
        }

        /// <inheritdoc/>
        public override void Run()
        {
            // Resolved again on each run against the runtime type of the menu context.
            MethodInfo method = m_parent.Menu.Context.GetType().GetMethod(m_methodName, BindingFlags.Instance | BindingFlags.Public);
            if (method == null)
                return;

            var methodParameters = method.GetParameters();
            // Only parameterless methods are invoked; others are ignored.
            if (methodParameters.Length > 0)
                return;

            method.Invoke(m_parent.Menu.Context, null);
        }
    }
}
