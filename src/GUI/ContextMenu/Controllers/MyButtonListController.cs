/*
 * Builds a grid of image buttons from a button-list controller definition and binds number-key
 * shortcuts to them only while the controller is on top. CreateControl takes button size and
 * spacing from the skin's button list style, or uses a 75x75 default and the controller margin. It
 * then fills the grid row by row, using a filler definition for cells past the end of the defined
 * buttons. Init must run before CreateControl, because the helper it creates builds every button;
 * Update forwards to that helper, and subclasses react to clicks by overriding OnButtonClicked.
 */
using System.Collections.Generic;
using Medieval.Definitions.GUI;
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.Helpers;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage.Input.Devices.Keyboard;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Controllers
{
	[MyContextMenuControllerType(typeof(MyObjectBuilder_ButtonListController), true)]
	public class MyButtonListController : MyContextMenuController
	{
		protected MyGuiControlParent m_controlsParent;

		protected MyContextMenuButtonsHelper m_buttonsHelper;

		/// <summary>
		/// Holds only the buttons the helper actually returned, in creation order; the
		/// top-controller handlers walk this list to switch shortcut binding on and off.
		/// </summary>
		List<MyGuiControlImageButton> m_buttons = new List<MyGuiControlImageButton>();

		/// <summary>
		/// Filler definition for grid cells beyond the defined buttons; it sets nothing but a
		/// default-constructed enabled condition.
		/// </summary>
		static readonly MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition DefaultButtonDef = new MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition()
																										  {
																											  EnabledCondition =
																												  new MyObjectBuilder_ButtonEnabledCondition()
																										  };

		public override void Init(MyContextMenuControllerDefinition controllerDefinition)
		{
			base.Init(controllerDefinition);

			m_buttonsHelper = new MyContextMenuButtonsHelper(this);
		}

		public override MyGuiControlParent CreateControl()
		{
			var buttonListDef = m_definition as MyButtonListControllerDefinition;

			// The 75x75 reference size is divided by GUI_OPTIMAL_SIZE to get normalized GUI units;
			// it applies only when the skin has no matching style.
			var buttonSize = new Vector2(75, 75) / MyGuiConstants.GUI_OPTIMAL_SIZE;

			var marginBetweenButtons = Margin;
			MyGuiSkinDefinition.MyButtonListStyleDefinition buttonListStyle;
			if (MyGuiSkinManager.Skin != null && MyGuiSkinManager.Skin.ButtonListStyles.TryGetValue(buttonListDef.ButtonStyleId, out buttonListStyle))
			{
				buttonSize = buttonListStyle.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
				marginBetweenButtons = buttonListStyle.ButtonMargin / MyGuiConstants.GUI_OPTIMAL_SIZE;
			}

			// Width is Columns buttons plus Columns-1 gaps; e.g. 3 columns of width 0.05 with a
			// 0.01 margin give 0.15 + 0.02 = 0.17.
			float sizeXOfListWithMargins = buttonSize.X * (float)buttonListDef.Columns + marginBetweenButtons.X * (float)(buttonListDef.Columns - 1);
			float sizeYOfListWithMargins = buttonSize.Y * (float)buttonListDef.Rows + marginBetweenButtons.Y * (float)(buttonListDef.Rows - 1);
			Vector2 sizeOfListWithMargins = new Vector2(sizeXOfListWithMargins, sizeYOfListWithMargins);

			m_controlsParent = new MyGuiControlParent(null, sizeOfListWithMargins, null);

			// Positions are relative to the parent's centre, so the first button's centre sits
			// half the list size up-left plus half a button; with width 0.17 and button 0.05, X =
			// -0.085 + 0.025 = -0.06.
			Vector2 topLeftButtonPosition = -sizeOfListWithMargins / 2f + buttonSize / 2f;
			Vector2 buttonPosition = topLeftButtonPosition;
			Vector2 deltaButtonPosition = buttonSize + marginBetweenButtons;

			// The key advances once per created button, so cells where no button is created do not
			// use up a key.
			MyKeys shortcutKey = MyKeys.D1;

			for (int i = 0; i < buttonListDef.Rows; ++i)
			{
				buttonPosition.X = topLeftButtonPosition.X;

				for(int j = 0; j < buttonListDef.Columns; ++j)
				{
					// Row-major index; with 4 columns, row 1 column 2 maps to definition 6.
					int buttonDefIndex = i * buttonListDef.Columns + j;
					MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition buttonDef = buttonDefIndex >= buttonListDef.Buttons.Count ?
						DefaultButtonDef : buttonListDef.Buttons[buttonDefIndex];

					MyGuiControlImageButton button = m_buttonsHelper.CreateButton(buttonDef, buttonSize, buttonPosition, OnButtonClicked);
					// When the helper returns null, X is not advanced, so the next button in that
					// row takes the empty slot.
					if (button != null)
					{
						button.ShowTooltipWhenDisabled = true;
						button.AllowBoundKey = true;
						button.BoundKey = shortcutKey;
						shortcutKey++;

						m_buttons.Add(button);

						m_controlsParent.Controls.Add(button);

						buttonPosition.X += deltaButtonPosition.X;
					}
				}

				// Rows advance even when every cell in the row failed, leaving a blank row.
				buttonPosition.Y += deltaButtonPosition.Y;
			}

			return m_controlsParent;
		}

		public override void Update()
		{
            base.Update();

			m_buttonsHelper.Update();
		}

		protected virtual void OnButtonClicked(MyGuiControlImageButton button)
		{ }

		public override void OnLostTopController()
		{
			base.OnLostTopController();

			// Shortcuts are switched off here so this list's number keys stop reaching its buttons
			// while another controller is on top.
			foreach (var button in m_buttons)
				button.AllowBoundKey = false;
		}

		public override void OnBecameTopController()
		{
			base.OnBecameTopController();

			foreach (var button in m_buttons)
			{
				// Checked state is cleared on regaining focus, and the shortcuts are switched back
				// on.
				button.Checked = false;
				button.AllowBoundKey = true;
			}
		}
	}
}
