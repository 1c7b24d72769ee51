// Stand-in for the engine's Sandbox.Game.GUI.Dialogs: input dialogs keep their caption, range and value and call their callback when answered; the text, amount and float dialogs have their focused text box (the amount's takes digits, the float's a number) and an OK button under it; the selection dialog lists its entries above its OK.
using System;
using System.Collections.Generic;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.GUI.Dialogs
{
    public class MyInputDialog<T> : MyGuiScreenBase
    {
        public static MyFontStyle MessageStyle;

        public MyInputDialog(string caption, T defaultValue)
        {
            Caption = caption;
            Value = defaultValue;
        }

        public string Caption { get; }
        public string Message { get; private set; }
        public T Value { get; set; }

        public event Action<T> ResultCallback;

        public override string GetFriendlyName() => GetType().Name;

        public void SetMessage(string message, MyFontStyle style = null) => Message = message;

        public void Confirm()
        {
            ResultCallback?.Invoke(Value);
            CloseScreen();
        }

        // The value is typed in a focused text box; OK (under the box), or Enter in the box, answers with the text read as a value.
        protected void AddTextbox(string text, int maxLength, MyGuiControlTextboxType type, Func<string, T> read)
        {
            var textbox = new MyGuiControlTextbox(new Vector2(0f, -0.02f), text, maxLength, type: type);
            void Answer()
            {
                Value = read(textbox.Text);
                Confirm();
            }
            textbox.EnterPressed += _ => Answer();
            Controls.Add(textbox);
            AddOkButton(Answer);
            FocusedControl = textbox;
        }

        // OK, under the value's control, answers.
        protected void AddOkButton(Action answer) =>
            Controls.Add(new MyGuiControlButton(new Vector2(0f, 0.01f), text: "OK", onButtonClick: _ => answer(), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP));
    }

    public class MyFloatInputDialog : MyInputDialog<float>
    {
        public MyFloatInputDialog(string caption = null, float minValue = 0f, float maxValue = 1f, float defaultValue = 0f,
            string title = null, float? min = null, float? max = null, float? defVal = null)
            : base(caption ?? title, defVal ?? defaultValue)
        {
            MinValue = min ?? minValue;
            MaxValue = max ?? maxValue;
            // A number (a point before its decimals) kept within the range; what isn't one leaves the value as it was.
            AddTextbox(Value.ToString(System.Globalization.CultureInfo.InvariantCulture), 20, MyGuiControlTextboxType.Normal,
                text => float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)
                    ? MathHelper.Clamp(value, MinValue, MaxValue) : Value);
        }

        public float MinValue { get; }
        public float MaxValue { get; }
    }

    public class MyIntInputDialog : MyInputDialog<int>
    {
        public MyIntInputDialog(string caption, int minValue = 0, int maxValue = int.MaxValue, int defaultValue = 0)
            : base(caption, defaultValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            // The amount is typed in digits; what is out of the range (or none) answers with the nearest end of it.
            AddTextbox(defaultValue.ToString(), 10, MyGuiControlTextboxType.DigitsOnly,
                text => long.TryParse(text, out var amount) ? (int)Math.Min(Math.Max(amount, MinValue), MaxValue) : MinValue);
        }

        public int MinValue { get; }
        public int MaxValue { get; }
    }

    public class MyTextInputDialog : MyInputDialog<string>
    {
        public MyTextInputDialog(string caption, string defaultText = null, int maxLength = 512)
            : base(caption, defaultText ?? string.Empty)
        {
            MaxLength = maxLength;
            AddTextbox(Value, maxLength, MyGuiControlTextboxType.Normal, text => text);
        }

        public int MaxLength { get; }
    }

    public class MySelectionDialog : MyInputDialog<long>
    {
        private readonly MyGuiControlListbox m_list = new MyGuiControlListbox(new Vector2(0f, -0.02f)) { OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM };

        // The entries (value, text, tooltip) listed, the selected value's row selected; a row clicked selects its value, and OK (under the list) answers with it.
        public MySelectionDialog(List<Tuple<long, string, string>> entries)
            : base(null, -1)
        {
            Entries = entries;
            m_list.VisibleRowsCount = entries.Count;
            foreach (var entry in entries)
                m_list.Add(new MyGuiControlListbox.Item(new System.Text.StringBuilder(entry.Item2), entry.Item3, userData: entry.Item1));
            m_list.ItemsSelected += list => Value = list.SelectedItems.Count > 0 ? (long)list.SelectedItems[0].UserData : -1;
            Controls.Add(m_list);
            AddOkButton(Confirm);
        }

        public List<Tuple<long, string, string>> Entries { get; }

        public long SelectedValue
        {
            get => Value;
            set => m_list.SelectSingleItem(m_list.Items.Find(i => (long)i.UserData == value));
        }
    }
}
