/*
 * Provides the base for options screens that edit a settings value of type T. The constructor
 * snapshots CurrentSettings into CachedSettings, and IsDirty compares that snapshot with the live
 * values. RecreateControls builds the panel with anchored OK and Cancel buttons, and the Create*
 * helpers wrap each new control in a MyOptionsControl row inserted into that panel. OK saves
 * through the virtual SaveData, with rollback through RestoreSettings on failure. When
 * RequiresValidation is set, OK also shows a 60-second keep-settings prompt. Cancel and the close
 * button ask for confirmation only when the settings are dirty.
 */
using System;


using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Graphics.GUI;

using VRage;
using VRage.Engine;
using VRage.Scene;
using VRage.Utils;

using VRageMath;

using VRage.Input;
using System.Text;

namespace Medieval.GUI.MainMenu.Options
{
	public abstract class MyOptionsScreenBase<T> : MyGuiScreenBase where T : IEquatable<T>
	{
		MyDecoratedPanel m_panel;
		MyStringId m_title;
		Vector2 m_panelSize;
		float m_controlWidth;

		MyGuiControlImageButton m_okButton;
		MyGuiControlImageButton m_cancelButton;
		MyMessageBox m_validationBox;
		/// <summary>
		/// This counts down the validation prompt and is decremented once per scheduled
		/// UpdateMessageBox call.
		/// </summary>
		int m_secondsRemaining;

		protected abstract T CurrentSettings { get; }
		protected T CachedSettings { get; private set; }
		protected bool IsDirty
		{
			// This relies on T's IEquatable Equals. If T is a reference type and CachedSettings is
			// null, the call throws.
			get { return !CachedSettings.Equals(CurrentSettings); }
		}
		/// <summary>
		/// Overriding this to return true adds the timed keep-these-settings prompt after a
		/// successful save.
		/// </summary>
		protected virtual bool RequiresValidation { get { return false; } }

		public MyOptionsScreenBase(MyStringId title, Vector2 size, float controlWidth)
			: base()
		{
			m_isTopScreen = true;
			EnabledBackgroundFade = true;
			CanHideOthers = false;

			m_title = title;
			m_panelSize = size;
			m_controlWidth = controlWidth;

			// The abstract property is read here, before the derived constructor body has run.
			CachedSettings = CurrentSettings;
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Window_Heavy);
			m_panel.Title = MyTexts.GetString(m_title);
			m_panel.Size = m_panelSize;
			m_panel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, m_panel.Padding, 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_panel.OnTopRightButtonClicked += HandleCloseClicked;
			Controls.Add(m_panel);

			m_okButton = new MyGuiControlImageButton();
			m_okButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
			m_okButton.LayoutStyle = MyGuiControlLayoutStyle.Anchored;
			m_okButton.Text = MyTexts.GetString(MyCommonTexts.Ok);
			m_okButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			// The button's centre sits a quarter of the panel width left of centre. Its bottom
			// edge sits half the bottom padding above the panel's lower edge. Cancel mirrors this
			// at +0.25.
			m_okButton.Position = new Vector2(-0.25f * m_panel.Size.X, 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom - 0.5f * m_okButton.Size.Y);
			m_okButton.ButtonClicked += HandleOkClicked;
			m_panel.Insert(m_okButton);

			m_cancelButton = new MyGuiControlImageButton();
			m_cancelButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
			m_cancelButton.LayoutStyle = MyGuiControlLayoutStyle.Anchored;
			m_cancelButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);
			m_cancelButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_cancelButton.Position = new Vector2(0.25f * m_panel.Size.X, 0.5f * m_panel.Size.Y - 0.5f * m_panel.Padding.Bottom - 0.5f * m_cancelButton.Size.Y);
			m_cancelButton.ButtonClicked += HandleCancelClicked;
			m_panel.Insert(m_cancelButton);
		}

		private void AddControl(MyGuiControlBase control, MyStringId text, MyStringId tooltip, string[] subtexts = null)
		{
			MyOptionsControl panel = new MyOptionsControl(text, tooltip, m_controlWidth, subtexts);

			if (control != null)
			{
				// Child sizing happens inside the row, using the width from m_controlWidth.
				panel.Child = control;
				control.CanHaveFocus = true;
			}

			m_panel.Insert(panel);
		}

		private void HandleCloseClicked(MyDecoratedPanel obj)
		{
			CancelScreen();
		}

		private void HandleOkClicked(MyGuiControlImageButton obj)
		{
			// With no changes, the screen closes without saving.
			if (!IsDirty)
			{
				CloseScreen();
				return;
			}
			bool wasValidationDisplayed = RequiresValidation;
			// The snapshot is taken before SaveData, because the default SaveData overwrites
			// CachedSettings.
			T oldSettings = CachedSettings;
			if (!SaveData())
			{
				// On a failed save, the old values are re-applied and saved again, an error is
				// shown, and the screen stays open.
				RestoreSettings(oldSettings);
				SaveData();
				DisplaySavingError();
			}
			else if (wasValidationDisplayed)
			{
				m_validationBox = MyMessageBox.Show(MyCommonTexts.DoYouWantToKeepTheseSettingsXSecondsRemaining,
					MyCommonTexts.MessageBoxCaptionPleaseConfirm,
					MyMessageBoxButtons.YesNo,
					MyMessageBoxIcon.Question,
					MyMessageBoxDefaultButton.Button1,
					delegate(MyDialogResult result)
					{
						// The countdown is stopped first, so it no longer ticks once the prompt is
						// answered.
						VRageCore.Instance.Update.Scheduler.RemoveScheduledUpdate(UpdateMessageBox);
						if (result == MyDialogResult.Yes)
						{
							CloseScreen();
						}
						else
						{
							// Answering No rolls back and re-saves the old settings, and the
							// screen stays open for more edits.
							RestoreSettings(oldSettings);
							SaveData();
						}
					});
				// Example: the prompt starts at 60 and UpdateMessageBox runs every 1000 ms, so it
				// counts 59, 58, and so on down to 0.
				m_secondsRemaining = 60;
				m_validationBox.Text = MyTexts.GetString(MyCommonTexts.DoYouWantToKeepTheseSettingsXSecondsRemaining, m_secondsRemaining);
				VRageCore.Instance.Update.Scheduler.AddScheduledUpdate(UpdateMessageBox, 1000 /* ms */);
			}
			else
			{
				CloseScreen();
			}
		}

		private void UpdateMessageBox(long deltaFrames)
		{
			m_secondsRemaining--;
			// At zero the prompt is cancelled and the countdown unscheduled. Otherwise the text is
			// refreshed with the remaining seconds.
			if (m_secondsRemaining == 0)
			{
				m_validationBox.Cancel();
				VRageCore.Instance.Update.Scheduler.RemoveScheduledUpdate(UpdateMessageBox);
			}
			else
			{
				m_validationBox.Text = MyTexts.GetString(MyCommonTexts.DoYouWantToKeepTheseSettingsXSecondsRemaining, m_secondsRemaining);
			}
		}

		private void HandleCancelClicked(MyGuiControlImageButton obj)
		{
			CancelScreen();
		}

		protected virtual bool SaveData()
		{
			// The default refreshes the snapshot and reports success. An override that returns
			// false triggers the rollback path in HandleOkClicked.
			CachedSettings = CurrentSettings;
			return true;
		}

		/// <summary>
		/// The default does nothing. Overrides should write oldSettings back into the live
		/// settings.
		/// </summary>
		protected virtual void RestoreSettings(T oldSettings)
		{
		}

		protected virtual void DisplaySavingError()
		{
		}

		private void CancelScreen()
		{
			// Confirming closes the screen without calling RestoreSettings. Declining leaves the
			// screen open.
			if (IsDirty)
			{
				MyMessageBox.Show(MyMedievalTexts.OptionsScreen_UnsavedChanges,
					MyCommonTexts.MessageBoxCaptionPleaseConfirm,
					MyMessageBoxButtons.YesNo,
					MyMessageBoxIcon.Question,
					MyMessageBoxDefaultButton.Button1,
					delegate(MyDialogResult result)
					{
						if (result == MyDialogResult.Yes)
						{
							CloseScreen();
						}
					});
			}
			else
			{
				CloseScreen();
			}
		}

		protected MyGuiControlCheckbox CreateCheckbox(MyStringId text, MyStringId tooltip, string[] subtexts = null)
		{
			MyGuiControlCheckbox control = new MyGuiControlCheckbox();
			AddControl(control, text, tooltip, subtexts);
			return control;
		}
		/// <summary>
		/// Subtexts is a params array, so calling with no extra arguments passes an empty array and
		/// adds no subtext labels.
		/// </summary>
		protected MyGuiControlCombobox CreateCombobox(MyStringId text, MyStringId tooltip = default, params string[] subtexts)
		{
			MyGuiControlCombobox control = new MyGuiControlCombobox();
			control.ApplyStyle(MyGuiSkinManager.Skin?.DefaultCombobox);
			control.LayoutStyle = MyGuiControlLayoutStyle.FillRectangle;
			AddControl(control, text, tooltip, subtexts);
			return control;
		}
		protected MyGuiControlTextbox CreateTextbox(MyStringId text, MyStringId tooltip, string[] subtexts = null)
		{
			MyGuiControlTextbox control = new MyGuiControlTextbox();
			control.LayoutStyle = MyGuiControlLayoutStyle.FillRectangle;
			AddControl(control, text, tooltip, subtexts);
			return control;
		}
		protected MyGuiControlSlider CreateSlider(MyStringId text, MyStringId tooltip, string labelText = null, string[] subtexts = null)
		{
			MyGuiControlSlider control = new MyGuiControlSlider(null, 0f, 1f, 0.29f, null, null, labelText, 1, 1f, string.IsNullOrWhiteSpace(labelText) ? 0f : 0.035f);
			control.ApplyStyle(MyGuiSkinManager.Skin?.DefaultSlider);
			control.LayoutStyle = MyGuiControlLayoutStyle.FillRectangle;
			control.SliderClicked += OnSliderClicked;
			AddControl(control, text, tooltip, subtexts);
			return control;
		}

		private bool OnSliderClicked(MyGuiControlSliderBase arg)
		{
			if (arg is MyGuiControlSlider control)
			{
				// Ctrl+click opens a numeric dialog prefilled with the slider value and bounded by
				// its MinValue and MaxValue. The method returns true in that case and false for
				// any other click.
				if (MyInput.Static.IsAnyCtrlKeyDown())
				{
					MyFloatInputDialog dialog = new MyFloatInputDialog(MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption), control.MinValue, control.MaxValue, control.Value);
					dialog.ResultCallback += delegate (float v)
					{
						control.Value = v;
					};
					MyGuiSandbox.AddScreen(dialog);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A control which displays necessarily nothing. It can be used to improve readability by creating vertical gap among controls.
		/// </summary>
		protected void CreateVerticalPadding()
		{
			// A null control makes AddControl skip the Child assignment, leaving a row with only
			// an empty label.
			AddControl(null, MyStringId.NullOrEmpty, MyStringId.NullOrEmpty);
		}
	}
}
