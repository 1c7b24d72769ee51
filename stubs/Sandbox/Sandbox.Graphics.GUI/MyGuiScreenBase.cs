// Stand-in for the engine's Sandbox.Graphics.GUI: a screen keeps its controls, focused control and state, updates and hands input to its visible controls and draws them (plainly); its input context (with the close screen action where it closes on Escape; holding back the keys below where it grabs the input focus) is pushed when it is put up or shown, popped when hidden; closing takes it off the screen stack.
using System;
using System.Text;
using VRage.Game.Input;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public enum MyGuiScreenState
    {
        OPENING,
        OPENED,
        CLOSING,
        CLOSED,
        HIDING,
        HIDDEN,
        UNHIDING,
    }

    public abstract class MyGuiScreenBase : IMyGuiControlsParent
    {
        private MyGuiControlBase m_focusedControl;
        protected Vector2 m_position;
        protected Vector2? m_size;
        protected Vector4? m_backgroundColor;
        protected MyGuiCompositeTexture m_backgroundTexture;
        protected float m_backgroundTransition;
        protected float m_guiTransition;
        protected float m_transitionAlpha = 1f;
        protected float m_scale = 1f;
        protected bool m_isTopScreen;
        protected bool m_isTopMostScreen;
        protected bool m_closeOnEsc = true;
        protected bool m_drawEvenWithoutFocus;
        protected bool m_canShareInput;
        protected bool m_grabInputFocus = true;
        protected MyInputContext m_inputContext;

        protected MyGuiScreenBase(Vector2? position = null, Vector4? backgroundColor = null, Vector2? size = null, bool isTopMostScreen = false,
            string backgroundTexture = null, float backgroundTransition = 0f, float guiTransition = 0f, Vector2? guiCoordinate = null, Vector2? centerScreen = null, Vector2? backgroundScaleFactor = null)
        {
            m_position = position ?? guiCoordinate ?? centerScreen ?? new Vector2(0.5f, 0.5f);
            m_backgroundColor = backgroundColor;
            m_size = size;
            m_isTopMostScreen = isTopMostScreen;
            m_backgroundTexture = backgroundTexture == null ? null : new MyGuiCompositeTexture(backgroundTexture);
            m_backgroundTransition = backgroundTransition;
            m_guiTransition = guiTransition;
            Controls = new MyGuiControls(this);
            m_inputContext = new MyInputContext(GetType().Name);
        }

        public MyGuiControls Controls { get; }
        protected MyGuiControls Elements => Controls;
        public bool AllowToolbarInput { get; set; }
        public MyGuiScreenState State { get; set; } = MyGuiScreenState.OPENING;
        public bool EnabledBackgroundFade { get; set; }
        public bool CanHideOthers { get; set; } = true;
        public bool CanBeHidden { get; set; } = true;
        public bool CanHaveFocus { get; set; } = true;
        public bool CloseButtonEnabled { get; set; }
        public bool IsLoaded { get; private set; }
        public bool SkipTransition { get; set; }
        public bool DrawMouseCursor { get; set; } = true;
        public bool IsTopMostScreen => m_isTopMostScreen;
        public bool IsTopScreen => m_isTopScreen;
        public Vector2 Position { get => m_position; set => m_position = value; }
        public Vector2? Size { get => m_size; set => m_size = value; }
        public Vector4? BackgroundColor { get => m_backgroundColor; set => m_backgroundColor = value; }
        public MyGuiCompositeTexture BackgroundTexture { get; set; }
        public string Name => GetFriendlyName();
        public string DebugNamePath => GetFriendlyName();
        public IMyGuiControlsOwner Owner => null;
        public bool StillHandlingInput { get; protected set; }
        public Action OnConfirmationCallback { get; set; }
        public bool HasFocus => MyScreenManager.GetScreenWithFocus() == this;
        public bool DrawEvenWithoutFocus => m_drawEvenWithoutFocus;

        public MyGuiControlBase FocusedControl
        {
            get => m_focusedControl;
            set
            {
                if (m_focusedControl == value)
                    return;
                if (m_focusedControl != null)
                    m_focusedControl.HasFocus = false;
                m_focusedControl = value;
                if (value != null)
                    value.HasFocus = true;
            }
        }

        public event Action<MyGuiScreenBase> Closed;
        public event Action<object, bool> VisibleChanged;

        public abstract string GetFriendlyName();

        public virtual void RecreateControls(bool constructor)
        {
            Controls.Clear();
            FocusedControl = null;
        }

        public virtual void LoadContent()
        {
            IsLoaded = true;
            SetupInput();
        }

        public virtual void LoadData() { }

        public virtual void UnloadContent() => IsLoaded = false;

        public virtual void UnloadData() { }

        // A screen that closes on Escape takes the close screen action.
        protected virtual void SetupInput()
        {
            if (m_closeOnEsc)
                m_inputContext.RegisterAction(MyGuiConstants.ACTION_CLOSE_SCREEN, CloseWindow);
        }

        // Its visible controls update (a hidden one reads no input).
        public virtual bool Update(bool hasFocus)
        {
            foreach (var control in Controls.GetVisibleControls())
                control.Update();
            // No open, close or hide transition is advanced here, so m_transitionAlpha stays 1,
            // unlike the engine's screen, whose update runs those transitions.
            return true;
        }

        public virtual void HandleInput(bool receivedFocusInThisUpdate)
        {
            foreach (var control in Controls.GetVisibleControls())
                if (control.HandleInput() != null)
                    break;
        }

        public virtual void HandleUnhandledInput(bool receivedFocusInThisUpdate) { }

        /// <summary>
        /// Only the visible controls are drawn here. The screen's background color and texture are
        /// never drawn, though the engine's screen draws them before its controls.
        /// </summary>
        public virtual bool Draw()
        {
            foreach (var control in Controls.GetVisibleControls())
                control.Draw(m_transitionAlpha, m_backgroundTransition);
            return true;
        }

        public virtual bool CloseScreen()
        {
            // Closes at once: this stub removes the screen and raises Closed in the same call. The
            // engine sets CLOSING and removes the screen only after its closing transition has
            // run. CloseScreenNow here is the same call.
            if (State == MyGuiScreenState.CLOSING || State == MyGuiScreenState.CLOSED)
                return false;
            State = MyGuiScreenState.CLOSING;
            OnClosed();
            MyScreenManager.RemoveScreen(this);
            State = MyGuiScreenState.CLOSED;
            Closed?.Invoke(this);
            return true;
        }

        public void CloseScreenNow() => CloseScreen();

        public virtual bool HideScreen()
        {
            // Goes straight to HIDDEN with no HIDING step, and UnhideScreen goes straight to
            // OPENED with no UNHIDING step. The engine passes through those states over a
            // transition.
            State = MyGuiScreenState.HIDDEN;
            m_inputContext?.Pop();
            OnHide();
            VisibleChanged?.Invoke(this, false);
            return true;
        }

        public virtual bool UnhideScreen()
        {
            State = MyGuiScreenState.OPENED;
            m_inputContext?.Push();
            OnShow();
            VisibleChanged?.Invoke(this, true);
            return true;
        }

        protected virtual void OnClosed()
        {
            m_inputContext?.Pop();
        }

        protected virtual void OnShow() { }

        protected virtual void OnHide() { }

        protected virtual void Canceling() => CloseScreen();

        protected virtual void CloseWindow(ref MyInputContext.ActionEvent action) => Canceling();

        internal void OnAddedToManager()
        {
            State = MyGuiScreenState.OPENED;
            if (!IsLoaded)
                LoadContent();
            // A screen that grabs the input focus keeps the keys it doesn't take from the contexts below (the game's).
            if (m_inputContext is { InStack: false })
                m_inputContext.ConsumesAllInput = m_grabInputFocus;
            m_inputContext?.Push();
            OnShow();
        }

        public MyGuiControlBase GetControlByName(string name) => Controls.GetControlByName(name);

        public Vector2 GetPositionAbsolute() => m_position;

        public Vector2? GetSize() => m_size;

        public Vector2 GetPositionAbsoluteTopLeft() => m_position - (m_size ?? Vector2.Zero) / 2f;

        public override string ToString() => GetFriendlyName();
    }
}
