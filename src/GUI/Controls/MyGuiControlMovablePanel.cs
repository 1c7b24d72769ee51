/*
 * A GUI panel the user can move by pressing on a strip along one edge and resize by pressing on a
 * corner square. A primary-click press over either area records the cursor, Position and Size at
 * that moment and registers HandleMouseMovement as a fixed update, and the release removes it.
 * While dragging or resizing, each tick recomputes Position and Size from those recorded values.
 * Every size change calls UpdateControls to re-lay the strip, the corner and their icons. Position
 * changes are clamped to the screen when ClampPositionToScreen is set, and Draw can clip the
 * children to the panel's size.
 */
using VRage.Session;
using System;
using VRage.Utils;
using VRageMath;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Input.Input;
using VRageRender;
using VRage.Game.Input;
using VRage.Engine;
using Sandbox.Gui.Styles;
using VRage.Components;

namespace Medieval.GUI.Controls
{
    public class MyGuiControlMovablePanel : MyGuiControlParent
    {
        #region Fields

        /// <summary>
        /// Thickness of the drag strip and width of the corner square, in normalized units. The
        /// heights of both use this value times 4/3, which gives about 0.0267 for the default 0.02.
        /// </summary>
        float m_controlSize = 0.02f;
        bool m_canBeDragged = true;
        bool m_canBeResized = true;
        /// <summary>
        /// Cursor minus Position at the press that starts a drag, so the grabbed point stays under
        /// the cursor while the panel follows it.
        /// </summary>
        Vector2 m_mouseMovingOffset = Vector2.Zero;
        /// <summary>
        /// Despite the name, this holds the cursor position at the press that starts a resize; each
        /// tick measures the mouse travel from here.
        /// </summary>
        Vector2 m_resizeMouseOffset = Vector2.Zero;
        /// <summary>
        /// Position and Size at resize start. Every tick rebuilds the new size and position from
        /// these rather than from the previous tick, so clamping on one tick does not carry into
        /// the next.
        /// </summary>
        Vector2 m_resizeOriginalPosition = Vector2.Zero;
        Vector2 m_resizeOriginalSize = Vector2.Zero;

        /// <summary>
        /// The two images are only icons; m_dragControl and m_scaleControl are the hit areas whose
        /// IsMouseOver decides what a press does.
        /// </summary>
        MyGuiControlImage m_dragHandle;
        MyGuiControlImage m_dragControl;
        MyGuiControlImage m_scaleHandle;
        MyGuiControlImage m_scaleControl;

        MyGuiDrawAlignEnum m_scaleControlAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
        MyGuiDrawAlignEnum m_dragControlAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;

        #endregion

        #region Properties
        public bool CanBeDragged
        {
            get
            {
                return m_canBeDragged;
            }
            set
            {
                // Hides or shows both the strip and its icon. HandleMouseInput also checks this
                // flag, so turning it off stops new drags as well.
                if (m_canBeDragged != value)
                {
                    m_canBeDragged = value;
                    m_dragControl.Visible = value;
                    m_dragHandle.Visible = value;
                }
            }
        }

        /// <summary>
        /// The constructor sets this to true; while it is on, OnPositionChanged pulls every new
        /// Position back inside the screen.
        /// </summary>
        public bool ClampPositionToScreen { get; set; }

        public bool IsDragging { get; private set; }

        public bool CanBeResized
        {
            get
            {
                return m_canBeResized;
            }
            set
            {
                if (m_canBeResized != value)
                {
                    m_canBeResized = value;
                    m_scaleControl.Visible = value;
                    m_scaleHandle.Visible = value;
                }
            }
        }

        public bool IsResizing { get; private set; }

        public MyInputContext InputContext { get; protected set; }

        /// <summary>
        /// Should the control scissor the drawing from it's size
        /// </summary>
        public bool ScissorContent { get; set; }

        /// <summary>
        /// Only the four corner alignments are accepted; other values are ignored.
        /// </summary>
        public MyGuiDrawAlignEnum ScaleControlAlign
        {
            get
            {
                return m_scaleControlAlign;
            }
            set
            {
                switch (value)
                {
                    case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER:
                    case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP:
                    case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER:
                    case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM:
                    case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER:
                        return;
                }

                m_scaleControlAlign = value;

                UpdateControls();
            }
        }

        /// <summary>
        /// Only the alignments at the middle of an edge are accepted; other values are ignored.
        /// </summary>
        public MyGuiDrawAlignEnum DragControlAlign
        {
            get
            {
                return m_dragControlAlign;
            }
            set
            {
                switch (value)
                {
                    case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER:
                    case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP:
                    case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM:
                    case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER:
                        break;
                    default:
                        return;
                }

                m_dragControlAlign = value;

                UpdateControls();
            }
        }

        #endregion

        #region Constructor

        public MyGuiControlMovablePanel(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, string toolTip = null)
            : base(position, size, backgroundColor, toolTip)
        {
            // The context is named after the runtime type. SetupInput runs here, before the child
            // images exist, so an override of SetupInput cannot use them.
            InputContext = new MyInputContext(GetType().ToString());
            SetupInput();

            ClampPositionToScreen = true;

            // Icon sizes are pixel sizes divided by GUI_OPTIMAL_SIZE to give normalized units;
            // UpdateControls later sets the two icons to 23 and 25 pixels.
            m_dragHandle = new MyGuiControlImage
            {
                OriginAlign = m_dragControlAlign,
                Position = new Vector2(0.0f, -Size.Y / 2.0f),
                Size = new Vector2(22.0f, 22.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
            };
            m_dragHandle.SetTexture("Textures\\GUI\\Panels\\WhiteGradient\\ChatScreen_HolderIcon.png");

            Controls.Add(m_dragHandle);

            m_scaleHandle = new MyGuiControlImage
            {
                OriginAlign = m_scaleControlAlign,
                Position = new Vector2(0.0f, -Size.Y / 2.0f),
                Size = new Vector2(26.0f, 26.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
            };
            m_scaleHandle.SetTexture("Textures\\GUI\\Panels\\WhiteGradient\\ChatWindow_ResizeIcon.png");

            Controls.Add(m_scaleHandle);

            // This starting layout matches the top-centre strip and bottom-right corner cases in
            // UpdateControls, with positions given as offsets from the panel centre by half its
            // size.
            m_dragControl = new MyGuiControlImage()
            {
                OriginAlign = m_dragControlAlign,
                Position = new Vector2(0.0f, -Size.Y / 2.0f),
                Size = new Vector2(Size.X, m_controlSize * (4.0f / 3.0f)),
            };

            Controls.Add(m_dragControl);

            m_scaleControl = new MyGuiControlImage()
            {
                OriginAlign = m_scaleControlAlign,
                Position = new Vector2(Size.X / 2.0f, Size.Y / 2.0f),
                Size = new Vector2(m_controlSize, m_controlSize * (4.0f / 3.0f)),
            };

            Controls.Add(m_scaleControl);
        }

        #endregion

        #region Public Methods
        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            // Pushes a Size-sized rectangle centred on the origin, so the children drawn by the
            // base are clipped to it. The pop is guarded by the same flag, so each push gets a
            // matching pop.
            if (ScissorContent)
            {
                MyRenderProxy.SpriteScissorPush(new Rectangle(-0.5f * Size, Size));
            }

            base.Draw(transitionAlpha, backgroundTransitionAlpha);

            if (ScissorContent)
            {
                MyRenderProxy.SpriteScissorPop();
            }
        }
        #endregion

        #region Non-public Methods

        protected virtual void SetupInput()
        {
            // Only the press and the release of the primary click reach HandleMouseInput; the
            // movement between them is read by the fixed update instead.
            InputContext.RegisterAction(
                MyGuiConstants.ACTION_PRIMARY_CLICK,
                MyInputStateFlags.WasPressed | MyInputStateFlags.WasReleased,
                HandleMouseInput);
        }

        protected virtual void HandleMouseInput(ref MyInputContext.ActionEvent action)
        {
            if (action.Flags.HasFlag(MyInputStateFlags.WasPressed))
            {
                // Resize is tested first and wins where the corner overlaps the strip, because the
                // drag test below requires !IsResizing.
                if (m_scaleControl.IsMouseOver && CanBeResized)
                {
                    IsResizing = true;
                    Vector2 mPosition = MyGuiManager.MouseCursorPosition;
                    m_resizeMouseOffset = mPosition;
                    m_resizeOriginalPosition = Position;
                    m_resizeOriginalSize = Size;
                }

                if (m_dragControl.IsMouseOver && CanBeDragged && !IsResizing)
                {
                    IsDragging = true;
                    Vector2 mPosition = MyGuiManager.MouseCursorPosition;
                    m_mouseMovingOffset = mPosition - Position;
                }

                // Per-tick tracking is registered only when the press actually started an
                // operation; a press elsewhere on the panel does nothing here.
                if (IsDragging || IsResizing)
                {
                    MySession.Static.GameUpdateScheduler.AddFixedUpdate(HandleMouseMovement, 0);
                }
            }
            else if (action.Flags.HasFlag(MyInputStateFlags.WasReleased))
            {
                // Unregisters only if an operation was running, matching the registration above,
                // and then clears both flags on any release.
                if (IsDragging || IsResizing)
                {
                    MySession.Static.GameUpdateScheduler.RemoveFixedUpdate(HandleMouseMovement);
                }

                IsDragging = false;
                IsResizing = false;
            }
        }

        [FixedUpdate(true)]
        void HandleMouseMovement()
        {
            if (IsDragging)
            {
                Vector2 mPosition = MyGuiManager.MouseCursorPosition;
                Position = mPosition - m_mouseMovingOffset;
            }

            if (IsResizing)
            {
                MyHorizontalAlignment scaleHAlign = GetHorizontalAlignment(ScaleControlAlign);
                MyVerticalAlignment scaleVAlign = GetVerticalAlignment(ScaleControlAlign);

                Vector2 mPosition = MyGuiManager.MouseCursorPosition;
                Vector2 delta = mPosition - m_resizeMouseOffset;

                // Travel is mirrored for a top or left handle, so moving away from the panel grows
                // it. For example, a top-left handle moved by (-0.05, -0.03) gives a delta of
                // (0.05, 0.03).
                if (scaleVAlign == MyVerticalAlignment.TOP)
                    delta.Y = -delta.Y;
                if (scaleHAlign == MyHorizontalAlignment.LEFT)
                    delta.X = -delta.X;

                Vector2 newSize = m_resizeOriginalSize + delta;
                // The size is clamped to MinSize and MaxSize before sizeDelta is measured, so the
                // position shift below uses the size actually applied.
                newSize.X = MathHelper.Clamp(newSize.X, MinSize.X, MaxSize.X);
                newSize.Y = MathHelper.Clamp(newSize.Y, MinSize.Y, MaxSize.Y);

                // Setting Size triggers OnSizeChanged, which re-lays the strip and corner before
                // the position is moved.
                Size = newSize;

                Vector2 sizeDelta = newSize - m_resizeOriginalSize;
                float posX = m_resizeOriginalPosition.X;
                float posY = m_resizeOriginalPosition.Y;

                // Position is the panel's origin at its own HorizontalAlign, so it moves by the
                // part of the growth on the origin's side. With a CENTER origin and a right
                // handle, a width gain of 0.1 moves posX by +0.05, which keeps the left edge
                // fixed. A LEFT origin with a right handle needs no move.
                switch (HorizontalAlign)
                {
                    case MyHorizontalAlignment.LEFT:
                        if (scaleHAlign == MyHorizontalAlignment.LEFT)
                            posX -= sizeDelta.X;
                        break;
                    case MyHorizontalAlignment.CENTER:
                        if (scaleHAlign == MyHorizontalAlignment.LEFT)
                            posX -= sizeDelta.X / 2.0f;
                        else
                            posX += sizeDelta.X / 2.0f;
                        break;
                    case MyHorizontalAlignment.RIGHT:
                        if (scaleHAlign == MyHorizontalAlignment.RIGHT)
                            posX += sizeDelta.X;
                        break;
                }

                // The vertical rule is the same. A TOP origin with a top handle moves by minus the
                // full height gain, a BOTTOM origin with a bottom handle moves by plus the gain,
                // and a CENTER origin moves by half the gain toward the handle.
                switch (VerticalAlign)
                {
                    case MyVerticalAlignment.TOP:
                        if (scaleVAlign == MyVerticalAlignment.TOP)
                            posY += -sizeDelta.Y;
                        break;
                    case MyVerticalAlignment.CENTER:
                        if (scaleVAlign == MyVerticalAlignment.BOTTOM)
                            posY += sizeDelta.Y / 2.0f;
                        if (scaleVAlign == MyVerticalAlignment.TOP)
                        {
                            posY -= sizeDelta.Y / 2.0f;
                        }
                        break;
                    case MyVerticalAlignment.BOTTOM:
                        if (scaleVAlign == MyVerticalAlignment.BOTTOM)
                            posY += sizeDelta.Y;
                        break;
                }

                // Setting Position goes through OnPositionChanged, so screen clamping also applies
                // to the resized panel.
                Position = new Vector2(posX, posY);
            }
        }

        protected override void OnPositionChanged()
        {
            base.OnPositionChanged();

            // Clamping works in normalized coordinates: min and max are the screen's pixel corners
            // converted, and Size is subtracted from max, so Position can go no further than max
            // minus Size on each axis.
            if (ClampPositionToScreen)
            {
                Vector2 p = Position;
                Rectangle screenRect = MyGuiManager.GetFullscreenRectangle();
                Vector2 min = MyGuiManager.GetNormalizedCoordinateFromScreenCoordinate(Vector2.Zero);
                Vector2 max = MyGuiManager.GetNormalizedCoordinateFromScreenCoordinate((Vector2)screenRect.Size);
                p.X = MathHelper.Clamp(p.X, min.X, max.X - Size.X);
                p.Y = MathHelper.Clamp(p.Y, min.Y, max.Y - Size.Y);

                // Setting Position re-enters this method. On that second pass the clamped value
                // already equals Position, so this check ends the recursion.
                if (!p.Equals(Position))
                {
                    Position = p;
                }
            }
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            UpdateControls();
        }

        /// <summary>
        /// Re-lays the strip and the corner from the stored alignments and the current Size, then
        /// places the icons on them. An alignment not matched by a switch case keeps the earlier
        /// position and size.
        /// </summary>
        void UpdateControls()
        {
            m_dragControl.OriginAlign = m_dragControlAlign;

            // Top and bottom strips span the full width at 4/3 of m_controlSize high. Left and
            // right strips span the full height at m_controlSize wide. Each strip sits at the
            // middle of its edge.
            switch (m_dragControlAlign)
            {
                case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP:
                    m_dragControl.Position = new Vector2(0.0f, -Size.Y / 2.0f);
                    m_dragControl.Size = new Vector2(Size.X, m_controlSize * (4.0f / 3.0f));
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM:
                    m_dragControl.Position = new Vector2(0.0f, Size.Y / 2.0f);
                    m_dragControl.Size = new Vector2(Size.X, m_controlSize * (4.0f / 3.0f));
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER:
                    m_dragControl.Position = new Vector2(-Size.X / 2.0f, 0.0f);
                    m_dragControl.Size = new Vector2(m_controlSize, Size.Y);
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER:
                    m_dragControl.Position = new Vector2(Size.X / 2.0f, 0.0f);
                    m_dragControl.Size = new Vector2(m_controlSize, Size.Y);
                    break;
            }


            m_scaleControl.OriginAlign = m_scaleControlAlign;

            // The corner square sits at (±Size.X/2, ±Size.Y/2); for a 0.4 × 0.3 panel, the
            // bottom-right corner is at (0.2, 0.15).
            switch (m_scaleControlAlign)
            {
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP:
                    m_scaleControl.Position = new Vector2(-Size.X / 2.0f, -Size.Y / 2.0f);
                    m_scaleControl.Size = new Vector2(m_controlSize, m_controlSize * (4.0f / 3.0f));
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM:
                    m_scaleControl.Position = new Vector2(-Size.X / 2.0f, Size.Y / 2.0f);
                    m_scaleControl.Size = new Vector2(m_controlSize, m_controlSize * (4.0f / 3.0f));
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP:
                    m_scaleControl.Position = new Vector2(Size.X / 2.0f, -Size.Y / 2.0f);
                    m_scaleControl.Size = new Vector2(m_controlSize, m_controlSize * (4.0f / 3.0f));
                    break;
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM:
                    m_scaleControl.Position = new Vector2(Size.X / 2.0f, Size.Y / 2.0f);
                    m_scaleControl.Size = new Vector2(m_controlSize, m_controlSize * (4.0f / 3.0f));
                    break;
            }

            // The resize icon copies the corner's alignment and position, so it lands on the hit
            // area.
            m_scaleHandle.OriginAlign = m_scaleControl.OriginAlign;
            m_scaleHandle.Position = m_scaleControl.Position;
            m_scaleHandle.Size = new Vector2(25.0f, 25.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            m_dragHandle.Size = new Vector2(23.0f, 23.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            // With a top strip, the drag icon is placed 1.8 resize-icon widths left of the resize
            // icon and 1/GUI_OPTIMAL_SIZE.Y lower in Y. For other edges it sits at the strip's own
            // position.
            switch (m_dragControlAlign)
            {
                case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP:
                    m_dragHandle.OriginAlign = m_dragControl.OriginAlign;
                    m_dragHandle.Position = m_scaleHandle.Position - new Vector2(m_scaleHandle.Size.X * 1.8f, 1.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                    break;
                default:
                    m_dragHandle.OriginAlign = m_dragControl.OriginAlign;
                    m_dragHandle.Position = m_dragControl.Position;
                    break;
            }
        }

        public void SetBordersEnabled(bool enabled)
        {
            // Gives the panel, the drag strip and the resize corner 2-wide borders in red, green
            // and blue, which shows each hit area separately.
            Border = new MyBorderStyle(enabled, 2, Color.Red);
            m_dragControl.Border = new MyBorderStyle(enabled, 2, Color.Green);
            m_scaleControl.Border = new MyBorderStyle(enabled, 2, Color.Blue);
        }
        public void StopDraggingAndResizing()
        {
            IsDragging = false;
            IsResizing = false;
        }

        #endregion
    }
}
