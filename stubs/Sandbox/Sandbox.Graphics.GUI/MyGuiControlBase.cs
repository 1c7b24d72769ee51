// Stand-in for the engine's Sandbox.Graphics.GUI: a control keeps its position (from its parent's centre), size, text, user data, visibility, enabled state and owner, and as it handles input the mouse buttons' state, the cursor over it and its clicks (a button pressed and let go over it; a focusable control focused by a left press, an active one raising its click events); a parent updates, hands input to and draws its visible child controls (kept when it is removed, to be added again), its layout placing them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public interface IMyGuiControlsOwner
    {
        string DebugNamePath { get; }
        string Name { get; }
        IMyGuiControlsOwner Owner { get; }
        Vector2 GetPositionAbsolute();
        Vector2? GetSize();
    }

    public interface IMyGuiControlsParent : IMyGuiControlsOwner
    {
        MyGuiControls Controls { get; }
    }

    public enum MyGuiControlHighlightType
    {
        NEVER,
        WHEN_CURSOR_OVER,
        WHEN_ACTIVE,
        ACTIVE = WHEN_ACTIVE,
        FORCED,
    }

    public class MyGuiControlBase : IMyGuiControlsOwner
    {
        public class StyleDefinition
        {
            public MyStateBase Normal = new MyStateBase();
            public MyStateBase Highlight = new MyStateBase();
            public MyStateBase Active = new MyStateBase();
            public MyStateBase ActiveHighlight = new MyStateBase();
            public MyStateBase Disabled = new MyStateBase();
            public MyStringHash Font = MyGuiConstants.DEFAULT_FONT;
            public Color TextColor = Color.White;
            public MyStringId? LabelStyle;
            public MyFontStyle RowFontNormal = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
            public MyFontStyle RowFontHighlight = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
            public MyGuiBorderThickness Padding;
            public MyGuiBorderThickness? TextMargin;
            public Vector2 IconSize;
            public Vector2 ItemSize;
            public Vector2 ItemSpacing;

            public StyleDefinition Clone() => (StyleDefinition)MemberwiseClone();
        }

        private Vector2 m_position;
        private Vector2 m_size;
        private bool m_visible = true;
        private bool m_enabled = true;
        private bool m_hasFocus;
        private MyGuiDrawAlignEnum m_originAlign;
        protected MyTooltip m_toolTip;
        protected bool m_mouseButtonPressed;
        protected bool m_mouseButtonPressedPrev;
        protected bool m_rightMouseButtonPressed;
        protected bool m_rightMouseButtonPressedPrev;
        protected MyStringId m_styleName;
        private MyGuiControls m_elements;
        protected float m_transitionAlpha = 1f;

        public MyGuiControlBase(Vector2? position = null, Vector2? size = null, Vector4? colorMask = null, string toolTip = null,
            MyGuiCompositeTexture backgroundTexture = null, bool isActiveControl = true, bool canHaveFocus = false,
            bool allowFocusingElements = false, MyGuiControlHighlightType highlightType = MyGuiControlHighlightType.WHEN_ACTIVE,
            MyGuiDrawAlignEnum originAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            m_position = position ?? Vector2.Zero;
            m_size = size ?? Vector2.Zero;
            ColorMask = colorMask ?? Vector4.One;
            BackgroundTexture = backgroundTexture;
            IsActiveControl = isActiveControl;
            CanHaveFocus = canHaveFocus;
            HighlightType = highlightType;
            m_originAlign = originAlign;
            if (toolTip != null)
                SetToolTip(toolTip);
        }

        public string Name { get; set; }
        public string DebugNamePath => Owner == null ? Name : Owner.DebugNamePath + "/" + Name;
        public IMyGuiControlsOwner Owner { get; private set; }
        public MyGuiControlBase Parent => Owner as MyGuiControlBase;
        public object UserData { get; set; }
        public Vector4 ColorMask { get; set; }
        public Vector4 BackgroundColor { get; set; } = Vector4.One;
        public MyGuiCompositeTexture BackgroundTexture { get; set; }
        public MyGuiControlHighlightType HighlightType { get; set; }
        public bool IsActiveControl { get; set; }
        public bool CanHaveFocus { get; set; }
        public bool CanFocusChildren { get; set; }
        public bool CanPlaySoundOnMouseOver { get; set; } = true;
        public bool IsMouseOver { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public bool DrawWhilePaused { get; set; }
        public bool ScissorContent { get; set; }
        public bool ShowTooltipWhenDisabled { get; set; }
        public float Alpha { get; set; } = 1f;
        public MyGuiControlLayoutStyle LayoutStyle { get; set; }
        public MyGuiBorderThickness Margin { get; set; }
        public Vector2 MinSize { get; set; }
        public Vector2 MaxSize { get; set; } = new Vector2(float.PositiveInfinity);
        public string SkinStyle { get; set; }
        public Vector4? DisabledColor { get; set; }
        public MyBorderStyle Border { get; set; } = new MyBorderStyle();
        public Vector2I SizePx
        {
            get => new Vector2I((int)(m_size.X * MyGuiConstants.GUI_OPTIMAL_SIZE.X), (int)(m_size.Y * MyGuiConstants.GUI_OPTIMAL_SIZE.Y));
            set => Size = new Vector2(value.X, value.Y) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
        public Vector2I PositionPx
        {
            get => new Vector2I((int)(m_position.X * MyGuiConstants.GUI_OPTIMAL_SIZE.X), (int)(m_position.Y * MyGuiConstants.GUI_OPTIMAL_SIZE.Y));
            set => Position = new Vector2(value.X, value.Y) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
        public float Width { get => m_size.X; set => Size = new Vector2(value, m_size.Y); }
        public float Height { get => m_size.Y; set => Size = new Vector2(m_size.X, value); }
        public float PositionX { get => m_position.X; set => Position = new Vector2(value, m_position.Y); }
        public float PositionY { get => m_position.Y; set => Position = new Vector2(m_position.X, value); }
        public MyTooltip Tooltips => m_toolTip;
        public MyTooltip ToolTip => m_toolTip;

        public Vector2 Position
        {
            get => m_position;
            set
            {
                if (m_position != value)
                {
                    m_position = value;
                    OnPositionChanged();
                    PositionChanged?.Invoke(this);
                }
            }
        }

        public Vector2 Size
        {
            get => m_size;
            set
            {
                if (m_size != value)
                {
                    m_size = value;
                    OnSizeChanged();
                    SizeChanged?.Invoke(this, value);
                }
            }
        }

        public MyGuiDrawAlignEnum OriginAlign
        {
            get => m_originAlign;
            set
            {
                m_originAlign = value;
                OnOriginAlignChanged();
            }
        }

        public bool Visible
        {
            get => m_visible;
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    OnVisibleChanged();
                    VisibleChanged?.Invoke(this, value);
                }
            }
        }

        public bool Enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    OnEnabledChanged();
                }
            }
        }

        public bool HasFocus
        {
            get => m_hasFocus;
            set
            {
                if (m_hasFocus != value)
                {
                    m_hasFocus = value;
                    FocusChanged?.Invoke(this, value);
                }
            }
        }

        public bool HasHighlight => IsMouseOver || HasFocus;

        public event Action<IMyGuiControlsOwner, Vector2> SizeChanged;
        public event Action<MyGuiControlBase> PositionChanged;
        public event Action<object, bool> VisibleChanged;
        public event Action<MyGuiControlBase, bool> FocusChanged;
        public event Action<MyGuiControlBase, bool> OnMouseClicked;
        public event Action<MyGuiControlBase, bool> OnMouseDoubleClicked;
        public event Action<MyGuiControlBase, bool> OnMouseOverChanged;

        protected virtual void ClearEvents()
        {
            SizeChanged = null;
            PositionChanged = null;
            VisibleChanged = null;
            FocusChanged = null;
            OnMouseClicked = null;
            OnMouseDoubleClicked = null;
            OnMouseOverChanged = null;
        }

        public void SetOwner(IMyGuiControlsOwner owner) => Owner = owner;

        public virtual void SetToolTip(string text)
        {
            m_toolTip = string.IsNullOrEmpty(text) ? null : new MyTooltip(text);
        }

        public void SetToolTip(MyStringId text) => SetToolTip(VRage.MyTexts.GetString(text));

        public void SetToolTip(MyStringId text, bool showTooltipWhenDisabled)
        {
            SetToolTip(text);
            ShowTooltipWhenDisabled = showTooltipWhenDisabled;
        }

        public virtual void SetToolTip(MyTooltip toolTip) => m_toolTip = toolTip;

        protected MyGuiControls Elements => m_elements ??= new MyGuiControls(this);

        // Its child controls and elements.
        internal IEnumerable<MyGuiControlBase> Children => ((this as IMyGuiControlsParent)?.Controls ?? Enumerable.Empty<MyGuiControlBase>()).Concat(m_elements ?? Enumerable.Empty<MyGuiControlBase>());

        // The skin's style of the name, or a blank one where the skin has none.
        public virtual void ApplyStyle(MyStringId style)
        {
            m_styleName = style;
            SkinStyle = style.String;
            Style = Sandbox.Gui.Skins.MyGuiSkinManager.Skin.FindStyle(style) ?? Style ?? new MyListboxStyle();
        }

        public virtual void ApplyStyle(string style) => SkinStyle = style;

        public virtual void ApplyStyle(StyleDefinition style) => Style = style;

        public StyleDefinition Style { get; private set; }

        private const int DoubleClickDelay = 250;
        private int m_lastClickTime = int.MinValue / 2;
        // A mouse button pressed over the control and held since; a click: pressed over the control and let go over it (this frame).
        protected bool m_mouseDownOver;
        protected bool m_rightMouseDownOver;
        protected bool m_clicked;
        protected bool m_rightClicked;
        protected bool m_doubleClicked;

        // The mouse buttons as they are this frame and as they were the frame before, the cursor over the control, and its clicks:
        // a left press on a control that can take focus focuses it; an active control raises its click (and, a second click soon
        // after, its double click) events and, if they are listened to, takes the input.
        public virtual MyGuiControlBase HandleInput()
        {
            var input = VRage.Input.MyInput.Static;
            m_mouseButtonPressedPrev = MyScreenManager.WasMouseDown(VRage.Input.Devices.Mouse.MyMouseButtons.Left);
            m_mouseButtonPressed = input.IsMouseDown(VRage.Input.Devices.Mouse.MyMouseButtons.Left);
            m_rightMouseButtonPressedPrev = MyScreenManager.WasMouseDown(VRage.Input.Devices.Mouse.MyMouseButtons.Right);
            m_rightMouseButtonPressed = input.IsMouseDown(VRage.Input.Devices.Mouse.MyMouseButtons.Right);
            bool over = IsHitTestVisible && CheckMouseOver();
            if (over != IsMouseOver)
                SetMouseOver(over);
            m_mouseDownOver = TrackClick(m_mouseDownOver, m_mouseButtonPressed, m_mouseButtonPressedPrev, over, out m_clicked);
            m_rightMouseDownOver = TrackClick(m_rightMouseDownOver, m_rightMouseButtonPressed, m_rightMouseButtonPressedPrev, over, out m_rightClicked);
            m_doubleClicked = false;
            if (!Enabled)
            {
                m_clicked = m_rightClicked = false;
                return null;
            }
            if (m_mouseDownOver && !m_mouseButtonPressedPrev && CanHaveFocus && GetTopMostOwnerScreen() is MyGuiScreenBase screen)
                screen.FocusedControl = this;
            if (m_clicked)
            {
                var now = Sandbox.MySandboxGame.TotalTimeInMilliseconds;
                m_doubleClicked = now - m_lastClickTime < DoubleClickDelay;
                m_lastClickTime = m_doubleClicked ? int.MinValue / 2 : now;
            }
            if (!IsActiveControl || !(m_clicked || m_rightClicked) || OnMouseClicked == null && OnMouseDoubleClicked == null)
                return null;
            OnMouseClicked?.Invoke(this, m_clicked);
            if (m_doubleClicked)
                OnMouseDoubleClicked?.Invoke(this, true);
            return this;
        }

        // Whether the button is held since it was pressed over the control; a click when it is let go over the control.
        private static bool TrackClick(bool downOver, bool down, bool wasDown, bool over, out bool click)
        {
            click = downOver && wasDown && !down && over;
            return down && (wasDown ? downOver : over);
        }

        public GuiSounds? MouseOverSound { get; set; }

        protected MyGuiControlBase HandleInputElements()
        {
            if (m_elements == null)
                return null;
            foreach (var element in m_elements.GetVisibleControls())
            {
                var handled = element.HandleInput();
                if (handled != null)
                    return handled;
            }
            return null;
        }

        public virtual void Update() { }

        /// <summary>
        /// The base Draw draws nothing in this stub, unlike the engine's control, which draws its
        /// background texture and border.
        /// </summary>
        public virtual void Draw(float transitionAlpha, float backgroundTransitionAlpha) { }

        public virtual void Clear() { }

        public virtual void OnRemoving(bool cleanUp = true) => Owner = null;

        public virtual void OnFocusChanged(bool focus) => HasFocus = focus;

        public virtual MyGuiControlBase GetFocusControl(bool forwardMovement) => CanHaveFocus ? this : null;

        // Whether the cursor is on the control's rectangle.
        public virtual bool CheckMouseOver() => Rectangle.Contains(MyGuiManager.MouseCursorPosition);

        public MyGuiControlBase GetMouseOverControl()
        {
            if (this is IMyGuiControlsParent parent)
                foreach (var control in parent.Controls)
                    if (control.GetMouseOverControl() is MyGuiControlBase over)
                        return over;
            return IsMouseOver ? this : null;
        }

        public MyGuiScreenBase GetTopMostOwnerScreen()
        {
            IMyGuiControlsOwner owner = Owner;
            while (owner is MyGuiControlBase control)
                owner = control.Owner;
            return owner as MyGuiScreenBase;
        }

        public virtual string GetMouseCursorTexture() => null;

        protected virtual void OnPositionChanged() { }

        protected virtual void OnSizeChanged() { }

        protected virtual void OnVisibleChanged() { }

        protected virtual void OnEnabledChanged() { }

        protected virtual void OnOriginAlignChanged() { }

        protected virtual void OnHasHighlightChanged() { }

        public void SetMouseOver(bool isOver)
        {
            IsMouseOver = isOver;
            OnMouseOverChanged?.Invoke(this, isOver);
        }

        protected static Color ApplyColorMaskModifiers(Vector4 sourceColorMask, bool enabled, float transitionAlpha)
        {
            Vector4 color = sourceColorMask;
            if (!enabled)
                color *= MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER;
            color.W *= transitionAlpha;
            return new Color(color);
        }

        // A child's position is from its parent's centre (a screen's position is its centre).
        public Vector2 GetPositionAbsolute() => (Owner is MyGuiControlBase parent ? parent.GetPositionAbsoluteCenter() : Owner?.GetPositionAbsolute() ?? Vector2.Zero) + m_position;

        public Vector2 GetPositionAbsoluteTopLeft() => MyGuiManager.GetCoordTopLeftFromAligned(GetPositionAbsolute(), m_size, m_originAlign);

        public Vector2 GetPositionAbsoluteCenter() => GetPositionAbsoluteTopLeft() + m_size / 2f;

        public Vector2 GetPositionAbsoluteBottomLeft() => GetPositionAbsoluteTopLeft() + new Vector2(0f, m_size.Y);

        public Vector2 GetPositionAbsoluteBottomRight() => GetPositionAbsoluteTopLeft() + m_size;

        public Vector2 GetPositionAbsoluteTopRight() => GetPositionAbsoluteTopLeft() + new Vector2(m_size.X, 0f);

        public Vector2 GetPositionAbsoluteCenterLeft() => GetPositionAbsoluteTopLeft() + new Vector2(0f, m_size.Y / 2f);

        public MyHorizontalAlignment HorizontalAlign => GetHorizontalAlignment(m_originAlign);
        public MyVerticalAlignment VerticalAlign => GetVerticalAlignment(m_originAlign);

        protected static MyHorizontalAlignment GetHorizontalAlignment(MyGuiDrawAlignEnum align) => ((int)align / 3) switch
        {
            0 => MyHorizontalAlignment.Left,
            1 => MyHorizontalAlignment.Center,
            _ => MyHorizontalAlignment.Right,
        };

        protected static MyVerticalAlignment GetVerticalAlignment(MyGuiDrawAlignEnum align) => ((int)align % 3) switch
        {
            0 => MyVerticalAlignment.Top,
            1 => MyVerticalAlignment.Center,
            _ => MyVerticalAlignment.Bottom,
        };

        public Vector2? GetSize() => m_size;

        public RectangleF Rectangle => new RectangleF(GetPositionAbsoluteTopLeft(), m_size);

        public override string ToString() => Name ?? GetType().Name;
    }

    public class MyGuiControls : IEnumerable<MyGuiControlBase>
    {
        private readonly IMyGuiControlsOwner m_owner;
        private readonly List<MyGuiControlBase> m_controls = new List<MyGuiControlBase>();

        public MyGuiControls(IMyGuiControlsOwner owner) => m_owner = owner;

        public int Count => m_controls.Count;

        public MyGuiControlBase this[int index]
        {
            get => m_controls[index];
            set
            {
                m_controls[index].OnRemoving();
                m_controls[index] = value;
                value.SetOwner(m_owner);
                Changed?.Invoke(this);
            }
        }

        public event Action<MyGuiControls> Changed;

        public void Add(MyGuiControlBase control)
        {
            control.SetOwner(m_owner);
            m_controls.Add(control);
            Changed?.Invoke(this);
        }

        public void AddRange(IEnumerable<MyGuiControlBase> controls)
        {
            foreach (var control in controls)
                Add(control);
        }

        public void Insert(int index, MyGuiControlBase control)
        {
            control.SetOwner(m_owner);
            m_controls.Insert(Math.Min(Math.Max(index, 0), m_controls.Count), control);
            Changed?.Invoke(this);
        }

        public bool Remove(MyGuiControlBase control, bool dispose = true)
        {
            if (!m_controls.Remove(control))
                return false;
            control.OnRemoving(dispose);
            Changed?.Invoke(this);
            return true;
        }

        public void RemoveAt(int index) => Remove(m_controls[index]);

        public void Clear(bool dispose = false)
        {
            foreach (var control in m_controls)
                control.OnRemoving();
            m_controls.Clear();
            Changed?.Invoke(this);
        }

        public bool Contains(MyGuiControlBase control) => m_controls.Contains(control);

        public int IndexOf(MyGuiControlBase control) => m_controls.IndexOf(control);

        public MyGuiControlBase GetControlByName(string name) => m_controls.Find(c => c.Name == name);

        public List<MyGuiControlBase> GetList() => m_controls;

        public List<MyGuiControlBase> GetVisibleControls() => m_controls.FindAll(c => c.Visible);

        public List<MyGuiControlBase>.Enumerator GetEnumerator() => m_controls.GetEnumerator();

        IEnumerator<MyGuiControlBase> IEnumerable<MyGuiControlBase>.GetEnumerator() => m_controls.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_controls.GetEnumerator();
    }

    public class MyGuiControlParent : MyGuiControlBase, IMyGuiControlsParent
    {
        public MyGuiControlParent(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, string toolTip = null)
            : base(position, size, backgroundColor, toolTip, null, true, false, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            Controls = new MyGuiControls(this);
            Controls.Changed += _ => RefreshLayout();
        }

        public MyGuiControls Controls { get; }
        private MyLayoutBehavior m_layout;
        public MyLayoutBehavior Layout
        {
            get => m_layout;
            set
            {
                m_layout = value;
                if (value != null)
                    value.Owner = this;
                RefreshLayout();
            }
        }
        public virtual MyGuiBorderThickness Padding { get; set; }

        public virtual void Insert(MyGuiControlBase control) => Controls.Add(control);

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            RefreshLayout();
        }

        public override void Update()
        {
            RefreshLayout();
            foreach (var control in Controls.GetVisibleControls())
                control.Update();
        }

        public override MyGuiControlBase HandleInput()
        {
            foreach (var control in Controls.GetVisibleControls())
                if (control.HandleInput() is MyGuiControlBase handled)
                    return handled;
            return base.HandleInput();
        }

        /// <summary>
        /// This draws only the visible children, and because the base Draw here is empty, no
        /// background of the parent itself is drawn, unlike the engine's parent control, which
        /// draws itself before its children.
        /// </summary>
        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            foreach (var control in Controls.GetVisibleControls())
                control.Draw(transitionAlpha, backgroundTransitionAlpha);
        }

        // Its layout (if it has one) places its children.
        public virtual void RefreshLayout() => m_layout?.Apply(this);

        public MyGuiControlBase GetControlByName(string name) => Controls.GetControlByName(name);
    }
}
