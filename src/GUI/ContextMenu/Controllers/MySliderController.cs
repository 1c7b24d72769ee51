/*
 * Builds a vertical stack of labeled sliders from a slider controller definition, optionally
 * followed by a row of buttons, and keeps the slider values in step with a float array data
 * source. Each slider's ValueChanged handler refreshes its value label, runs its optional action
 * and, in auto-commit mode, writes all sliders back through CommitDataSource. m_init blocks
 * commits while CreateControl sets the initial values, and m_commitPermitted blocks them while
 * Update copies data source values into the sliders. A colour data source also pushes its changes
 * into the sliders through an event that is removed in AfterRemovedFromMenu. Ctrl-clicking a
 * slider opens a numeric input dialog.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.GUI.ContextMenu.Helpers;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Layouts;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Controllers
{
	[MyContextMenuControllerType(typeof(MyObjectBuilder_SliderController), true)]
	public class MySliderController : MyContextMenuController, IMyCommitableController
	{
		protected MyGuiControlParent m_controlsParent;

		/// <summary>
		/// Sliders in definition order; slider i pairs with data source element i in CreateControl,
		/// Update and CommitDataSource.
		/// </summary>
		protected List<MyGuiControlSlider> m_sliders;

		/// <summary>
		/// Only sliders with a ValueChangedAction add an entry, so positions here need not match
		/// m_sliders.
		/// </summary>
		protected List<MyContextMenuAction> m_sliderActions;

		protected List<MyGuiControlParent> m_labeledSliders;

		protected MyContextMenuButtonsHelper m_buttons;

		IMyArrayDataSource<float> m_dataSource = null;

		/// <summary>
		/// True only while CreateControl runs, so value changes during setup are not committed.
		/// </summary>
		protected bool m_init;

		/// <summary>
		/// Copied from the definition in CreateControl and briefly cleared while a colour change is
		/// applied.
		/// </summary>
		protected bool m_autoCommit;

		protected bool m_commitPermitted;

		private IMyArrayDataSource<float> DataSource
		{
			get
			{
				if (m_dataSource == null)
				{
					var def = m_definition as MySliderControllerDefinition;

					if (def.DataId != MyStringId.NullOrEmpty)
						m_dataSource = m_menu.Context.GetDataSource<IMyArrayDataSource<float>>(def.DataId);
				}

				return m_dataSource;
			}
		}

		public override MyGuiControlParent CreateControl()
		{
			m_init = true;

			MySliderControllerDefinition def = m_definition as MySliderControllerDefinition;
			m_autoCommit = def.AutoCommit;

			MyGuiControlParent controlsParent = new MyGuiControlParent();
			Vector2 sizeCache = Vector2.Zero;

			m_sliders = new List<MyGuiControlSlider>();
			m_sliderActions = new List<MyContextMenuAction>();
			m_labeledSliders = new List<MyGuiControlParent>();
			for (int i = 0; i < def.Sliders.Length; i++)
			{
				var sliderDef = def.Sliders[i];

				// Both styles stay null when there is no skin or no matching entry, and are passed
				// to ApplyStyle as they are.
				MyGuiControlSliderBase.StyleDefinition sliderStyle = null;
				MyGuiControlLabel.StyleDefinition labelStyle = null;

				if (MyGuiSkinManager.Skin != null)
				{
					MyGuiSkinManager.Skin.SliderStyles.TryGetValue(sliderDef.StyleNameId, out sliderStyle);

					if (sliderStyle != null && sliderStyle.LabelStyle != null)
						MyGuiSkinManager.Skin.LabelStyles.TryGetValue(sliderStyle.LabelStyle.Value, out labelStyle);
				}

				var label = new MyGuiControlLabel
								(
									text: MyTexts.GetString(sliderDef.TextId),
									textScale: 1f,
									originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER
								);
				
				label.ApplyStyle(labelStyle);

                var valueLabel = new MyGuiControlLabel();
                valueLabel.ApplyStyle(labelStyle);

                MyGuiControlSlider slider = new MyGuiControlSlider
					(
					 position: null,
					 minValue: sliderDef.MinValue,
					 maxValue: sliderDef.MaxValue,
					 width: def.SliderSizeGui.X,
					 defaultValue: sliderDef.DefaultValue,
					 faceVector: null,
					 labelText: null,
					 labelSpaceWidth: sliderDef.LabelDecimalPlaces,
					 labelScale: 1f,
					 labelPaddingBetween: 0f,
					 tooltip: MyTexts.GetString(sliderDef.TooltipId),
					 sliderStyle: MyGuiControlSliderStyleEnum.Default,
                     originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                     intValue: sliderDef.IsInteger
					);
				
				slider.ApplyStyle(sliderStyle);
				
				if (sliderDef.ValueChangedAction != null)
				{
					MyContextMenuAction sliderAction = MyContextMenuFactory.CreateContextMenuAction(this, sliderDef.ValueChangedAction);
					m_sliderActions.Add(sliderAction);

					// The closure captures this iteration's sliderDef, valueLabel and
					// sliderAction, which are declared inside the loop, so each slider keeps its
					// own; it commits first, then runs the action, then refreshes the label.
					slider.ValueChanged += delegate (MyGuiControlSliderBase slider_)
					{
						SelectionChanged();

						sliderAction.Run();

						valueLabel.Text = FormatLabel(slider_.Value, sliderDef.LabelDecimalPlaces, sliderDef.TextFormat);
					};
				}
				else
				{
					slider.ValueChanged += delegate(MyGuiControlSliderBase slider_)
					{
						SelectionChanged();

						valueLabel.Text = FormatLabel(slider_.Value, sliderDef.LabelDecimalPlaces, sliderDef.TextFormat);
					};
				}
				
				slider.SliderClicked += SliderClicked;

				m_sliders.Add(slider);

				// Tall enough for the slider plus one caption row.
				var labeledSlider = new MyGuiControlParent(size: slider.Size + new Vector2(0f, label.Size.Y)); 
				var layout = new MyLayoutVertical(parent: labeledSlider, margin: MarginPx.X);

				layout.Add(label, valueLabel);
				layout.Add(slider, align: MyAlignH.Center, advanceAfter: true);

				m_labeledSliders.Add(labeledSlider);

				// The first slider sets both dimensions with a margin on each side, and later ones
				// add only height; e.g. two 0.3x0.05 sliders with Margin (0.01, 0.01) give
				// 0.32x0.07, then 0.32x0.14.
				if ( sizeCache == Vector2.Zero )
					sizeCache = labeledSlider.Size + 2*Margin;
				else
					sizeCache.Y += labeledSlider.Size.Y + 2 * Margin.Y;
			}

			if ( DataSource != null)
			{
				// Slider i is assigned element i, so the data source must not be longer than the
				// slider list; m_init is still true, so no commit fires.
				for (int i = 0; i < DataSource.Length; ++i)
					m_sliders[i].Value = DataSource.GetData(i);

				var colorDataSource = DataSource as MyColorDataSource;
				if( colorDataSource != null )
					colorDataSource.OnColorChanged += colorDataSource_OnColorChanged;
			}

		    // Created even without buttons; it is added empty at the bottom of the layout.
		    MyGuiControlParent buttonsParent = new MyGuiControlParent();

			if (def.HasButtons)
			{
				m_buttons = new MyContextMenuButtonsHelper(this);

				// Buttons plus the gaps between them; e.g. 3 buttons of width 0.1 with margin 0.01
				// give 0.3 + 0.02 = 0.32.
				var buttonsSize = new Vector2(def.ButtonSizeGui.X * def.Buttons.Length + Margin.X * (def.Buttons.Length - 1), def.ButtonSizeGui.Y);
				buttonsParent.Size = buttonsSize;

				MyLayoutHorizontal buttonLayout = new MyLayoutHorizontal(buttonsParent, margin: MarginPx.Y);

				for (int i = 0; i < def.Buttons.Length; ++i)
				{
					var button = m_buttons.CreateButton(def.Buttons[i], def.ButtonSizeGui, Vector2.Zero, null);

					// The gap goes before every button except the first, matching the
					// Buttons.Length-1 gaps in the width.
					if (i != 0)
						buttonLayout.Advance(MarginPx.X);

					buttonLayout.Add(button, align: MyAlignV.Center, advanceAfter: true);
				}
				
				Vector2 controllerSize = sizeCache;

				// The controller is as wide as the wider of the sliders and the button row, and
				// its height grows by the button row plus one margin.
				if (buttonsSize.X > sizeCache.X)
					controllerSize.X = buttonsSize.X;

				controllerSize.Y += buttonsSize.Y + Margin.Y;

				controlsParent.Size = controllerSize;
			}
			else
			{
				controlsParent.Size = sizeCache;
			}
			
			MyLayoutVertical slidersLayout = new MyLayoutVertical(parent: controlsParent, margin: MarginPx.X);
			
			foreach(MyGuiControlParent p in m_labeledSliders)
			{
				slidersLayout.Add(p, align: MyAlignH.Center, advanceAfter: true);
				// Every slider, including the last, is followed by a double vertical margin, which
				// also separates it from the buttons.
				slidersLayout.Advance(MarginPx.Y*2);
			}

			slidersLayout.Add(buttonsParent, align: MyAlignH.Center, advanceAfter: true);
			
			m_init = false;

			return controlsParent;
		}

		public override void AfterRemovedFromMenu(MyContextMenu menu)
		{
			base.AfterRemovedFromMenu(menu);

			var colorDataSource = DataSource as MyColorDataSource;
			if (colorDataSource != null)
				colorDataSource.OnColorChanged -= colorDataSource_OnColorChanged;
		}

		void colorDataSource_OnColorChanged(MyColorDataSource dataSource, Color oldColor, Color newColor)
		{
			// Events with equal old and new colours are ignored.
			if (oldColor == newColor)
				return;

			// Auto-commit is turned off while the sliders are set, so SelectionChanged does not
			// write those values back into the data source; the saved setting is then restored.
			var autoCommit = m_autoCommit;
			m_autoCommit = false;
			for (int i = 0; i < dataSource.Length; ++i)
			{
				var val = dataSource.GetData(i);
				// Only sliders whose value differs from the data source are assigned.
				if (m_sliders[i].Value != val)
					m_sliders[i].Value = val;
			}
			
			m_autoCommit = autoCommit;
		}

		public void CommitDataSource()
		{
			// In auto-commit mode the flag starts false and only becomes true after an Update. Commits
			// before then are dropped, as are commits raised while Update itself refreshes the sliders.
			if (m_autoCommit && !m_commitPermitted)
				return;

			if (DataSource == null)
				return;
			
			// Element i receives slider i's value for every slider, regardless of the data
			// source's length.
			for (int i = 0; i < m_sliders.Count; i++)
				DataSource.SetData(i, m_sliders[i].Value);
		}

		public override void Update()
		{
			MySliderControllerDefinition def = m_definition as MySliderControllerDefinition;

			base.Update();

			if (def == null || DataSource == null)
				return;

			// Only auto-commit mode pulls data source values into the sliders each frame;
			// otherwise the sliders keep their edited values until a commit.
			if (m_autoCommit)
			{
				m_commitPermitted = false;
				for (int i = 0; i < DataSource.Length; ++i)
					m_sliders[i].Value = DataSource.GetData(i);
				m_commitPermitted = true;
			}
		}

		void SelectionChanged()
		{
			if (!m_init && m_autoCommit)
				CommitDataSource();
		}

		String FormatLabel(float value, int decimalPlaces, string textFormat)
		{
			string format = MyValueFormatter.GetFormatedFloat(value, decimalPlaces);

			// The number formatted with the definition's decimal places fills the {0} placeholder
			// of the definition's TextFormat.
			return String.Format(textFormat, format);
		}

		bool SliderClicked(MyGuiControlSliderBase obj)
		{
			MyGuiControlSlider slider = obj as MyGuiControlSlider;
			// Only a Ctrl-click opens the dialog, bounded by the slider's own min and max, and
			// returns true; any other click returns false.
			if (MyInput.Static.IsAnyCtrlKeyDown())
			{
				String title = MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption);
				var input = new MyFloatInputDialog
								(
								 title: title,
								 defVal: slider.Value,
								 min: slider.MinValue,
								 max: slider.MaxValue
								);
			
				input.ResultCallback += delegate(float v)
				{
					slider.Value = v;
				};

				MyGuiSandbox.AddScreen(input);

				return true;
			}

			return false;
		}
	}
}
