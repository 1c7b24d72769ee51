/*
 * Loads a slider controller: buttons, slider definitions, a data id and an auto-commit switch.
 * Button and slider pixel sizes are divided by MyGuiConstants.GUI_OPTIMAL_SIZE to give normalized
 * GUI units. The arrays are taken from the builder by reference rather than copied.
 */
using Sandbox.Graphics.GUI;

using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_SliderControllerDefinition))]
    public class MySliderControllerDefinition : MyContextMenuControllerDefinition
    {
        public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition[] Buttons;
        public MyObjectBuilder_ContextMenuControllerDefinition.SliderDefinition[] Sliders;
        public MyStringId DataId;
        public bool AutoCommit;

        /// <summary>
        /// Checks only for null, so an empty Buttons array still counts as having buttons.
        /// </summary>
        public bool HasButtons { get { return Buttons != null; } }

        public Vector2 ButtonSizeGui { get; private set; }

        public Vector2 SliderSizeGui { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_SliderControllerDefinition;

            Buttons = ob.Buttons;
            Sliders = ob.Sliders;
            ButtonSizeGui = (Vector2)ob.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            SliderSizeGui = (Vector2)ob.SliderSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            DataId = MyStringId.GetOrCompute(ob.DataId);
            AutoCommit = ob.AutoCommit;
        }
    }
}
