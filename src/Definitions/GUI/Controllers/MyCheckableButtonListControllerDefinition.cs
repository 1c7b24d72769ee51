/*
 * Extends the button list definition with a data id, which is read after the base class has loaded
 * rows, columns, style and buttons.
 */
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using ObjectBuilders.Definitions.GUI;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_CheckableButtonListControllerDefinition))]
	public class MyCheckableButtonListControllerDefinition : MyButtonListControllerDefinition
	{
		/// <summary>
		/// This is a public field, so unlike the base properties it can be written after Init.
		/// </summary>
		public MyStringId DataId;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
			var ob = builder as MyObjectBuilder_CheckableButtonListControllerDefinition;
			DataId = MyStringId.GetOrCompute(ob.DataId);
		}
    }
}
