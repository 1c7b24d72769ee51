/*
 * Loads a context-menu button list from its object builder: a grid shape given as a row and column
 * count, a button style name turned into an interned id, and a private copy of the button
 * definitions. Base Init runs first so the shared menu settings are in place, and then the
 * list-specific fields are filled. Buttons exposes the copy through a reader.
 */
using System.Collections.Generic;

using VRage;
using VRage.Collections;
using VRage.Utils;
using VRage.Game.Definitions;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_ButtonListControllerDefinition))]
	public class MyButtonListControllerDefinition : MyContextMenuControllerDefinition
    {
		/// <summary>
		/// Gets number of <see cref="Rows"/> and <see cref="Columns"/>.
		/// </summary>
		public int Rows { get; private set; }
		public int Columns { get; private set; }

		/// <summary>
		/// Button style identifier.
		/// </summary>
		public MyStringId ButtonStyleId { get; private set; }

		/// <summary>
		/// Each get wraps the same m_buttons list built in Init, so callers see the copy and not
		/// the builder's collection.
		/// </summary>
		public ListReader<MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition> Buttons { get { return new ListReader<MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition>(m_buttons); } }

		private List<MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition> m_buttons;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

			var ob = builder as MyObjectBuilder_ButtonListControllerDefinition;

			Rows = ob.Rows;
			Columns = ob.Columns;
			ButtonStyleId = MyStringId.GetOrCompute(ob.ButtonStyleId);
			// A new list is built on every Init, so entries never carry over from an earlier load.
			m_buttons = new List<MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition>();
			foreach (var btnDef in ob.Buttons)
			{
				m_buttons.Add(btnDef);
			}
		}
    }
}
