using ObjectBuilders.GUI;
using ObjectBuilders.Definitions.GUI;
using Medieval.Definitions.GUI;
using Medieval.GUI.ContextMenu.Attributes;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilder;

namespace Medieval.GUI.ContextMenu
{
    public class MyContextMenuFactory
    {
        /// <summary> Gets object factory for context menu controllers
        /// </summary>
        private static MyObjectFactory<MyContextMenuControllerTypeAttribute, MyContextMenuController> ControllerFactory => MyObjectFactory<MyContextMenuControllerTypeAttribute, MyContextMenuController>.Get();

        /// <summary>
        /// Gets object factory for context
        /// </summary>
        private static MyObjectFactory<MyContextMenuContextTypeAttribute, MyContextMenuContext> ContextFactory => MyObjectFactory<MyContextMenuContextTypeAttribute, MyContextMenuContext>.Get();

        /// <summary>
        /// Gets object factory for context menu actions
        /// </summary>
        private static MyObjectFactory<MyContextMenuActionTypeAttribute, MyContextMenuAction> ActionFactory => MyObjectFactory<MyContextMenuActionTypeAttribute, MyContextMenuAction>.Get();

        /// <summary>
        /// Gets object factory for context menu conditions
        /// </summary>
        private static MyObjectFactory<MyContextMenuConditionTypeAttribute, MyContextMenuCondition> ConditionsFactory => MyObjectFactory<MyContextMenuConditionTypeAttribute, MyContextMenuCondition>.Get();

        /// <summary>
        /// Creates the context menu controller.
        /// </summary>
        /// <param name="controllerId">The controller identifier.</param>
        /// <returns></returns>
        public static MyContextMenuController CreateContextMenuController(MyDefinitionId controllerId)
        {

            // A controller is built only when both a definition and a registered type exist;
            // otherwise null is returned and Init is never called.
            if (!MyDefinitionManager.TryGet(controllerId, out MyContextMenuControllerDefinition controllerDefinition)) return null;

            MyContextMenuController contextMenuController = ControllerFactory.CreateInstance(controllerId.TypeId);

            if (contextMenuController == null) return null;

            contextMenuController.Init(controllerDefinition);
            return contextMenuController;
        }

        /// <summary>
        /// Factory method to create a new context menu based on subtype and interactable entity.
        /// </summary>
        /// <param name="owner">The owner entity</param>
        /// <param name="subtypeId">Subtype id</param>
        /// <param name="contextParams">Custom context parameters</param>
        /// <returns></returns>
        public static MyContextMenu CreateContextMenu(MyEntity owner, string subtypeId, params object[] contextParams)
        {
            MyContextMenuDefinition contextDefinition;
            if (!MyDefinitionManager.TryGet(new MyDefinitionId(typeof(MyObjectBuilder_ContextMenu), subtypeId),
                out contextDefinition)) return null;

            var contextMenuContext = CreateContextMenuContext(contextDefinition.ContextType, contextParams);

            if (contextMenuContext == null) return null;

            var newContextMenu = new MyContextMenu(contextMenuContext, owner, contextDefinition.Position, contextDefinition);

            // Main controllers are added in the order the definition lists them.
            foreach (MyDefinitionId mainController in contextDefinition.MainControllers)
                newContextMenu.AddController(mainController);

            return newContextMenu;
        }

        /// <summary>
        /// Creates the context menu action.
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="actionBuilder">The action builder</param>
        /// <returns></returns>
        public static MyContextMenuAction CreateContextMenuAction(MyContextMenuController controller, MyObjectBuilder_ContextMenuAction actionBuilder)
        {
            if (actionBuilder == null) return null;
            // Unlike controllers and contexts, the factory result is not null-checked here, so an
            // unregistered TypeId fails in Init.
            MyContextMenuAction newAction = ActionFactory.CreateInstance(actionBuilder.TypeId);
            newAction.Init(controller, actionBuilder);
            return newAction;
        }

        /// <summary>
        /// Creates the context menu condition.
        /// </summary>
        /// <param name="parent">The parent controller</param>
        /// <param name="conditionBuilder">The condition builder</param>
        /// <returns></returns>
        public static MyContextMenuCondition CreateContextMenuCondition(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            // A null parent or builder gives null rather than a condition without a parent.
            if (parent == null || conditionBuilder == null) return null;
            MyContextMenuCondition newCondition = ConditionsFactory.CreateInstance(conditionBuilder.TypeId);
            newCondition.Init(parent, conditionBuilder);
            return newCondition;
        }

        /// <summary>
        /// Creates the context menu context.
        /// </summary>
        /// <param name="typeId">The type identifier</param>
        /// <param name="contextParams">Custom context parameters</param>
        /// <returns></returns>
        private static MyContextMenuContext CreateContextMenuContext(MyObjectBuilderType typeId, params object[] contextParams)
        {
            // Returns null for a type with no registered context class, which makes
            // CreateContextMenu return null.
            MyContextMenuContext newContext = ContextFactory.CreateInstance(typeId);

            if (newContext == null) return null;

            newContext.Init(contextParams);
            return newContext;
        }
    }
}
