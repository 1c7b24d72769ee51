using Sandbox.Game.GUI;

using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;
using VRage.Utils;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI
{
    /// <summary>
    /// Base definition for context menu controllers, holding the title, the ESC behaviour and the
    /// item margin shared by every controller type.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_ContextMenuControllerDefinition))]
    public class MyContextMenuControllerDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Context menu title.
        /// </summary>
        public MyStringId Title;

        /// <summary>
        /// Gets if context menu can be closed by pressing 'ESC' button or not.
        /// </summary>
        public bool CloseOnEsc = true;

        /// <summary>
        /// Context menu items margin.
        /// </summary>
        public Vector2 Margin = new Vector2(5f, 5f);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_ContextMenuControllerDefinition;

            Title = MyStringId.GetOrCompute(ob.Title);
            CloseOnEsc = ob.CloseOnEsc;
            Margin = ob.Margin;
        }
    }
}
