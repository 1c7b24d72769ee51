/*
 * Loads a textbox controller: the textbox settings, buttons and a data id. Button and textbox
 * sizes are converted from pixels to normalized GUI units by dividing by
 * MyGuiConstants.GUI_OPTIMAL_SIZE. Base menu settings such as title and margin are read first by
 * the base Init.
 */
using Sandbox.Graphics.GUI;

using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_TextboxControllerDefinition))]
    public class MyTextboxControllerDefinition : MyContextMenuControllerDefinition
    {
        public MyObjectBuilder_ContextMenuControllerDefinition.TextboxDefinition Textbox;
        public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition[] Buttons;
        public MyStringId DataId;

        /// <summary>
        /// True for any non-null array, including an empty one.
        /// </summary>
        public bool HasButtons { get { return Buttons != null; } }

        public Vector2 ButtonSizeGui { get; private set; }

        public Vector2 TextboxSizeGui { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_TextboxControllerDefinition;

            // Buttons is the builder's array itself, not a copy.
            Buttons = ob.Buttons;
            ButtonSizeGui = (Vector2)ob.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            TextboxSizeGui = (Vector2)ob.TextboxSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            DataId = MyStringId.GetOrCompute(ob.DataId);
            Textbox = ob.Textbox;
        }
    }
}
