/*
 * Adds drag-and-drop and use switches to the grid controller definition, read from the builder
 * after the grid settings are loaded.
 */
using VRage.Game;
using VRage.Game.Definitions;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_InventoryControllerDefinition))]
    public class MyInventoryControllerDefinition : MyGridControllerDefinition
    {
        /// <summary>
        /// The setters are protected so derived definitions can override the loaded values.
        /// </summary>
        public bool EnableDragAndDrop { get; protected set; }

        public bool EnableUse { get; protected set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_InventoryControllerDefinition;

            EnableDragAndDrop = ob.EnableDragAndDrop;
            EnableUse = ob.EnableUse;
        }
    }
}
