/*
 * Base for one panel of a context menu; a factory creates subclasses keyed by
 * MyContextMenuControllerTypeAttribute. The menu calls BeforeAddedToMenu, which records the menu
 * and stack index and can veto the add, then CreateControl for the panel. OnLostTopController and
 * OnBecameTopController fire as panels are pushed or popped above it, and AfterRemovedFromMenu
 * fires after a pop. Update runs every frame from the menu.
 */
using Medieval.Definitions.GUI;
using Medieval.GUI.ContextMenu.Attributes;
using Sandbox.Graphics.GUI;
using VRage.Factory;
using VRageMath;
using VRage;

namespace Medieval.GUI.ContextMenu
{
	[MyFactorable(typeof(MyObjectFactory<MyContextMenuControllerTypeAttribute, MyContextMenuController>))]
	public abstract class MyContextMenuController
	{
		protected MyContextMenu m_menu;
		/// <summary>
		/// The stack index given at add time; it is not updated afterwards.
		/// </summary>
		protected int m_position;

		protected MyContextMenuControllerDefinition m_definition;

		protected bool m_closeOnEsc;
		public bool CloseOnEsc
		{
			get { return m_closeOnEsc; }
			set { m_closeOnEsc = value; }
		}

		public abstract MyGuiControlParent CreateControl();

		public MyContextMenu Menu { get { return m_menu; } }
		public int Position { get { return m_position; } }
		public string Title { get { return MyTexts.GetString(m_definition.Title); } }
		public MyContextMenuControllerDefinition Definition { get { return m_definition; } }
		public Vector2 MarginPx { get; private set; }
		public Vector2 Margin { get; private set; }

		/// <summary>
		/// m_definition may be null: the margins then keep their defaults and CloseOnEsc is off.
		/// </summary>
		public virtual void Init(MyContextMenuControllerDefinition controllerDefinition)
		{
			m_definition = controllerDefinition;
			if (m_definition != null)
			{
				MarginPx = m_definition.Margin;
				// This converts pixels to GUI units by dividing by the optimal screen size.
				Margin = MarginPx / MyGuiConstants.GUI_OPTIMAL_SIZE;
			}

			m_closeOnEsc = m_definition != null && m_definition.CloseOnEsc;
		}

		public virtual void Update() { }

		public virtual bool BeforeAddedToMenu(MyContextMenu menu, int position)
		{
			m_menu = menu;
			m_position = position;
			// Overrides can return false to cancel the add; the menu then pops nothing and creates
			// no panel.
			return true;
		}

		public virtual void AfterRemovedFromMenu(MyContextMenu menu)
		{
		}

		public virtual void OnLostTopController()
		{
		}
		public virtual void OnBecameTopController()
		{
		}
	}
}
