// Stand-in for the engine's Sandbox.Graphics.GUI: labels, buttons, checkboxes, sliders, comboboxes, text boxes and images keep their values and raise their changed events (a focused text box takes Enter and the keys typed into it); a click presses a button and toggles a check box, a slider's value follows the cursor on its rail, a drop-down list opens and picks the item clicked.
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox.Gui.Styles;
using VRage.Game.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public class MyGuiControlLabel : MyGuiControlBase
    {
        public enum MyTextVerticalAlignment
        {
            Top,
            Center,
            Bottom,
            ControlsCenter,
            CENTER = Center,
        }

        public enum TextFittingMode
        {
            NONE,
            SHRINK,
            SHRINK_MIN_SIZE,
        }

        private string m_text;

        public MyGuiControlLabel(Vector2? position = null, Vector2? size = null, string text = null, Vector4? colorMask = null,
            float? textScale = 1f, MyStringHash? font = null, string toolTip = null,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER,
            MyGuiDrawAlignEnum? textAlign = null, MyGuiDrawAlignEnum? align = null)
            : base(position, size, colorMask, toolTip, null, false, false, false, MyGuiControlHighlightType.NEVER, align ?? originAlign)
        {
            TextAlign = textAlign ?? MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
            m_text = text ?? string.Empty;
            TextScale = textScale ?? 1f;
            Font = font ?? MyGuiConstants.DEFAULT_FONT;
        }

        public MyGuiControlLabel(Vector2? position, Vector2? size, string text, Vector4? colorMask, float textScale, MyStringHash? font, MyStringId style)
            : this(position, size, text, colorMask, textScale, font)
        {
            m_styleName = style;
        }

        private readonly MyStringId m_styleName;

        public virtual string Text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public StringBuilder TextToDraw => new StringBuilder(m_text);
        public float TextScale { get; set; }
        public MyStringHash Font { get; set; }
        public MyFontStyle FontStyle { get; set; }
        public bool AutoEllipsis { get; set; }
        public bool IsAutoEllipsisEnabled { get => AutoEllipsis; set => AutoEllipsis = value; }
        public MyGuiDrawAlignEnum TextAlign { get; set; }
        public MyTextVerticalAlignment TextVerticalAlignment { get; set; }
        public bool EnableAutoWrap { get; set; }

        public void SetText(string text) => Text = text;

        /// <summary>
        /// The fitting mode is ignored here and the text is only stored, whereas the engine's label
        /// shrinks the text to fit its size when a shrinking mode is given.
        /// </summary>
        public void SetText(string text, TextFittingMode fittingMode) => Text = text;

        public void SetText(StringBuilder text) => Text = text?.ToString();

        public void SetTextAndTooltip(string text, string tooltip = null)
        {
            Text = text;
            SetToolTip(tooltip ?? text);
        }

        public void SetTextAndTooltip(TextTooltipTuple text, bool useTooltip = true)
        {
            Text = VRage.MyTexts.GetString(text.Text);
            if (useTooltip)
                SetToolTip(text.Tooltip);
        }

        public void UpdateFormatParams(params object[] args) => Text = string.Format(m_text, args);

        /// <summary>
        /// An empty body here: no line breaks are put into the text, while the engine's label wraps
        /// its text to the given width.
        /// </summary>
        public void Wordwrap(float maxWidth) { }

        /// <summary>
        /// An empty body here, so the label's size never follows its text; the engine's label
        /// resizes itself to fit the measured text.
        /// </summary>
        public void RecalculateSize() { }

        /// <summary>
        /// Returns the control's own size here instead of measuring the text with its font and
        /// scale, as the engine's label does, so callers that lay out by text width get the size
        /// that was set.
        /// </summary>
        public Vector2 GetTextSize() => Size;
    }

    public class MyGuiControlButton : MyGuiControlBase
    {
        // Given no size, as big as the back button (the skin's styles, blank here, size none).
        public MyGuiControlButton(Vector2? position = null, Vector2? size = null, Vector4? colorMask = null, string text = null,
            string toolTip = null, Action<MyGuiControlButton> onButtonClick = null, MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, size ?? MyGuiConstants.BACK_BUTTON_SIZE, colorMask, toolTip, null, true, true, false, MyGuiControlHighlightType.WHEN_CURSOR_OVER, originAlign)
        {
            Text = text;
            if (onButtonClick != null)
                ButtonClicked += onButtonClick;
        }

        public string Text { get; set; }
        public float TextScale { get; set; } = 1f;

        public event Action<MyGuiControlButton> ButtonClicked;

        public void PressButton()
        {
            if (Enabled)
                ButtonClicked?.Invoke(this);
        }

        // A left click presses it.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
                return handled;
            PressButton();
            return this;
        }
    }

    public class MyGuiControlImageButton : MyGuiControlBase
    {
        private string m_text;

        public struct ButtonIcon
        {
            public string Normal;
            public string Highlight;
            public string Active;
            public string ActiveHighlight;
            public string Disabled;

            public static explicit operator ButtonIcon(Sandbox.Gui.Skins.MyGuiSkinDefinition.IconStyleDefinition icon) => new ButtonIcon
            {
                Normal = icon?.Normal,
                Highlight = icon?.Highlight,
                Active = icon?.Active,
                ActiveHighlight = icon?.ActiveHighlight,
                Disabled = icon?.Disabled,
            };
        }

        // Given no size, as big as the back button (the skin's styles, blank here, size none).
        public MyGuiControlImageButton(string name = null, Vector2? position = null, Vector2? size = null, Vector4? color = null,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, string toolTip = null,
            StringBuilder text = null, float textScale = 1f, MyGuiDrawAlignEnum textAlignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
            MyGuiControlHighlightType highlightType = MyGuiControlHighlightType.WHEN_ACTIVE, Action<MyGuiControlImageButton> onButtonClick = null,
            GuiSounds cueEnum = GuiSounds.MouseClick, int? buttonIndex = null, bool activateOnMouseRelease = false, object userData = null,
            StyleDefinition style = null, bool autoFitSizes = true, Vector4? colorMask = null, MyGuiControlHighlightType? textureVariant = null,
            MyGuiDrawAlignEnum? textAlignmentOnButton = null, bool enabled = true)
            : base(position, size ?? MyGuiConstants.BACK_BUTTON_SIZE, color ?? colorMask, toolTip, null, true, true, false, highlightType, originAlign)
        {
            Enabled = enabled;
            if (name != null)
                ApplyStyle(name);
            if (style != null)
                ApplyStyle(style);
            m_text = text?.ToString() ?? string.Empty;
            TextScale = textScale;
            TextAlignment = textAlignmentOnButton ?? textAlignment;
            Index = buttonIndex ?? 0;
            UserData = userData;
            AutoFitSizes = autoFitSizes;
            if (onButtonClick != null)
                ButtonClicked += onButtonClick;
        }

        public bool AutoFitSizes { get; set; }
        public bool AllowBoundKey { get; set; }
        public MyKeys BoundKey { get; set; }
        public MyFontStyle FontOverride { get; set; }
        public bool IgnoreMouseOver { get; set; }
        public StyleDefinition CurrentStyle => Style ?? new StyleDefinition();

        public event Action<MyGuiControlImageButton> ButtonClickedSecondary;

        public void PressButtonSecondary()
        {
            if (Enabled)
                ButtonClickedSecondary?.Invoke(this);
        }

        public void SetTextAndTooltip(TextTooltipTuple text, bool useTooltip = true)
        {
            Text = VRage.MyTexts.GetString(text.Text);
            if (useTooltip)
                SetToolTip(text.Tooltip);
        }

        public virtual string Text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public float TextScale { get; set; }
        public MyGuiDrawAlignEnum TextAlignment { get; set; }
        public int Index { get; set; }
        public bool Checked { get; set; }
        public bool IsChecked { get => Checked; set => Checked = value; }
        public bool Selected { get; set; }
        public bool Active { get; set; }
        public bool ActiveHighlight { get; set; }
        public MyStringHash Font { get; set; } = MyGuiConstants.DEFAULT_FONT;
        public ButtonIcon Icon;

        public event Action<MyGuiControlImageButton> ButtonClicked;
        public event Action<MyGuiControlImageButton> ButtonRightClicked;

        public void PressButton()
        {
            if (Enabled)
                OnButtonClicked();
        }

        protected virtual void OnButtonClicked() => ButtonClicked?.Invoke(this);

        // A left click presses it, a right click presses it secondarily.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (m_clicked)
                PressButton();
            else if (m_rightClicked)
                PressButtonSecondary();
            else
                return handled;
            return this;
        }

        public void SetIcon(string icon) => Icon = new ButtonIcon { Normal = icon };

        public void SetIcon(MyStringId icon) => SetIcon(icon.String);

        public void SetTextAndTooltip(string text, string tooltip = null)
        {
            Text = text;
            SetToolTip(tooltip ?? text);
        }
    }

    public enum MyGuiControlCheckboxStyleEnum
    {
        Default,
        Debug,
        Muted,
    }

    public class MyGuiControlCheckbox : MyGuiControlBase
    {
        private bool m_isChecked;

        // 40 pixels square (the skin's styles, blank here, size none).
        public MyGuiControlCheckbox(Vector2? position = null, Vector4? color = null, string toolTip = null, bool isChecked = false,
            MyGuiControlCheckboxStyleEnum visualStyle = MyGuiControlCheckboxStyleEnum.Default,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, new Vector2(40f) / MyGuiConstants.GUI_OPTIMAL_SIZE, color, toolTip, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, originAlign)
        {
            m_isChecked = isChecked;
            VisualStyle = visualStyle;
        }

        public MyGuiControlCheckboxStyleEnum VisualStyle { get; set; }

        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                if (m_isChecked != value)
                {
                    m_isChecked = value;
                    IsCheckedChanged?.Invoke(this);
                    OnCheckedChanged?.Invoke(this);
                }
            }
        }

        public Action<MyGuiControlCheckbox> IsCheckedChanged;
        public event Action<MyGuiControlCheckbox> OnCheckedChanged;

        // A left click toggles it.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
                return handled;
            IsChecked = !IsChecked;
            return this;
        }
    }

    public enum MyGuiControlSliderStyleEnum
    {
        Default,
        Hue,
    }

    public class MyGuiSliderProperties
    {
        public Func<float, float> RatioToValue;
        public Func<float, float> ValueToRatio;
        public Func<float, float> RatioFilter;
        public Func<float, string> FormatLabel;
        public static readonly MyGuiSliderProperties Default = new MyGuiSliderProperties
        {
            RatioToValue = r => r,
            ValueToRatio = v => v,
            RatioFilter = r => r,
            FormatLabel = v => v.ToString(),
        };
    }

    public class MyGuiSliderPropertiesExponential : MyGuiSliderProperties
    {
        public MyGuiSliderPropertiesExponential(float min, float max, float exponent = 10f, bool returnInteger = false, string format = null)
        {
            RatioToValue = r => MathHelper.Lerp(min, max, (float)Math.Pow(r, exponent));
            ValueToRatio = v => (float)Math.Pow((v - min) / (max - min), 1.0 / exponent);
            RatioFilter = r => r;
            FormatLabel = v => format != null ? string.Format(format, returnInteger ? (int)v : v) : returnInteger ? ((int)v).ToString() : v.ToString();
        }
    }

    public class MyGuiControlSliderBase : MyGuiControlBase
    {
        private float m_ratio;

        public MyGuiControlSliderBase(Vector2? position = null, float width = 0.29f, MyGuiSliderProperties props = null, float? defaultRatio = null,
            Vector4? color = null, float labelScale = 1f, float labelSpaceWidth = 0f, MyStringHash? labelFont = null, string toolTip = null,
            MyGuiControlSliderStyleEnum visualStyle = MyGuiControlSliderStyleEnum.Default,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, new Vector2(width, 0.035f), color, toolTip, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, originAlign)
        {
            Propeties = props ?? MyGuiSliderProperties.Default;
            DefaultRatio = defaultRatio;
            m_ratio = defaultRatio ?? 0f;
            VisualStyle = visualStyle;
        }

        public MyGuiSliderProperties Propeties { get; set; }
        public MyGuiSliderProperties Properties { get => Propeties; set => Propeties = value; }
        public MyGuiControlSliderStyleEnum VisualStyle { get; set; }
        public float? DefaultRatio { get; set; }

        public float Ratio
        {
            get => m_ratio;
            set
            {
                value = MathHelper.Clamp(Propeties.RatioFilter(value), 0f, 1f);
                if (m_ratio != value)
                {
                    m_ratio = value;
                    OnValueChange();
                }
            }
        }

        public float Value
        {
            get => Propeties.RatioToValue(m_ratio);
            set => Ratio = Propeties.ValueToRatio(value);
        }

        public Action<MyGuiControlSliderBase> ValueChanged;
        public Func<MyGuiControlSliderBase, bool> SliderClicked;
        public Func<MyGuiControlSliderBase, bool> SliderDoubleClicked;

        protected virtual void OnValueChange() => ValueChanged?.Invoke(this);

        // A left press on the rail raises the click (which may take it, as a Ctrl-click does to type a value); otherwise the value
        // follows the cursor along the rail while the button is held.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!Enabled || !m_mouseDownOver)
                return handled;
            if (!m_mouseButtonPressedPrev && SliderClicked != null && SliderClicked(this))
            {
                m_mouseDownOver = false;
                return this;
            }
            Ratio = (MyGuiManager.MouseCursorPosition.X - GetPositionAbsoluteTopLeft().X) / Size.X;
            return this;
        }

        /// <summary>
        /// An empty body here: neither overload applies any style to the slider's value label,
        /// unlike the engine's slider, which restyles that label.
        /// </summary>
        public void ApplyLabelStyle(string style) { }

        public void ApplyLabelStyle(StyleDefinition style) { }
    }

    public class MyGuiControlSlider : MyGuiControlSliderBase
    {
        private float m_minValue;
        private float m_maxValue;
        private bool m_intValue;

        public MyGuiControlSlider(Vector2? position = null, float minValue = 0f, float maxValue = 1f, float width = 0.29f, float? defaultValue = null,
            Vector4? color = null, string labelText = null, int labelDecimalPlaces = 1, float labelScale = 1f, float labelSpaceWidth = 0f,
            MyStringHash? labelFont = null, string toolTip = null, MyGuiControlSliderStyleEnum visualStyle = MyGuiControlSliderStyleEnum.Default,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, bool intValue = false,
            Vector4? faceVector = null, float labelPaddingBetween = 0f, string tooltip = null, MyGuiControlSliderStyleEnum? sliderStyle = null)
            : base(position, width, null, null, color ?? faceVector, labelScale, labelSpaceWidth, labelFont, toolTip ?? tooltip, sliderStyle ?? visualStyle, originAlign)
        {
            m_minValue = minValue;
            m_maxValue = maxValue;
            m_intValue = intValue;
            LabelText = labelText;
            LabelDecimalPlaces = labelDecimalPlaces;
            Propeties = new MyGuiSliderProperties
            {
                RatioToValue = RatioToValue,
                ValueToRatio = ValueToRatio,
                RatioFilter = FilterRatio,
                FormatLabel = v => v.ToString(),
            };
            if (defaultValue.HasValue)
            {
                DefaultValue = defaultValue;
                Value = defaultValue.Value;
            }
        }

        public string LabelText { get; set; }
        public int LabelDecimalPlaces { get; set; }
        public float? DefaultValue { get; set; }

        public float MinValue
        {
            get => m_minValue;
            set
            {
                float v = Value;
                m_minValue = value;
                Value = v;
            }
        }

        public float MaxValue
        {
            get => m_maxValue;
            set
            {
                float v = Value;
                m_maxValue = value;
                Value = v;
            }
        }

        public bool IntValue
        {
            get => m_intValue;
            set
            {
                float v = Value;
                m_intValue = value;
                Value = v;
            }
        }

        public void SetValue(float value) => Value = value;

        public void SetValue(float value, bool highlighted) => Value = value;

        private float RatioToValue(float ratio)
        {
            float value = m_minValue + ratio * (m_maxValue - m_minValue);
            return m_intValue ? (float)Math.Round(value) : value;
        }

        private float ValueToRatio(float value) => m_maxValue == m_minValue ? 0f : (value - m_minValue) / (m_maxValue - m_minValue);

        private float FilterRatio(float ratio)
        {
            ratio = MathHelper.Clamp(ratio, 0f, 1f);
            return m_intValue ? ValueToRatio(RatioToValue(ratio)) : ratio;
        }
    }

    public class MyGuiControlCombobox : MyGuiControlBase
    {
        public class Item : IComparable
        {
            public readonly long Key;
            public readonly StringBuilder Value;
            public readonly int SortOrder;
            public MyTooltip Tooltip;
            public object UserData;

            public Item(long key, StringBuilder value, int sortOrder, string toolTip = null)
            {
                Key = key;
                Value = value;
                SortOrder = sortOrder;
                if (toolTip != null)
                    Tooltip = new MyTooltip(toolTip);
            }

            public int CompareTo(object compareToObject) => SortOrder.CompareTo(((Item)compareToObject).SortOrder);
        }

        private readonly List<Item> m_items = new List<Item>();
        private Item m_selected;

        // Given no size, a text box's (the skin's styles, blank here, size none).
        public MyGuiControlCombobox(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, Vector2? textOffset = null,
            int openAreaItemsCount = 10, Vector2? iconSize = null, bool useScrollBarOffset = false, string toolTip = null,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, Vector4? textColor = null)
            : base(position, size ?? new Vector2(0.25f, 0.04f), backgroundColor, toolTip, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, originAlign)
        {
        }

        public event Action<MyGuiControlCombobox, long> ItemSelected;

        public Item AddItem(long key, string value, int? sortOrder = null, string toolTip = null) =>
            AddItem(key, new StringBuilder(value ?? string.Empty), sortOrder, toolTip);

        public Item AddItem(long key, MyStringId value, int? sortOrder = null, MyStringId? toolTip = null) =>
            AddItem(key, new StringBuilder(MyTextsLookup(value)), sortOrder, toolTip.HasValue ? MyTextsLookup(toolTip.Value) : null);

        public Item AddItem(long key, StringBuilder value, int? sortOrder = null, string toolTip = null)
        {
            var item = new Item(key, value, sortOrder ?? m_items.Count, toolTip);
            m_items.Add(item);
            m_items.Sort();
            return item;
        }

        /// <summary>
        /// Returns the string id's own name here rather than the localized text for it, unlike the
        /// engine's combobox, which looks the text up in the loaded localization, so items added by
        /// id show their raw id string.
        /// </summary>
        private static string MyTextsLookup(MyStringId id) => id.String;

        public void RemoveItem(long key)
        {
            var item = m_items.Find(i => i.Key == key);
            if (item == null)
                return;
            m_items.Remove(item);
            if (m_selected == item)
                m_selected = null;
        }

        public void ClearItems()
        {
            m_items.Clear();
            m_selected = null;
        }

        public void CustomSortItems(Comparison<Item> comparison) => m_items.Sort(comparison);

        public int GetItemsCount() => m_items.Count;

        public Item GetItemByIndex(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

        public Item TryGetItemByKey(long key) => m_items.Find(i => i.Key == key);

        public List<Item> GetItems() => m_items;

        public void SelectItemByKey(long key, bool sendEvent = true) => Select(m_items.Find(i => i.Key == key), sendEvent);

        public void SelectItemByIndex(int index) => Select(GetItemByIndex(index), true);

        private void Select(Item item, bool sendEvent)
        {
            if (item == null || item == m_selected)
                return;
            m_selected = item;
            if (sendEvent)
                ItemSelected?.Invoke(this, item.Key);
        }

        public long GetSelectedKey() => m_selected?.Key ?? -1;

        public int GetSelectedIndex() => m_selected == null ? -1 : m_items.IndexOf(m_selected);

        public StringBuilder GetSelectedValue() => m_selected?.Value;

        public Item GetSelectedItem() => m_selected;

        public bool IsOpen { get; private set; }

        // Open, its items lie one under another below it, each as high as it.
        public override bool CheckMouseOver()
        {
            var rectangle = Rectangle;
            if (IsOpen)
                rectangle.Height *= 1 + m_items.Count;
            return rectangle.Contains(MyGuiManager.MouseCursorPosition);
        }

        // A left click opens the list, and a click on one of its items then selects it; any other click closes it. Open, it takes
        // the presses over its items.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
            {
                if (IsOpen && m_mouseButtonPressedPrev && !m_mouseButtonPressed)
                    IsOpen = false;
                return IsOpen && m_mouseDownOver ? this : handled;
            }
            if (IsOpen)
            {
                int index = (int)((MyGuiManager.MouseCursorPosition.Y - GetPositionAbsoluteTopLeft().Y) / Size.Y) - 1;
                if (index >= 0)
                    Select(GetItemByIndex(index), true);
            }
            IsOpen = !IsOpen;
            return this;
        }
    }

    public enum MyGuiControlTextboxType
    {
        Normal,
        Password,
        DigitsOnly,
    }

    public class MyGuiControlTextbox : MyGuiControlBase
    {
        private string m_text = string.Empty;

        // A quarter of the screen wide, a line high (the skin's styles, blank here, size none).
        public MyGuiControlTextbox(Vector2? position = null, string defaultText = null, int maxLength = 512, Vector4? textColor = null,
            float textScale = 1f, MyGuiControlTextboxType type = MyGuiControlTextboxType.Normal)
            : base(position, new Vector2(0.25f, 0.04f), textColor, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            MaxLength = maxLength;
            TextScale = textScale;
            Type = type;
            if (defaultText != null)
                SetText(new StringBuilder(defaultText));
            TakeKeysWhileFocused(this, InputContext);
        }

        // While the box is focused, its context keeps the keys typed into it from the screen's and the game's actions; Escape goes on
        // to the screen; the context is popped as the box loses focus.
        internal static void TakeKeysWhileFocused(MyGuiControlBase box, MyInputContext context)
        {
            context.ConsumesAllInput = true;
            context.RegisterAction(MyGuiConstants.ACTION_CLOSE_SCREEN, (ref MyInputContext.ActionEvent action) => action.Captured = false);
            box.FocusChanged += (_, focus) =>
            {
                if (!focus)
                    context.Pop();
            };
        }

        // The text edited by a new press of Backspace (its last character deleted) and the characters typed that the box takes.
        internal static string Typed(string text, Func<char, bool> takes)
        {
            var input = VRage.Input.MyInput.Static;
            if (input.IsNewKeyPressed(MyKeys.Back) && text.Length > 0)
                text = text.Substring(0, text.Length - 1);
            input.GetTypedCharacters(s_typed);
            foreach (var typed in s_typed)
                if (takes(typed))
                    text += typed;
            return text;
        }

        private static readonly List<char> s_typed = new List<char>();

        public int MaxLength { get; set; }
        public float TextScale { get; set; }
        public MyGuiControlTextboxType Type { get; set; }
        public int CarriagePositionIndex { get; set; }
        public bool IsReadOnly { get; set; }
        public int TextLength => m_text.Length;
        public float SlidingWindowOffset { get; set; }
        public bool UseScissor { get; set; }
        public MyInputContext InputContext { get; } = new MyInputContext("Textbox");
        public Func<bool, bool> OnControlChangePressed { get; set; }

        public void MoveCarriageToEnd() => CarriagePositionIndex = m_text.Length;

        public string Text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (value.Length > MaxLength)
                    value = value.Substring(0, MaxLength);
                if (m_text != value)
                {
                    m_text = value;
                    TextChanged?.Invoke(this);
                }
            }
        }

        public event Action<MyGuiControlTextbox> TextChanged;
        public event Action<MyGuiControlTextbox> EnterPressed;

        public void SetText(StringBuilder source) => Text = source?.ToString();

        public void GetText(StringBuilder result) => result.Append(m_text);

        /// <summary>
        /// An empty body here: nothing is selected, while the engine's text box marks its whole
        /// text as selected so that the next edit replaces it.
        /// </summary>
        public void SelectAll() { }

        // A focused text box (its context pushed over its screen's) takes a new press of Enter (no action raised by it),
        // Backspace (deletes the last character) and the characters typed (digits only in a digits box), as an edit of its text.
        public override MyGuiControlBase HandleInput()
        {
            base.HandleInput();
            if (!HasFocus)
                return null;
            InputContext.Push();
            var input = VRage.Input.MyInput.Static;
            if (input.IsNewKeyPressed(MyKeys.Enter))
            {
                input.TakeKey(MyKeys.Enter);
                EnterPressed?.Invoke(this);
                return this;
            }
            // The edit always works at the end of the text here: Backspace drops the last
            // character and typed characters are appended, whatever CarriagePositionIndex holds.
            // The engine's text box edits at the caret and also handles Delete, the arrow keys,
            // Home and End, none of which do anything here.
            var text = Typed(m_text, typed => Type != MyGuiControlTextboxType.DigitsOnly || char.IsDigit(typed));
            if (text == m_text)
                return null;
            Text = text;
            MoveCarriageToEnd();
            return this;
        }
    }

    public class MyGuiControlImage : MyGuiControlBase
    {
        private string[] m_textures = Array.Empty<string>();

        public MyGuiControlImage(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, MyGuiCompositeTexture backgroundTexture = null,
            string[] textures = null, string toolTip = null, MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
            : base(position, size, backgroundColor, toolTip, backgroundTexture, false, false, false, MyGuiControlHighlightType.NEVER, originAlign)
        {
            if (textures != null)
                m_textures = textures;
        }

        public string[] Textures => m_textures;
        public float AspectRatio { get; set; }

        public void SetTexture(string texture = null) => m_textures = texture == null ? Array.Empty<string>() : new[] { texture };

        public void SetTextures(string[] textures = null) => m_textures = textures ?? Array.Empty<string>();
    }
}
