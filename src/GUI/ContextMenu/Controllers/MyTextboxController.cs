/*
 * Shows a text box, optionally above a row of buttons, for editing a string from a single-value
 * data source looked up through the definition's DataId. CreateControl sizes and styles the box,
 * lays out any buttons, then loads the current string; CommitDataSource writes the text back. One
 * StringBuilder is reused in both directions and is cleared before each use. Text reaches the data
 * source only when CommitDataSource is called.
 */
using System.Text;
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.GUI.ContextMenu.Helpers;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Controllers
{
	[MyContextMenuControllerType(typeof(MyObjectBuilder_TextboxController), true)]
	public class MyTextboxController : MyContextMenuController, IMyCommitableController
	{
		IMySingleValueDataSource<string> m_dataSource = null;

		MyGuiControlTextbox m_textbox;
		MyContextMenuButtonsHelper m_buttons;

		StringBuilder m_stringBuilder = new StringBuilder();

		private IMySingleValueDataSource<string> DataSource
		{
			get
			{
				// The lookup is retried on each access until it succeeds; with a null-or-empty
				// DataId it stays null, so nothing is loaded and commits do nothing.
				if (m_dataSource == null)
				{
					var def = m_definition as MyTextboxControllerDefinition;

					if (def.DataId != MyStringId.NullOrEmpty)
						m_dataSource = m_menu.Context.GetDataSource<IMySingleValueDataSource<string>>(def.DataId);
				}

				return m_dataSource;
			}
		}

		public override MyGuiControlParent CreateControl()
		{
			var def = m_definition as MyTextboxControllerDefinition;

			MyGuiControlParent controlsParent = new MyGuiControlParent();

			m_textbox = new MyGuiControlTextbox();
			m_textbox.Size = def.TextboxSizeGui;

            // A style is applied only when a skin exists, the style id is set and the skin has a
            // matching entry; otherwise the box keeps its default look.
            if (MyGuiSkinManager.Skin != null && def.Textbox.StyleNameId != MyStringId.NullOrEmpty)
			{
				MyGuiControlTextbox.StyleDefinition style;
				MyGuiSkinManager.Skin.TextboxStyles.TryGetValue(def.Textbox.StyleNameId, out style);

				if (style != null)
					m_textbox.ApplyStyle(style);
			}

		    if (def.HasButtons)
		    {
                m_buttons = new MyContextMenuButtonsHelper(this);

                // Buttons plus the gaps between them; e.g. 2 buttons of width 0.1 with margin 0.01
                // give 0.2 + 0.01 = 0.21.
                var buttonsSize = new Vector2(def.ButtonSizeGui.X * def.Buttons.Length + Margin.X * (def.Buttons.Length - 1), def.ButtonSizeGui.Y);
                var buttonsParent = new MyGuiControlParent();
                buttonsParent.Size = buttonsSize;

                MyLayoutHorizontal buttonLayout = new MyLayoutHorizontal(buttonsParent, margin: MarginPx.Y);

                for (int i = 0; i < def.Buttons.Length; ++i)
                {
                    var button = m_buttons.CreateButton(def.Buttons[i], def.ButtonSizeGui, Vector2.Zero, null);

                    if (i != 0)
                        buttonLayout.Advance(MarginPx.X);

                    buttonLayout.Add(button, align: MyAlignV.Center, advanceAfter: true);
                }

                // Width is the larger of text box and button row; height is the text box plus the
                // button row plus one margin, matching the single Advance between them below.
                Vector2 controllerSize = m_textbox.Size;

                if (buttonsSize.X > m_textbox.Size.X)
                    controllerSize.X = buttonsSize.X;

                controllerSize.Y += buttonsSize.Y + Margin.Y;

                controlsParent.Size = controllerSize;

                MyLayoutVertical layout = new MyLayoutVertical(parent: controlsParent, margin: MarginPx.X);
                layout.Add(m_textbox, align: MyAlignH.Center, advanceAfter: true);
                layout.Advance(MarginPx.Y);
                layout.Add(buttonsParent, align: MyAlignH.Center, advanceAfter: true);
            }
		    else
		    {
		        // Without buttons the parent is the text box plus a margin on each side, and the
		        // box is added directly instead of through a layout.
		        controlsParent.Size = m_textbox.Size + Margin * 2;

		        controlsParent.Controls.Add(m_textbox);
            }

		    if (DataSource != null)
			{
				// Cleared first so that text from an earlier load or commit is not prepended.
				m_stringBuilder.Clear();
				m_stringBuilder.Append(DataSource.GetData());

				m_textbox.SetText(m_stringBuilder);
			}

			m_textbox.MaxLength = def.Textbox.MaxCharacters;

			return controlsParent;
		}

		public void CommitDataSource()
		{
			if (DataSource == null)
				return;

			// Cleared first so that only the box's current text is committed.
			m_stringBuilder.Clear();
			m_textbox.GetText(m_stringBuilder);
            DataSource.SetData(m_stringBuilder.ToString());
		}
	}
}
