/*
 * Shows the options hub: a heavy decorated panel with a vertical list of buttons, each of which
 * pushes a separate options sub-screen on top of this one through MyGuiSandbox.AddScreen. The
 * panel's top-right button closes the hub. Each button is built by MakeImageButton, which styles
 * it, looks up its label text and wires the click handler.
 */
using System;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Sandbox;
using Sandbox.Graphics.GUI;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using VRage.Input;
using VRage.FileSystem;

using VRage;
using VRage.Scene;

using Sandbox.Game;
using Sandbox.Game.World;
using VRage.ModAPI;
using Sandbox.Gui.Layouts;

namespace Medieval.GUI.MainMenu.Options
{
	public class MyOptionsScreen : MyGuiScreenBase
	{
		MyDecoratedPanel m_optionsPanel;

		public MyOptionsScreen()
			: base()
		{
			// The hub is a top screen with a faded background, and it leaves the screens beneath
			// it visible.
			m_isTopScreen = true;
			EnabledBackgroundFade = true;
			CanHideOthers = false;

			RecreateControls(true);
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			m_optionsPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Window_Heavy);
			m_optionsPanel.Title = MyTexts.GetString(MyCommonTexts.ScreenCaptionOptions);
			// A size of 400 by 536 pixels is divided by GUI_OPTIMAL_SIZE to convert it into
			// normalized GUI units.
			m_optionsPanel.Size = new Vector2(400f, 536f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// A 5-pixel gap between the stacked buttons is converted the same way, using the
			// optimal height.
			m_optionsPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, m_optionsPanel.Padding, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_optionsPanel.OnTopRightButtonClicked += HandleCloseClicked;
			Controls.Add(m_optionsPanel);

			MyGuiControlImageButton gameButton = MakeImageButton(MyCommonTexts.ScreenOptionsButtonGame, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyGameOptionsScreen());
			});
			m_optionsPanel.Controls.Add(gameButton);
			// The first button starts with focus.
			FocusedControl = gameButton;

			m_optionsPanel.Controls.Add(MakeImageButton(MyMedievalTexts.ScreenOptionsButtonDisplay, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyDisplayOptionsScreen());
			}));

			m_optionsPanel.Controls.Add(MakeImageButton(MyMedievalTexts.ScreenOptionsButtonGraphics, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyGraphicsOptionsScreen());
			}));

			m_optionsPanel.Controls.Add(MakeImageButton(MyCommonTexts.ScreenOptionsButtonAudio, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyAudioOptionsScreen());
			}));			

			m_optionsPanel.Controls.Add(MakeImageButton(MyCommonTexts.ScreenOptionsButtonControls, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyControlsOptionsScreen());
			}));

			m_optionsPanel.Controls.Add(MakeImageButton(MyCommonTexts.ScreenOptionsButtonBindings, (button) =>
			{
				MyGuiSandbox.AddScreen(new MyBindingsScreen());
			}));
		}

		public override string GetFriendlyName()
		{
			return "MyGuiScreenOptions";
		}

		private MyGuiControlImageButton MakeImageButton(MyStringId text, Action<MyGuiControlImageButton> onButtonClick)
		{
			MyGuiControlImageButton button = new MyGuiControlImageButton();
			// This uses the same button style id as the OK and Cancel buttons of
			// MyOptionsScreenBase.
			button.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
			button.Text = MyTexts.GetString(text);
			button.ButtonClicked += onButtonClick;

			return button;
		}

		private void HandleCloseClicked(MyDecoratedPanel obj)
		{
			CloseScreen();
		}
	}
}
