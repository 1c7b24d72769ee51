/*
 * Builds a progress screen from a blank decorated panel holding a message label, a rotating wheel
 * and, when a CancelToken was given, a Cancel button. Use sets this type as the progress screen
 * InstanceType. RecreateControls builds the controls, derives the panel's minimum size from their
 * sizes, and then positions them relative to the panel height. Changing the message or the panel
 * size runs the sizing or positioning again. Clicking Cancel, or confirming while it has focus,
 * cancels the token.
 */
using System;
using ParallelTasks;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRage;
using VRageMath;
using Sandbox.Game.GUI;
using VRage.Game.Entity.UseObject;
using VRage.Game.Components;
using VRage.Game.Entity;
using Sandbox.Gui.Skins;
using VRage.Utils;
using Sandbox.Graphics;
using Sandbox.Gui.Styles;
using VRage.Profiler;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Layouts;

namespace Medieval.GUI
{
    public class MyMedievalProgressScreen : MyProgressScreen
    {
        private MyDecoratedPanel m_panel;
        private MyGuiControlRotatingWheel m_wheel;
        private MyGuiControlLabel m_progressLabel;
        private MyGuiControlImageButton m_cancelButton;
        /// <summary>
        /// This is the space reserved for the cancel area: 30 units high when there is no button,
        /// otherwise the button's size plus 50 units of height.
        /// </summary>
        private Vector2 m_cancelSize = Vector2.Zero;

        protected override bool CreateDefaultControls => false;

        public static void Use()
        {
            InstanceType = typeof(MyMedievalProgressScreen);
        }

        public MyMedievalProgressScreen(string message, CancelToken cancelToken) : base(message, cancelToken)
        {
            OnConfirmationCallback = HandleConfirmation;
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // The initial 400 by 300 unit size is replaced by the computed minimum size at the end
            // of RecreateControls.
            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Blank)
            {
                Size = new Vector2(400, 300f) / MyGuiConstants.GUI_OPTIMAL_SIZE
            };
            Controls.Add(m_panel);
            m_progressLabel = new MyGuiControlLabel();
            m_progressLabel.ApplyStyle("ContextMenuLabel");
            m_progressLabel.Text = ProgressMessage;
            m_progressLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_panel.Controls.Add(m_progressLabel);

            m_wheel = new MyGuiControlRotatingWheel(backgroundRotationSpeed: 1.5f)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                Size = new Vector2(96f, 96f) / MyGuiConstants.GUI_OPTIMAL_SIZE
            };
            m_panel.Controls.Add(m_wheel);

            m_cancelSize = new Vector2(0f, 30f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            if (CancellationToken != null)
            {
                m_cancelButton = new MyGuiControlImageButton();
                m_cancelButton.ApplyStyle("DecoratedPanel_Button");
                m_cancelButton.Text = MyTexts.GetString(MyCommonTexts.Cancel);
                m_cancelButton.ButtonClicked += HandleCancelClicked;
                m_cancelButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
                m_panel.Controls.Add(m_cancelButton);
                FocusedControl = m_cancelButton;
                m_cancelSize = m_cancelButton.Size + new Vector2(0f, 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            }

            // The minimum size is computed only after every control exists, and the positions are
            // computed only after the panel has taken that size, because they are derived from the
            // panel height.
            UpdateMinimumSize();
            m_panel.Size = m_panel.MinSize;
            UpdateElementPositions();
        }

        public override void SetPanelSize(Vector2 panelSize)
        {
            // Only the positions are recomputed here; MinSize is left as it is.
            m_panel.Size = panelSize;
            UpdateElementPositions();
        }

        public override void SetProgressMessage(string message)
        {
            base.SetProgressMessage(message);
            m_progressLabel.Text = message;
            // The minimum size is recomputed because it depends on the label's size.
            UpdateMinimumSize();
            UpdateElementPositions();
        }

        private void UpdateMinimumSize()
        {
            MyGuiBorderThickness padding = m_panel.Padding;
            // With no button the width is the label width plus 50 units. The height is the padding
            // plus the wheel, the cancel area and 75 units; for example 96 + 30 + 75 = 201 units
            // plus padding.
            float width = Math.Max(m_cancelSize.X, m_progressLabel.Size.X) + 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;

            Vector2 minSize = new Vector2
            {
                X = padding.HorizontalSum + width,
                Y = padding.VerticalSum + m_wheel.Size.Y + m_cancelSize.Y + 75f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y
            };
            m_panel.MinSize = minSize;
        }

        private void UpdateElementPositions()
        {
            // Positions are measured from the panel centre: the label's top edge sits 50 units
            // below the panel's top edge.
            m_progressLabel.Position = new Vector2(0f, -0.5f * m_panel.Size.Y + 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            // The wheel is centre-aligned, so adding half its height leaves its top edge 15 units
            // below the label.
            m_wheel.Position = m_progressLabel.Position + new Vector2(0f,
                m_progressLabel.Size.Y + 15f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y + 0.5f * m_wheel.Size.Y);
            if (m_cancelButton != null)
            {

                // The button is bottom-aligned, so its bottom edge sits 50 units above the panel's
                // bottom edge.
                m_cancelButton.Position = new Vector2(0f, 0.5f * m_panel.Size.Y - 50f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            }
        }

        private void HandleCancelClicked(MyGuiControlImageButton obj)
        {
            CancellationToken?.Cancel();
        }

        private void HandleConfirmation()
        {
            // Confirming cancels only when the Cancel button exists and has focus; otherwise
            // nothing happens.
            if (m_cancelButton?.HasFocus ?? false)
            {
                CancellationToken?.Cancel();
            }
        }
    }
}
