using System.Collections.Generic;
using System.Diagnostics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using VRage.Utils;
using VRageMath;
using Sandbox.Gui.Utility;

namespace Medieval.GUI.Controls
{
    /// <summary>
    /// Creates a group of selectable buttons. This should probably only be used to display enum values.
    /// </summary>
    /// <typeparam name="T">Type of enum to hold possible values.</typeparam>
    public class MyRadioButtonGroup<T> : MyGuiControlParent
    {
        /// <summary>
        /// The event that is called when the selected value in the group changes.
        /// </summary>
        public event SelectionChangedDelegate OnSelectedValueChanged;
        /// <summary>
        /// Describes a route to follow when a custom value is entered.
        /// </summary>
        /// <param name="radioButtonGroup"><seealso cref="MyRadioButtonGroup{T}"/> object raising the custom click event.</param>
        public delegate void CustomHandling(MyRadioButtonGroup<T> radioButtonGroup);
        /// <summary>
        /// Describes a change of the selected value in the group.
        /// </summary>
        /// <param name="radioButtonGroup"><seealso cref="MyRadioButtonGroup{T}"/> object raising the event.</param>
        /// <param name="newValue"><seealso cref="MyRadioButtonGroup{T}"/> new selected value.</param>
        public delegate void SelectionChangedDelegate(MyRadioButtonGroup<T> radioButtonGroup, T newValue);

        /// <summary>
        /// Holds the stored alternatives.
        /// </summary>
        Dictionary<T, MyGuiControlImageButton> m_buttons;
        /// <summary>
        /// Holds the actual label for the values.
        /// </summary>
        MyGuiControlLabel m_valueLabel;
        /// <summary>
        /// Holds the special value button.
        /// </summary>
        MyGuiControlImageButton m_customButton;
        /// <summary>
        /// Holds the label text.
        /// </summary>
        string m_labelText;
        /// <summary>
        /// Gets or sets the label describing the options. If it is empty, the label is hidden.
        /// </summary>
        public string Label
        {
            // Returns the stored text, which starts as an empty string rather than null.
            get
            {
                return m_labelText;
            }
            set
            {
                if (m_labelText == value)
                    return;

                // Whitespace-only text counts as empty and removes the label, and the owner check
                // avoids removing it twice.
                if (string.IsNullOrWhiteSpace(value) && m_valueLabel.Owner != null)
                    Controls.Remove(m_valueLabel);

                m_valueLabel.Text = value;
                m_labelText = value;

                // The label is only added back when it has no owner, so repeated non-empty values
                // never add it twice.
                if (!string.IsNullOrWhiteSpace(value) && m_valueLabel.Owner == null)
                    Controls.Add(m_valueLabel);
            }
        }
        /// <summary>
        /// Holds the chosen value.
        /// </summary>
        T m_selectedValue;
        /// <summary>
        /// Gets or sets the selected value in the group. If set, raises the OnSelectedValueChanged event.
        /// </summary>
        public T SelectedValue
        {
            get
            {
                return m_selectedValue;
            }
            set
            {
                // The old value is needed afterwards to uncheck its button.
                var oldSelection = m_selectedValue;
                m_selectedValue = value;
                // The event fires on every set, even when the value is unchanged, and it fires
                // before the checked states are updated.
                OnSelectedValueChanged?.Invoke(this, m_selectedValue);
                // Any value without a button of its own is shown as the custom entry, so the
                // custom button is unchecked or checked instead.
                if (m_buttons.ContainsKey(oldSelection))
                {
                    m_buttons[oldSelection].Checked = false;
                }
                else
                {
                    m_customButton.Checked = false;
                }

                if(m_buttons.ContainsKey(m_selectedValue))
                {
                    m_buttons[m_selectedValue].Checked = true;
                }
                else
                {
                    m_customButton.Checked = true;
                }
            }
        }
        /// <summary>
        /// Holds the handler for entering a custom value.
        /// </summary>
        CustomHandling m_customHandler;
        /// <summary>
        /// Gets or sets the method route for entering a custom value. If this is not set, the custom entry button will be hidden.
        /// </summary>
        public CustomHandling CustomHandler
        {
            get
            {
                return m_customHandler;
            }
            set
            {
                // Assigning the same handler again is a no-op.
                if (m_customHandler == value)
                    return;

                // A null handler hides the custom button, and a non-null one shows it; the owner
                // checks keep it from being added or removed twice.
                if (value == null && m_customButton.Owner != null)
                    Controls.Remove(m_customButton);

                m_customHandler = value;

                if (value != null && m_customButton.Owner == null)
                    Controls.Add(m_customButton);
            }
        }
        /// <summary>
        /// Holds the style id for the buttons.
        /// </summary>
        MyStringId m_buttonStyle = MyStringId.NullOrEmpty;

        /// <summary>
        /// Construts a new instance of <see cref="MyRadioButtonGroup{T}"/>.
        /// </summary>
        /// <param name="labelStyle">The style to use for the labels in the control.</param>
        /// <param name="buttonStyle">The style to use for the buttons in the control.</param>
        public MyRadioButtonGroup(MyStringId labelStyle, MyStringId buttonStyle)
        {
            // The custom button and value label are created here but only become children when
            // CustomHandler or Label is set to a non-empty value.
            m_buttons = new Dictionary<T, MyGuiControlImageButton>();
            m_labelText = string.Empty;
            m_buttonStyle = buttonStyle;
            Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center);
            m_valueLabel = new MyGuiControlLabel();
            m_valueLabel.ApplyStyle(labelStyle);
            m_customButton = new MyGuiControlImageButton();
            m_customButton.ApplyStyle(m_buttonStyle);
            // The custom button is placed by position rather than by percentage, so ResizeButtons
            // sets its location directly.
            m_customButton.LayoutStyle = MyGuiControlLayoutStyle.Location;
            m_customButton.Text = "Custom";
            m_customButton.SetToolTip("Click here to enter a custom value.");
            m_customButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER;
            m_customButton.ButtonClicked += button => m_customHandler?.Invoke(this);
        }

        /// <summary>
        /// The base call runs first so the buttons are sized against the new Size.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            ResizeButtons();
        }

        /// <summary>
        /// Resizes all buttons based on longest. Needed since MyLayoutHorizontal stacks buttons incorrectly.
        /// </summary>
        private void ResizeButtons()
        {
            // The custom button is measured on its own and pinned to the right half, so it does
            // not take part in the shared width.
            var maxSize = MyFontHelper.MeasureString(m_customButton.Font, m_customButton.Text);
            // With right-center origin alignment, an x of 0.5 times the width puts its right edge
            // at the control's right edge.
            m_customButton.Position = new Vector2(0.5f * Size.X, 0);
            m_customButton.Size = new Vector2(1.4f * maxSize.X, Size.Y);
            maxSize = Vector2.Zero;
            foreach (var button in m_buttons.Values)
            {
                var buttonSize = MyFontHelper.MeasureString(button.Font, button.Text);
                if (buttonSize.X > maxSize.X)
                    maxSize = buttonSize;
            }

            // Every option gets the widest text times 1.4, plus its own padding and text margin,
            // so the buttons share one width. For example, a widest text of 0.05 gives 0.07 before
            // padding.
            maxSize.X *= 1.4f;
            maxSize.Y = Size.Y;
            foreach (var button in m_buttons.Values)
            {
                // A missing text margin counts as zero.
                var textSum = button.CurrentStyle.TextMargin.HasValue ? button.CurrentStyle.TextMargin.Value.HorizontalSum : 0;
                button.Size = maxSize + new Vector2(button.CurrentStyle.Padding.HorizontalSum + textSum, 0);
            }
        }

        /// <summary>
        /// Adds a value to the possible options in the group.
        /// </summary>
        /// <param name="value">Value for the option.</param>
        /// <param name="name">Name of the value to show on the button.</param>
        /// <param name="tooltip">Tooltip for this value.</param>
        /// <returns>True if value was added, false if value already exists.</returns>
        public bool AddOption(T value, string name, string tooltip)
        {
            // Values are unique, so a duplicate is rejected and the existing button stays
            // unchanged.
            if (m_buttons.ContainsKey(value))
            {
                Debug.Fail("Tried to add option that already exists.");
                return false;
            }

            var option = new MyGuiControlImageButton();
            option.ApplyStyle(m_buttonStyle);
            option.LayoutStyle = MyGuiControlLayoutStyle.Percentual;
            option.Text = name;
            option.SetToolTip(tooltip);
            // The value is stored on the button so the click handler can read it back.
            option.UserData = value;
            option.ButtonClicked += HandleButtonClicked;
            Controls.Add(option);
            m_buttons[value] = option;
            ResizeButtons();
            return true;
        }

        /// <summary>
        /// Raised when a button is clicked to change the value being selected.
        /// </summary>
        /// <param name="obj">The button that was clicked.</param>
        private void HandleButtonClicked(MyGuiControlImageButton obj)
        {
            // Checks only the clicked button; the SelectedValue setter then repeats this through
            // its own bookkeeping.
            foreach (var button in m_buttons.Values)
            {
                button.Checked = button == obj;
            }

            SelectedValue = (T)obj.UserData;
        }

        /// <summary>
        /// Describes that a selectable value should be either enabled or disabled with an optional tooltip also being set.
        /// </summary>
        /// <param name="value">Value to update status for.</param>
        /// <param name="enabled">Should value be enabled.</param>
        /// <param name="tooltip">If a tooltip should be defined.</param>
        /// <returns>True if value was updated, false if value does not exist and was not updated.</returns>
        public bool TrySetOptionEnabled(T value, bool enabled, string tooltip = null)
        {
            MyGuiControlImageButton option;
            if (!m_buttons.TryGetValue(value, out option))
            {
                return false;
            }

            option.Enabled = enabled;
            // A null or blank tooltip keeps the current one rather than clearing it.
            if (!string.IsNullOrWhiteSpace(tooltip))
            {
                option.SetToolTip(tooltip);
            }

            return true;
        }

        /// <summary>
        /// Removes a single value from the group.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        /// <returns>True if the value was found and removed, false otherwise.</returns>
        public bool TryRemoveOption(T value)
        {
            MyGuiControlImageButton option;
            if (!m_buttons.TryGetValue(value, out option))
            {
                return false;
            }

            // The selected value is not changed here, so if the removed value was selected, the
            // next selection falls through to unchecking the custom button.
            m_buttons.Remove(value);
            Controls.Remove(option, true);
            ResizeButtons();
            return true;
        }
    }
}
