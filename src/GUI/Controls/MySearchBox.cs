/*
 * Text box changes are forwarded to OnTextChanged unless they come from the SearchText setter,
 * which raises the event itself once the assignment is done. The clear button goes through that
 * same setter.
 */
using System;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Controls
{
    /// <summary>
    /// A search text box with a button that clears it; every change of the text is reported once
    /// through OnTextChanged, and assigning SearchText reports it even when the text is the same.
    /// </summary>
    public class MySearchBox : MyGuiControlParent
    {
        private readonly MyGuiControlImageButton m_clearButton;
        /// <summary>
        /// Set only while the SearchText setter writes the text box. This swallows the text box's
        /// own change event, so the setter's invocation is the only report.
        /// </summary>
        private bool m_settingText;

        public MyGuiControlTextbox TextBox { get; }

        public event Action<string> OnTextChanged;

        public MySearchBox(Vector2? position = null, Vector2? size = null, MyGuiDrawAlignEnum origin = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, size)
        {
            OriginAlign = origin;

            TextBox = new MyGuiControlTextbox();
            TextBox.TextChanged += OnTextBoxChanged;
            Controls.Add(TextBox);

            m_clearButton = new MyGuiControlImageButton();
            // Because clearing goes through SearchText, a click reports an empty string even when
            // the box was already empty.
            m_clearButton.ButtonClicked += button => SearchText = string.Empty;
            Controls.Add(m_clearButton);
        }

        public string SearchText
        {
            get => TextBox.Text;
            set
            {
                m_settingText = true;
                TextBox.Text = value;
                m_settingText = false;
                // The event carries the text read back from the text box after the assignment, not
                // the value that was passed in.
                OnTextChanged?.Invoke(TextBox.Text);
            }
        }

        public void ApplyStyle(MyStringId textboxStyle, MyStringId disabledTextboxStyle, MyStringId clearButtonStyle)
        {
            var skin = MyGuiSkinManager.Skin;
            if (skin == null)
                return;

            // The text box style is picked by the control's Enabled state at the moment the style
            // is applied. Styles missing from the skin are skipped.
            if (skin.TextboxStyles.TryGetValue(Enabled ? textboxStyle : disabledTextboxStyle, out var style) && style != null)
                TextBox.ApplyStyle(style);

            if (skin.ButtonStyles.TryGetValue(clearButtonStyle, out var buttonStyle) && buttonStyle != null)
                m_clearButton.ApplyStyle(buttonStyle);
        }

        private void OnTextBoxChanged(MyGuiControlTextbox textbox)
        {
            if (!m_settingText)
                OnTextChanged?.Invoke(textbox.Text);
        }
    }
}
