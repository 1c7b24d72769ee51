// Stand-in for the engine's Sandbox.Game.GUI.Controls: decorated panels, labelled controls and anchored parents keep their title, child controls and values; a decorated panel's top corner buttons (shown while listened to) raise its events, a labelled control has its label at its top and its child filling the rest, and an anchored parent sets its left and right controls at its edges.
using System;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.GUI.Controls
{
    public class MyDecoratedPanel : MyGuiControlParent
    {
        [Flags]
        public enum PanelStyle
        {
            Default = 0,
            Titled = 1 << 0,
            StorageButton = 1 << 1,
            HelpButton = 1 << 2,
            ShowCloseButton = 1 << 3,
            ShowConfigButton = 1 << 4,
            Window = 1 << 5,
            Window_Heavy = 1 << 6,
            TitledDark = 1 << 7,
            Dark = 1 << 8,
            WithTitle = 1 << 9,
            SurvivalHud = 1 << 10,
            Sovjet = 1 << 11,
            SlimGradient = 1 << 12,
            Shadows = 1 << 13,
            PopupPanel = 1 << 14,
            Panel_center_0 = 1 << 15,
            MessageBox = 1 << 16,
            LargeBackgroundWithScroll = 1 << 17,
            SmallBackgroundWithScroll = 1 << 18,
            Inventory = 1 << 19,
            FullPanel = 1 << 20,
            Flat = 1 << 21,
            ExpandOnDemand = 1 << 22,
            Defined = 1 << 23,
            Brownish = 1 << 24,
            Bordered = 1 << 25,
            Blank = 1 << 26,
            Purple = 1 << 27,
            WoodenBackground = 1 << 28,
        }

        private readonly MyGuiControlImageButton m_topLeftButton;
        private readonly MyGuiControlImageButton m_topRightButton;
        private Action<MyDecoratedPanel> m_topLeftClicked;
        private Action<MyDecoratedPanel> m_topRightClicked;

        public MyDecoratedPanel(PanelStyle style = PanelStyle.Default)
        {
            Style = style;
            Padding = new MyGuiBorderThickness(0.01f);
            m_topLeftButton = AddCornerButton(MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, PressTopLeftButton);
            m_topRightButton = AddCornerButton(MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, PressTopRightButton);
        }

        // A button in a top corner (40 pixels square, anchored there), shown while its event is listened to.
        private MyGuiControlImageButton AddCornerButton(MyGuiDrawAlignEnum corner, Action press)
        {
            var button = new MyGuiControlImageButton(size: new Vector2(40f) / MyGuiConstants.GUI_OPTIMAL_SIZE, originAlign: corner, onButtonClick: _ => press())
            {
                LayoutStyle = MyGuiControlLayoutStyle.Anchored,
                Visible = false,
            };
            Controls.Add(button);
            return button;
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            m_topLeftButton.Position = -Size / 2f;
            m_topRightButton.Position = new Vector2(Size.X, -Size.Y) / 2f;
        }

        public new PanelStyle Style { get; }
        public string Title { get; set; }
        public Vector4 TitleColor { get; set; } = Vector4.One;
        public MyFontStyle TitleFont { get; set; }
        public float TitleHeight { get; set; }
        public float TitleFixedWidth { get; set; }
        public int DecorationLayer => 0;

        public event Action<MyDecoratedPanel> OnTopRightButtonClicked
        {
            add { m_topRightClicked += value; m_topRightButton.Visible = true; }
            remove { m_topRightClicked -= value; m_topRightButton.Visible = m_topRightClicked != null; }
        }

        public event Action<MyDecoratedPanel> OnTopLeftButtonClicked
        {
            add { m_topLeftClicked += value; m_topLeftButton.Visible = true; }
            remove { m_topLeftClicked -= value; m_topLeftButton.Visible = m_topLeftClicked != null; }
        }

        public void PressTopRightButton() => m_topRightClicked?.Invoke(this);

        public void PressTopLeftButton() => m_topLeftClicked?.Invoke(this);

        public void ApplyTopRightButtonStyle(StyleDefinition style) => m_topRightButton.ApplyStyle(style);

        public void ApplyTopRightButtonStyle(string style) => m_topRightButton.ApplyStyle(style);

        public void ApplyTopLeftButtonStyle(string style) => m_topLeftButton.ApplyStyle(style);

        public void SetTopRightButtonTooltip(string tooltip) => m_topRightButton.SetToolTip(tooltip);

        public void SetTopLeftButtonTooltip(string tooltip) => m_topLeftButton.SetToolTip(tooltip);

        public void SetTopRightButtonTooltip(MyStringId tooltip) => SetTopRightButtonTooltip(VRage.MyTexts.GetString(tooltip));

        public void SetTopLeftButtonTooltip(MyStringId tooltip) => SetTopLeftButtonTooltip(VRage.MyTexts.GetString(tooltip));
    }

    public class MyLabelledControl : MyGuiControlParent
    {
        private MyGuiControlLabel m_label;
        private MyGuiControlBase m_child;
        private string m_labelText;

        public MyLabelledControl(bool fillHorizontalSpace = false, bool useMargin = false)
        {
            FillHorizontalSpace = fillHorizontalSpace;
            UseMargin = useMargin;
        }

        public bool FillHorizontalSpace { get; }
        public bool UseMargin { get; }

        public string Label
        {
            get => m_labelText;
            set
            {
                m_labelText = value;
                Swap(ref m_label, value == null ? null : new MyGuiControlLabel(text: value));
            }
        }

        public MyGuiControlBase Child
        {
            get => m_child;
            set => Swap(ref m_child, value);
        }

        private void Swap<T>(ref T field, T value) where T : MyGuiControlBase
        {
            if (field != null)
                Controls.Remove(field);
            field = value;
            if (value != null)
                Controls.Add(value);
        }

        // Its label at its top left, its child under the label filling the rest.
        public override void RefreshLayout()
        {
            base.RefreshLayout();
            var topLeft = -Size / 2f;
            if (m_label != null)
            {
                m_label.Position = topLeft - Sandbox.Graphics.MyGuiManager.GetCoordTopLeftFromAligned(Vector2.Zero, m_label.Size, m_label.OriginAlign);
                topLeft.Y += m_label.Size.Y;
            }
            if (m_child != null)
            {
                m_child.Size = Size / 2f - topLeft;
                m_child.Position = topLeft - Sandbox.Graphics.MyGuiManager.GetCoordTopLeftFromAligned(Vector2.Zero, m_child.Size, m_child.OriginAlign);
            }
        }

        public void SetLabelStyle(string style) => m_label?.ApplyStyle(style);

        public void SetLabelStyle(MyHorizontalAlignment alignment, MyStringId style) => m_label?.ApplyStyle(style);
    }

    public class MyLabelledSlider : MyGuiControlParent
    {
        private readonly MyGuiControlSlider m_slider;

        public MyLabelledSlider(string label, float value, float min, float max, float step = 0f)
        {
            Controls.Add(new MyGuiControlLabel(text: label));
            m_slider = new MyGuiControlSlider(minValue: min, maxValue: max, defaultValue: value);
            m_slider.ValueChanged += s => ValueChanged?.Invoke(this, s.Value);
            Controls.Add(m_slider);
        }

        public string ValueFormat { get; set; }

        public float Value
        {
            get => m_slider.Value;
            set => m_slider.Value = value;
        }

        public event Action<MyLabelledSlider, float> ValueChanged;
    }

    public class MyHorizontalAnchoredControlParent : MyGuiControlParent
    {
        private MyGuiControlBase m_left;
        private MyGuiControlBase m_right;

        public MyGuiControlBase LeftControl
        {
            get => m_left;
            set => Swap(ref m_left, value);
        }

        public MyGuiControlBase RightControl
        {
            get => m_right;
            set => Swap(ref m_right, value);
        }

        private void Swap(ref MyGuiControlBase field, MyGuiControlBase value)
        {
            if (field != null)
                Controls.Remove(field);
            field = value;
            if (value != null)
                Controls.Add(value);
        }

        // The left control at its left edge, the right control at its right edge (within its padding), both at its middle.
        public override void RefreshLayout()
        {
            base.RefreshLayout();
            if (m_left != null)
                Place(m_left, -Size.X / 2f + Padding.Left);
            if (m_right != null)
                Place(m_right, Size.X / 2f - Padding.Right - m_right.Size.X);
        }

        private static void Place(MyGuiControlBase control, float left) =>
            control.Position = new Vector2(left, -control.Size.Y / 2f) - Sandbox.Graphics.MyGuiManager.GetCoordTopLeftFromAligned(Vector2.Zero, control.Size, control.OriginAlign);
    }
}
