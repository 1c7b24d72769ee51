/*
 * Loads an info panel controller: label and button definition arrays taken directly from the
 * builder, plus label and button sizes converted from pixels to normalized GUI units by dividing
 * by MyGuiConstants.GUI_OPTIMAL_SIZE.
 */
using Sandbox.Graphics.GUI;

using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_InfoControllerDefinition))]
    public class MyInfoControllerDefinition : MyContextMenuControllerDefinition
    {
        public MyObjectBuilder_ContextMenuControllerDefinition.LabelDefinition[] Labels;
        public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition[] Buttons;

        public Vector2 LabelSizeGui { get; private set; }

        /// <summary>
        /// An empty array counts as no buttons, and so does null.
        /// </summary>
        public bool HasButtons { get { return Buttons != null && Buttons.Length != 0; } }

        public Vector2 ButtonSizeGui { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_InfoControllerDefinition;

            // The arrays are assigned by reference, so these fields share their elements with the
            // builder.
            Labels = ob.Labels;
            Buttons = ob.Buttons;
            LabelSizeGui = (Vector2)ob.LabelSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            ButtonSizeGui = (Vector2)ob.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
    }
}
